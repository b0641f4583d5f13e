/*
 * Keeps an ordered list of model backends for one eye's camera and drives them each frame.
 * Registered backends are initialized against the camera transform, which also passes each one the
 * eye flag. LateUpdateEuclidModelParameter then works on each active backend in turn: it refreshes
 * the root rotation and anchor position, turns the anchor toward the camera, derives head angles
 * from the camera position relative to the root joint, and renders with those angles plus the
 * optional offsets. The indices taken by unregister and Close are list positions, so removing an
 * entry shifts every later one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace live2d.Euclid
{
	public class EuclidCameraBackend {
		readonly bool IsRight;	// Is the camera for the right eye.
		List<EuclidModelBackend> models = new List<EuclidModelBackend>();

		public EuclidCameraBackend(bool IsRight) {
			this.IsRight = IsRight;
		}

		public void registerEuclidModel (EuclidModelBackend modelBackend) {
			// Null backends are dropped, so the list never holds null.
			if (modelBackend == null)
    			return;
      models.Add(modelBackend);
		}

		/// <summary>
		/// The index must be in range, or the List throws; later entries move down by one.
		/// </summary>
		public EuclidModelBackend unregisterEuclidModel (int index) {
			var model = models[index];
			models.RemoveAt(index);
			return model;
		}

		public void InitializeModel (Transform cameraXfrm, EuclidModelBackend modelBackend) {
			modelBackend.Initialize(cameraXfrm, IsRight);
		}

		public void InitializeModel (Transform cameraXfrm) {
			foreach (var model in models) {
				InitializeModel(cameraXfrm, model);
			}

		}

		public void Close (int index) {
			models[index].Close();
		}

		public void Close () {
			foreach (var model in models) {
				model.Close();
			}
		}

		public int ModelCount { get { return models.Count; }}

		public void UpdateEuclidModelParameter (Vector3 cameraPos) {
			// do nothing on this version
		}

		public void LateUpdateEuclidModelParameter (Vector3 cameraPos, float dx = 0, float dy = 0) {
			Quaternion adjustQtn = new Quaternion();

			for (int i = 0, l = models.Count; i != l; i++)
			{
				var backend = models[i];
				if (backend.enabled == false)
					continue;

				backend.UpdateRootRotation();
				backend.UpdateAnchorPosition();

				// The look rotation points the anchor from the model toward the camera; only its x
				// and y Euler angles survive, since z is replaced by the roll computed from the
				// joint.
				adjustQtn.SetLookRotation(cameraPos - backend.transform.position);
				Vector3 calcPos = UpdateLive2DParameter(cameraPos, backend);
				Vector3 rot = adjustQtn.eulerAngles;
				rot.z = calcPos.z;
				backend.transform.eulerAngles = backend.AdjustEulerAngle(rot);
				backend.Rendering(calcPos.x + dx, calcPos.y + dy);
			}
		}


		static Vector3 UpdateLive2DParameter (Vector3 cameraPos, EuclidModelBackend backend) {
			Transform upper_body = backend.GetRootJoint();
			Matrix4x4 offsetMatrix = Matrix4x4.Rotate(backend.configure.rootRotation);
			Matrix4x4 world = upper_body.localToWorldMatrix;
			// Each of the first three rows, translation entry included, is divided by the matching
			// lossy scale component; with a uniform scale of 2 the rotation rows return to unit
			// length.
			world.SetRow(0, world.GetRow(0) / upper_body.lossyScale.x);
			world.SetRow(1, world.GetRow(1) / upper_body.lossyScale.y);
			world.SetRow(2, world.GetRow(2) / upper_body.lossyScale.z);

			return ParameterConversion.ConvertLive2dParameter (offsetMatrix, cameraPos, upper_body.position, Vector3.up, world, 0);
		}

	}
}
