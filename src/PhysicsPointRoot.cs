/*
 * Builds a GameObject tree from a model's physics points and forwards override calls down to it.
 * GenerateBoneStructure maps points by index: colliders get no object, points with parent -1 use
 * the given root, and all others get a new object whose id is their index. A second pass parents
 * each object to the object at its parent index.
 */
using UnityEngine;

using System.Linq;

namespace live2d.Euclid
{
	[DisallowMultipleComponent]
	public sealed class PhysicsPointRoot : MonoBehaviour {
		static GameObject generatePointObject (PointInfo info, int index) {
			var go = new GameObject(info.name, typeof(PhysicsPointObject));
			go.GetComponent<PhysicsPointObject>().id = index;

			return go;
		}

		public static void GenerateBoneStructure (GameObject root, EuclidModelAsset asset) {
			PointInfo[] pointInfos = asset.GetPhysicsPointsInfo();
			GameObject[] gameObjects = pointInfos
				.Select((info, i) => {
					if (info.isCollider) {
						return null;
					} else if (info.parent == -1) {
						return root;
					} else {
						return generatePointObject(info, i);
					}
				})
				.ToArray();

			// Parenting happens after every object exists, so a parent may come later in the array
			// than its child.
			for (int i = 0; i < pointInfos.Length; ++i) {
				if (gameObjects[i] == null || pointInfos[i].parent == -1) {
					// Do nothing.
				} else {
					gameObjects[i].transform.SetParent(gameObjects[pointInfos[i].parent].transform, false);
				}
			}
		}

		internal void OverridePhysicsPointRotation (SDKUnity.Native.EuclidModelNative model) {
			// Each direct child must carry a PhysicsPointObject.
			for (int i = 0, l = this.transform.childCount; i != l; i++) {
				this.transform.GetChild(i).GetComponent<PhysicsPointObject>()
					.OverridePhysicsPointRotation(model);
			}
		}
	}
}
