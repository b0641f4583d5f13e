/*
 * Immutable description of one model parameter: its name, default, minimum and maximum. The
 * constructor that takes the native struct copies its three values, so callers never read the
 * native fields themselves.
 */
using System;

using NativeParameterInfo = live2d.Euclid.SDKUnity.Native.NativeInterface.ecdParameterInfo_t;

namespace live2d.Euclid
{
	/// <summary>
	/// Parameter info.
	/// </summary>
	public struct ParameterInfo
	{
		public readonly String Name;
		public readonly float DefaultValue;
		public readonly float MinimumValue;
		public readonly float MaximumValue;

		internal ParameterInfo (String name, float defaultValue, float minimumValue, float maximumValue) {
			this.Name = name;
			this.DefaultValue = defaultValue;
			this.MinimumValue = minimumValue;
			this.MaximumValue = maximumValue;
		}
		internal ParameterInfo (String name, NativeParameterInfo native)
		: this (name, native.dephault, native.minimum, native.maximum) {
		}
	}
}
