// Does Unity's part for the SDK and no more: builds the scene that a user would make in the editor,
// plays a few frames as Unity's player loop would, and prints what the scene then shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using live2d.Euclid;
using live2d.Euclid.SDKUnity.Profiler;
using UnityEngine;

namespace EuclidExample
{
	public static class Program {
		/// <summary>
		/// A model object with EuclidModel, whose config has the model file, blank placeholders named
		/// after the model's textures, and one blank material per material slot, named after it.
		/// </summary>
		public static EuclidModel CreateModel (TextAsset file) {
			var model = new GameObject("Model", typeof(EuclidModel)).GetComponent<EuclidModel>();
			var config = model.configure;
			config.EuclidFile = file;
			config.TextureList = file.text.Split('\n')
				.Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
				.Where(fields => fields.Length > 1 && fields[0] == "texture")
				.Select(fields => new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(fields[1]) })
				.ToArray();
			foreach (var slot in typeof(EuclidModelConfig).GetFields().Where(field => field.FieldType == typeof(Material))) {
				slot.SetValue(config, new Material(Shader.Find("Blank")) { name = slot.Name });
			}
			return model;
		}

		/// <summary>
		/// A camera object with Camera, ModelProfiler, then EuclidCamera showing the models.
		/// </summary>
		public static EuclidCamera CreateCamera (Vector3 position, bool isRight, params EuclidModel[] models) {
			var go = new GameObject(isRight ? "Right Camera" : "Camera", typeof(Camera), typeof(ModelProfiler));
			go.transform.position = position;
			var camera = go.AddComponent<EuclidCamera>();
			camera.IsRight = isRight;
			camera.Models = models;
			return camera;
		}

		public static void Start (params Component[] scene) {
			foreach (var component in scene) { component.gameObject.SendMessage("Start"); }
		}

		/// <summary>
		/// Advances Time, then sends Update and then LateUpdate to every object, as Unity does.
		/// </summary>
		public static void PlayFrame (float deltaTime, params Component[] scene) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			foreach (var component in scene) { component.gameObject.SendMessage("Update"); }
			foreach (var component in scene) { component.gameObject.SendMessage("LateUpdate"); }
		}

		/// <summary>
		/// Every mesh object under parent, depth-first.
		/// </summary>
		public static IEnumerable<MeshRenderer> MeshRenderers (Transform parent) {
			for (int i = 0; i < parent.childCount; i++) {
				var child = parent.GetChild(i);
				var renderer = child.GetComponent<MeshRenderer>();
				if (renderer != null) { yield return renderer; }
				foreach (var below in MeshRenderers(child)) { yield return below; }
			}
		}

		static int Main (string[] args) {
			var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample.euclid");
			var file = new TextAsset(File.ReadAllText(path));
			if (!EuclidModelAsset.IsValidTextAsset(file)) {
				Console.Error.WriteLine("{0} is no supported model.", path);
				return 1;
			}
			var model = CreateModel(file);
			var camera = CreateCamera(new Vector3(0, 0.5f, -3), false, model);
			var profiler = camera.GetComponent<ModelProfiler>();
			Start(model, camera);

			for (int frame = 1; frame <= 3; frame++) {
				camera.transform.position += new Vector3(0.5f, 0, 0);
				PlayFrame(1 / 30f, model, camera);
				Console.WriteLine("Frame {0}, camera at {1}", frame, camera.transform.position);
				foreach (var stat in profiler) {
					Console.WriteLine("  PARAM_JOINT_X {0:F2}, PARAM_JOINT_Y {1:F2}",
						stat.backend.getParameterValue("PARAM_JOINT_X"), stat.backend.getParameterValue("PARAM_JOINT_Y"));
				}
				foreach (var renderer in MeshRenderers(model.transform)) {
					var vertices = renderer.GetComponent<MeshFilter>().sharedMesh?.vertices;
					Console.WriteLine("  {0}: enabled {1}, sorting order {2}, material {3}, first vertex {4}",
						renderer.name, renderer.enabled, renderer.sortingOrder, renderer.sharedMaterial?.name,
						vertices != null && vertices.Length > 0 ? vertices[0].ToString() : "-");
				}
			}

			foreach (var stat in profiler) {
				Console.WriteLine("CPU time: update {0:F3} ms, render {1:F3} ms", stat.update.TotalMilliseconds, stat.render.TotalMilliseconds);
			}
			UnityEngine.Object.Destroy(camera.gameObject);
			UnityEngine.Object.Destroy(model.gameObject);
			return 0;
		}
	}
}
