/*
 * Describes a physics point: name, parent index, role, collider flag and position.
 */
using UnityEngine;

namespace live2d.Euclid {
	public enum PhysicsPointType { Physical, Control, Nothing }

	public struct PointInfo {
		public string name;
		internal
		int parent;
		public PhysicsPointType type;
		public bool isCollider;
		public Vector3 position;
	}
}
