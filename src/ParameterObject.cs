using UnityEngine;

namespace live2d.Euclid{
	/// <summary>
	/// Euclid parameter object.
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class ParameterObject : MonoBehaviour {

		/// <summary>
		/// Sent every frame under NameCache while active under a ParameterRoot.
		/// </summary>
		public float value;

		[SerializeField]
		public string NameCache;
		
	}
}
