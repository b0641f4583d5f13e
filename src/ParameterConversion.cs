using UnityEngine;

namespace live2d.Euclid
{
	class ParameterConversion {
		/*** Note:
		 * Able to control Unity-Live2D rotation parameter as you want.
		 * ***/
		static Vector3 rotateToParameter (float x, float y, float z) {
			// Maps radians to degrees with x and y swapped and negated: pitch becomes the X
			// parameter and yaw the Y parameter.
			return new Vector3 (-y, -x, z) * Mathf.Rad2Deg;
		}

		// camera-orientation
		public static Vector3 ConvertLive2dParameter (Matrix4x4 live2dToJointMatrix, Vector3 cameraPos, Vector3 targetPos, Vector3 upVector, Matrix4x4 localToWorldMatrix, float singularityRot=0) {
			Vector3 cameraDir = (targetPos - cameraPos).normalized;
			// If the camera looks straight along upVector, this cross product is zero and the
			// basis collapses.
			Vector3 cameraRight = Vector3.Cross(cameraDir, upVector).normalized;
			Vector3 cameraUp = Vector3.Cross(cameraRight, cameraDir);

			Matrix4x4 camera = new Matrix4x4 ();
			camera.SetRow (0, cameraRight);
			camera.SetRow (1, cameraUp);
			camera.SetRow (2, -cameraDir);
			// The translation column makes this a view matrix: world points move into camera
			// space.
			camera[0,3] = Vector3.Dot (cameraRight, -cameraPos);
			camera[1,3] = Vector3.Dot (cameraUp, -cameraPos);
			camera[2,3] = Vector3.Dot (-cameraDir, -cameraPos);
			camera[3,3] = 1;

			Matrix4x4 m = camera * localToWorldMatrix * live2dToJointMatrix;

			// singularity in degree
			float singularityDeg = 1f;
			// sin(89°) ≈ 0.99985; past this, pitch is within 1° of straight up or down.
			float singularitySin = Mathf.Sin (Mathf.Deg2Rad * (90f - singularityDeg));
			// Near gimbal lock, yaw and roll cannot be separated, so pitch is clamped to ±90°, yaw
			// is set to singularityRot and all turning goes into roll.
			if (m[2,1] > singularitySin) {      // [right-hand:up:y:1] when camera up-vector equals to look-up y:1
				return rotateToParameter(Mathf.PI * 0.5f, singularityRot, Mathf.Atan2(m[1,0], m[0,0]));  // theta => pi/2, phi => rot
			} else if (m[2,1] < -singularitySin) {    // [right-hand:down:-y:-1] when camera up-vector equals to look-down y:-1
				return rotateToParameter(-Mathf.PI * 0.5f, -singularityRot, Mathf.Atan2(m[1,0], m[0,0]));  // theta => -pi/2 phi => rot
			} else {
				return rotateToParameter(Mathf.Asin(m[2,1]), Mathf.Atan2(-m[2,0], m[2,2]), Mathf.Atan2(-m[0,1], m[1,1]));
			}
		}

	}
}
