using UnityEngine;
using live2d.Euclid.SDKUnity.Profiler;

namespace live2d.Euclid
{
	/// <summary>
	/// Sits on a camera's object and draws its models for one eye: a second camera with the other
	/// IsRight shows the same models for the other eye, sharing their configs.
	/// </summary>
	public class EuclidCamera : MonoBehaviour {
		[SerializeField] public bool IsRight;	// Is the camera for the right eye.
		[SerializeField] public EuclidModel[] Models;

		EuclidCameraBackend cameraBackend;
		ModelProfiler profiler;

		void Start () {
			cameraBackend = new EuclidCameraBackend(IsRight);
			profiler = GetComponent<ModelProfiler>();

			foreach (var model in Models) {
				var backend = new EuclidModelBackend(model.configure, model.transform);
				cameraBackend.registerEuclidModel(backend);
				cameraBackend.InitializeModel(transform, backend);
				if (profiler != null && backend.enabled) {
					profiler.Add(backend);
				}
			}
		}

		void Update () {
			cameraBackend.UpdateEuclidModelParameter(transform.position);
		}

		void LateUpdate () {
			cameraBackend.LateUpdateEuclidModelParameter(transform.position);
			if (profiler != null) {
				profiler.Collect();
			}
		}

		/// <summary>
		/// Frees each backend's scene objects and native model, which also ends a UseThread worker.
		/// </summary>
		void OnDestroy () {
			while (cameraBackend.ModelCount > 0) {
				var backend = cameraBackend.unregisterEuclidModel(0);
				if (profiler != null) {
					profiler.Remove(backend);
				}
				backend.Destroy();
			}
		}
	}
}
