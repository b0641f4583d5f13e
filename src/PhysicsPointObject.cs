/*
 * One node of a physics point tree. When Override is on, its Euler rotation goes to the native
 * model under its id; it then recurses into each direct child, each of which must carry a
 * PhysicsPointObject.
 */
using UnityEngine;

using live2d.Euclid.SDKUnity.Native;

namespace live2d.Euclid
{
	[DisallowMultipleComponent]
	public sealed class PhysicsPointObject : MonoBehaviour {
		[SerializeField]
		internal int id;
		[HideInInspector]
		public float _override;
		public Vector3 rotation;

		public bool Override { 
			get {
				// The flag is stored as a float, and any nonzero value means on.
				return this._override != 0;
			}
			set {
				this._override = value ? 1 : 0;
			}
		}

		internal void OverridePhysicsPointRotation (EuclidModelNative model) {
			if (this.Override) {
				Quaternion quaternion = Quaternion.Euler(this.rotation.x, this.rotation.y, this.rotation.z);
				model.OverridePhysicsPointRotation(id, quaternion);
			}

			for (int i = 0, l = this.transform.childCount; i != l; i++) {
				this.transform.GetChild(i).GetComponent<PhysicsPointObject>()
					.OverridePhysicsPointRotation(model);
			}
		}
	}
}
