/*
 * Casts between the native and managed point types by underlying value, so both enums must keep
 * the same numbering.
 */
using NativePhysicsPointType = live2d.Euclid.SDKUnity.Native.NativeInterface.ecdPhysicsPointType_t;

namespace live2d.Euclid {
	internal static class PointTypeConverter {
		internal static PhysicsPointType ToManaged (this NativePhysicsPointType native) {
			return (PhysicsPointType)native;
		}
		internal static NativePhysicsPointType ToNative (this PhysicsPointType managed) {
			return (NativePhysicsPointType)managed;
		}
	}
}
