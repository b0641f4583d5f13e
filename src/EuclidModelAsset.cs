/*
 * Wraps a model text asset and the native body handle built from its bytes. The handle is created
 * on enable or by CreateInstance, released on disable, and rebuilt on validate. LoadBody does
 * nothing without a text asset or while a handle is held, so repeated calls never create a second
 * body. Valid tells whether a handle is held, and the parameter and physics point queries pass
 * this asset to EuclidBody.
 */
using System;
using UnityEngine;

using live2d.Euclid.SDKUnity.Native;
using EuclidBody = live2d.Euclid.SDKUnity.Native.EuclidBody;

namespace live2d.Euclid
{
	using SDKUnity;

	/// <summary>
	/// Euclid model asset.
	/// </summary>
	[Serializable]
	[CreateAssetMenu(menuName = "Euclid/Euclid Model")]
	public sealed class EuclidModelAsset : ScriptableObject
	{
		[SerializeField] private TextAsset euclidModel;

    /// <summary>
    /// Applied only right after the body is created, so changing it takes effect once the body is
    /// rebuilt, for example through OnValidate.
    /// </summary>
    [SerializeField] private bool __experimental_MeshCombining;

		internal TextAsset NativeAsset { get { return this.euclidModel; } }
		internal IntPtr Handle { get; private set; }
		internal bool Valid { get { return this.Handle != IntPtr.Zero; } }

		/// <summary>
		/// Create the instance.
		/// </summary>
		/// <returns>The instance.</returns>
		/// <param name="euclidModel">Euclid model text asset.</param>
		public static EuclidModelAsset CreateInstance (TextAsset euclidModel)
		{
			var obj = ScriptableObject.CreateInstance<EuclidModelAsset>();
			obj.euclidModel = euclidModel;
			obj.LoadBody();
			return obj;
		}

		public static bool IsValidTextAsset (TextAsset asset) {
				return NativeInterface.ecdSupportedFormatVersion(asset.bytes);
		}

		public ParameterInfo[] GetParametersInfo () {
			return EuclidBody.GetParametersInfo(this);
		}

		public PointInfo[] GetPhysicsPointsInfo () {
			return EuclidBody.GetPhysicsPointsInfo(this);
		}

		void LoadBody () {
			if (this.euclidModel != null && this.Handle == IntPtr.Zero) {
				this.Handle = NativeInterface.ecdCreateBody(this.euclidModel.bytes);

        if (this.__experimental_MeshCombining)  // should be called before ecdPrintData
        {
          NativeInterface.ecddForceMeshCombining(this.Handle);
        }
			}
		}

		void DestroyBody () {
			if (this.Handle != IntPtr.Zero) {
				NativeInterface.ecdReleaseBody (this.Handle);
				// Zeroing the handle lets LoadBody create a fresh body and keeps a later call from
				// releasing the same handle twice.
				this.Handle = IntPtr.Zero;
			}
		}

		void OnValidate () {
			this.DestroyBody();
			this.LoadBody();
		}

		void OnEnable () { this.LoadBody(); }
		void OnDisable () { this.DestroyBody(); }
	}
}
