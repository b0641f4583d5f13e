/*
 * Drives whole scenes built by the example Program: a model and one or more cameras are created,
 * started and stepped in 1/30 s frames. The tests then inspect the renderers, property blocks,
 * recorded draw commands and backend parameter values. Every component given to Play is kept in
 * scene, so each frame updates all of them and Dispose destroys their objects after the test.
 * Helpers reach a camera's backend through its ModelProfiler and look up renderers by art mesh
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using EuclidExample;
using live2d.Euclid;
using live2d.Euclid.SDKUnity.Native;
using live2d.Euclid.SDKUnity.Profiler;
using UnityEngine;
using Xunit;
using static EuclidSDK.Tests.RulesTests;

namespace EuclidSDK.Tests {
	/// <summary>
	/// The jobs, through EuclidCamera and EuclidModel in a scene that the example builds and plays.
	/// </summary>
	public class SceneTests : IDisposable {
		readonly List<Component> scene = new List<Component>();
		static readonly Vector3 inFront = new Vector3(0, 0, 3);
		/// <summary>
		/// Same 3 unit distance as inFront, turned 30 degrees right: (3 sin 30, 0, 3 cos 30) =
		/// (1.5, 0, 2.6), so the head should yaw by 30.
		/// </summary>
		static readonly Vector3 thirtyDegreesRight = new Vector3(1.5f, 0, 3 * MathF.Cos(MathF.PI / 6));

		public void Dispose() {
			foreach (var component in scene) { UnityEngine.Object.Destroy(component.gameObject); }
		}

		(EuclidModel, EuclidCamera) Show(Action<EuclidModelConfig> setup = null, string text = null) {
			// Null text loads the shared model file; any other text is parsed as a whole model.
			var model = Program.CreateModel(text == null ? AssetTests.ModelFile() : new TextAsset(text));
			// The setup runs before the camera is made and before Start, so config changes are in
			// place when the model loads.
			setup?.Invoke(model.configure);
			// False marks the left eye; the two-camera test passes true for the right.
			var camera = Program.CreateCamera(inFront, false, model);
			Play(model, camera);
			return (model, camera);
		}

		void Play(params Component[] objects) {
			scene.AddRange(objects);
			Program.Start(objects);
			// One frame right away, so meshes, materials and parameters exist before any
			// assertion.
			Frame();
		}

		void Frame() { Program.PlayFrame(1 / 30f, scene.ToArray()); }

		/// <summary>
		/// The first backend the camera's profiler lists, which is the model's when one model is
		/// shown.
		/// </summary>
		static EuclidModelBackend Backend(EuclidCamera camera) { return camera.GetComponent<ModelProfiler>()[0].backend; }
		/// <summary>
		/// First throws when no renderer under parent has that name, so a missing art mesh fails
		/// the test here.
		/// </summary>
		static MeshRenderer Renderer(Component parent, string name) { return Program.MeshRenderers(parent.transform).First(r => r.name == name); }
		static IEnumerable<Transform> Children(Transform parent) { return Enumerable.Range(0, parent.childCount).Select(parent.GetChild); }

		static MaterialPropertyBlock Properties(MeshRenderer renderer) {
			var properties = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(properties);
			return properties;
		}

		[Fact]
		public void AModelIsShownAsOneMeshObjectPerArtMesh() {
			var (model, _) = Show();
			Assert.Equal(new[] { "Euclid Model Backend", "RootOffset" }, Children(model.transform).Select(t => t.name));
			var face = Renderer(model, "face");
			var mesh = face.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(-100, 0, 0), new Vector3(0, -100, 0), new Vector3(-100, -100, 0) }, mesh.vertices);
			var uvs = new List<Vector3>();
			mesh.GetUVs(0, uvs);
			Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(0, -1, 1), new Vector3(1, -1, 0.25f) }, uvs);
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, mesh.triangles);
			// Each art mesh gets its own renderer, whose material name reflects its blend and
			// masking and whose _MainTex is the model texture it uses.
			Assert.Equal((true, 10), (face.enabled, face.sortingOrder));
			Assert.Equal(new[] { "ModelNormalMaterial", "ModelMultiplyMaterial", "ModelMaskedAdditiveMaterial", "ModelNormalMaterial", "ModelSSMaskedNormalMaterial" },
				new[] { "face", "shadow", "cheek", "depth", "behind" }.Select(name => Renderer(model, name).sharedMaterial.name));
			var mainTex = Shader.PropertyToID("_MainTex");
			Assert.Equal(("face", "hair"), (Properties(face).GetTexture(mainTex).name, Properties(Renderer(model, "shadow")).GetTexture(mainTex).name));
		}

		[Fact]
		public void TheHeadTurnsToTheCameraUnlessItsAnchorIsInactive() {
			var (model, camera) = Show(config => config.HeadJointAxis = EuclidModelConfig.HeadJointAxisType.Y_up);
			camera.transform.position = thirtyDegreesRight;
			Frame();
			var backend = Backend(camera);
			Assert.Equal((30, 0), (Math.Round(backend.getParameterValue("PARAM_JOINT_X")), Math.Round(backend.getParameterValue("PARAM_JOINT_Y"))));
			var anchor = model.transform.GetChild(0);
			Assert.Equal(30, Math.Round(anchor.eulerAngles.y));

			// An inactive anchor stops the updates, so the angle stays at 30 even with the camera
			// back in front.
			anchor.gameObject.SetActive(false);
			camera.transform.position = inFront;
			Frame();
			Assert.Equal(30, Math.Round(backend.getParameterValue("PARAM_JOINT_X")));
		}

		[Fact]
		public void TheCameraBackendAddsTheOffsetsToTheHeadAngles() {
			var model = Program.CreateModel(AssetTests.ModelFile());
			model.configure.HeadJointAxis = EuclidModelConfig.HeadJointAxisType.Y_up;
			scene.Add(model);
			var cameraBackend = new EuclidCameraBackend(false);
			var backend = new EuclidModelBackend(model.configure, model.transform);
			cameraBackend.registerEuclidModel(backend);
			cameraBackend.InitializeModel(new GameObject("Camera", typeof(Camera)).transform);
			// The trailing arguments are offsets added to the angles: yaw 30 + 5 = 35, pitch 0 - 5
			// = -5.
			cameraBackend.LateUpdateEuclidModelParameter(thirtyDegreesRight, 5, -5);
			Assert.Equal((35, -5), (Math.Round(backend.getParameterValue("PARAM_JOINT_X")), Math.Round(backend.getParameterValue("PARAM_JOINT_Y"))));
			// Built outside Program, so the backend is destroyed here; the model sits in scene
			// only so its GameObject is removed.
			backend.Destroy();
		}

		[Fact]
		public void ParametersAreSetThroughTheBackendAndTheActiveParameterObjects() {
			var (model, camera) = Show();
			var backend = Backend(camera);
			backend.setParameterValue("PARAM_SMILE", 0.25f);
			Assert.Equal(0.25f, backend.getParameterValue("PARAM_SMILE"));

			var root = new GameObject("Parameters", typeof(ParameterRoot));
			root.transform.SetParent(model.transform, false);
			// Only the active object is applied: 0.75 replaces the 0.25 set above, and the
			// inactive 0.1 is ignored.
			foreach (var (value, active) in new[] { (0.75f, true), (0.1f, false) }) {
				var parameter = new GameObject("Smile", typeof(ParameterObject));
				parameter.GetComponent<ParameterObject>().NameCache = "PARAM_SMILE";
				parameter.GetComponent<ParameterObject>().value = value;
				parameter.SetActive(active);
				parameter.transform.SetParent(root.transform, false);
			}
			Frame();
			Assert.Equal(0.75f, backend.getParameterValue("PARAM_SMILE"));
		}

		[Fact]
		public void PhysicsOverridesAndControlBonesReachTheNativeModel() {
			var body = new GameObject("Body");
			var neck = new GameObject("Neck");
			neck.transform.SetParent(body.transform, false);
			neck.transform.localPosition = new Vector3(1, 2, 3);
			// The Neck bone at (1, 2, 3) under the body model is where the neck joint lands below,
			// with x flipped.
			var (model, camera) = Show(config => config.bodyModel = body.transform);
			var points = new GameObject("Points", typeof(PhysicsPointRoot));
			points.transform.SetParent(model.transform, false);
			PhysicsPointRoot.GenerateBoneStructure(points, model.configure.ModelAsset);
			// The same generator as in the asset tests, so child 0 of child 0 is the hair point
			// (id 3).
			var hair = points.transform.GetChild(0).GetChild(0).GetComponent<PhysicsPointObject>();
			hair.Override = true;
			hair.rotation = new Vector3(0, 0, 90);
			Frame();

			var native = Backend(camera).eModelNative;
			var offset = model.configure.rootOffset.position;
			// Native positions have x negated: the root sits at the root offset and the neck at
			// the Neck bone's (1, 2, 3) with x flipped.
			AssertNear(new Vector3(-offset.x, offset.y, offset.z), native.debug_GetJointPosition(0).updatedPosition);
			AssertNear(new Vector3(-1, 2, 3), native.debug_GetJointPosition(1).updatedPosition);
			AssertNear(new Vector3(-2, -1, 3), native.debug_GetJointPosition(3).updatedPosition);
			AssertNear(new Vector3(1, 1, 1), native.debug_GetJointPosition(4).updatedPosition);
			// After a reset, the hair point returns to the neck's position.
			Backend(camera).ResetPhysicsState();
			AssertNear(new Vector3(-1, 2, 3), native.debug_GetJointPosition(3).updatedPosition);
		}

		[Theory]
		[InlineData(false, "DrawMesh face")]
		[InlineData(true, "DrawMeshInstanced face 1")]
		public void MaskedMeshesGetTheirTileOfTheMaskTexture(bool instancing, string draw) {
			// Either way, the recorded commands include the face mesh, in the form chosen by the
			// mask material's instancing flag.
			var (model, _) = Show(config => config.MaskMaterial.enableInstancing = instancing);
			var properties = Properties(Renderer(model, "cheek"));
			Assert.Equal("EuclidMaskTexture", properties.GetTexture(Shader.PropertyToID("euclid_MaskTex")).name);
			// The tile takes a third of the texture on each axis at offset (0, 0), in channel 0.
			Assert.Equal(new Vector4(1 / 3f, 1 / 3f, 0, 0), properties.GetVector(Shader.PropertyToID("euclid_MaskTex_ST")));
			Assert.Equal(0, properties.GetFloat(Shader.PropertyToID("euclid_MaskChannel")));
			Assert.Contains(draw, Graphics.lastExecuted);
		}

		[Fact]
		public void MasksOfTheSameMeshesAndThresholdShareATileAndNewTilesFillTheChannelsInTurnUntilThePoolIsFull() {
			// Mesh m0 masks m1 to m7, each taking the next threshold; m7 repeats m1's 0.1, so only
			// six masks differ.
			var text = new StringBuilder("euclid 1\ncanvas 100 100 1 50 50 0 0 0\ntexture t.png\n");
			var triangle = "v 0 0 0 0 0\nv 1 0 0 1 0\nv 0 1 0 0 1\ntri 0 1 2\n";
			text.Append("mesh m0 0 0 0 0 0\n" + triangle);
			var thresholds = new[] { "0.1", "0.2", "0.3", "0.4", "0.5", "0.6", "0.1" };
			for (int i = 1; i <= thresholds.Length; i++) { text.Append($"mesh m{i} 0 0 {i} 0 {thresholds[i - 1]}\n{triangle}mask m0 1\n"); }
			var (model, _) = Show(config => config.MaskDivider = 1, text.ToString());

			var tiles = Enumerable.Range(1, thresholds.Length).Select(i => Properties(Renderer(model, "m" + i)))
				.Select(p => (p.GetFloat("euclid_MaskChannel"), p.GetVector(Shader.PropertyToID("euclid_MaskTex_ST"))));
			// With MaskDivider 1 each channel takes four tiles, at offsets (0,0), (0,0.5),
			// (0.5,0), (0.5,0.5). The fifth and sixth masks start channel 1, and m7 reuses m1's
			// tile, so m0 is drawn six times.
			Assert.Equal(new[] { (0f, 0f, 0f), (0, 0, 0.5f), (0, 0.5f, 0), (0, 0.5f, 0.5f), (1, 0, 0), (1, 0, 0.5f), (0, 0, 0) },
				tiles.Select(t => (t.Item1, t.Item2.z, t.Item2.w)));
			Assert.Equal(6, Graphics.lastExecuted.Count(command => command == "DrawMesh m0"));

			var (full, _) = Show(config => config.MaskDivider = 0, text.ToString());
			// With MaskDivider 0 a mask fills a whole channel, so m1 to m4 take the four channels
			// and m0 is drawn four times; with the pool full, m5 and m6 get channel 0, like m7,
			// which shares m1's.
			Assert.Equal(new[] { 0f, 1, 2, 3, 0, 0, 0 }, Enumerable.Range(1, thresholds.Length).Select(i => Properties(Renderer(full, "m" + i)).GetFloat("euclid_MaskChannel")));
			Assert.Equal(4, Graphics.lastExecuted.Count(command => command == "DrawMesh m0"));
		}

		[Fact]
		public void MeshesMaskedByADepthMeshDrawTheirMasksJustBeforeThem() {
			var (model, _) = Show();
			var baseMask = Renderer(model, "BaseMask:behind");
			var mask = Renderer(model, "Mask:depth of behind");
			// A mesh masked by a depth mesh gets two extra renderers sorted just before its 50: a
			// base mask of its own mesh at 48 and a mask of the depth mesh at 49.
			Assert.Equal(50, Renderer(model, "behind").sortingOrder);
			Assert.Equal((48, "SSBaseMaterial", "behind"), (baseMask.sortingOrder, baseMask.sharedMaterial.name, baseMask.GetComponent<MeshFilter>().sharedMesh.name));
			Assert.Equal((49, "SSMaskMaterial", "depth"), (mask.sortingOrder, mask.sharedMaterial.name, mask.GetComponent<MeshFilter>().sharedMesh.name));
		}

		[Fact]
		public void TwoCamerasDrawTheModelForBothEyesFromOneConfig() {
			var model = Program.CreateModel(AssetTests.ModelFile());
			var left = Program.CreateCamera(inFront, false, model);
			var right = Program.CreateCamera(inFront + new Vector3(0.1f, 0, 0), true, model);
			Play(model, left, right);
			var anchors = Children(model.transform).Where(t => t.name == "Euclid Model Backend");
			// Each camera makes its own anchor, and the right eye's copy is flagged through
			// euclid_RightEye, while both backends share one config and one RootOffset.
			Assert.Equal(new[] { 0f, 1f }, anchors.Select(anchor => Properties(Renderer(anchor, "face")).GetFloat("euclid_RightEye")));
			Assert.Same(Backend(left).configure, Backend(right).configure);
			Assert.Single(Children(model.transform), t => t.name == "RootOffset");
		}

		[Fact]
		public void UseThreadAppliesHeldValuesBetweenFramesWithTheAnglesOneFrameBehind() {
			var (model, camera) = Show(config => config.UseThread = true);
			var backend = Backend(camera);
			var anchor = model.transform.GetChild(0);
			var angles = anchor.eulerAngles;
			backend.setParameterValue("PARAM_SMILE", 0.25f);
			Assert.Equal(0.25f, backend.getParameterValue("PARAM_SMILE"));
			// With the thread on, a new value is held on the managed side: reads give 0.25 while
			// the native model keeps the default 0.5 until the next frame.
			Assert.Equal(0.5f, NativeInterface.ecdGetParameterValue(backend.eModelNative.InternalModelPtr, "PARAM_SMILE"));

			camera.transform.position = thirtyDegreesRight;
			Frame();
			Assert.Equal(0.25f, NativeInterface.ecdGetParameterValue(backend.eModelNative.InternalModelPtr, "PARAM_SMILE"));
			// The angles lag one frame: the frame that applies the value leaves the anchor
			// unchanged, and only the next one turns it.
			AssertNear(angles, anchor.eulerAngles);
			Frame();
			Assert.True(Vector3.Distance(angles, anchor.eulerAngles) > 1);
		}

		[Fact]
		public void DoubleBufferedMeshesSwapFrontAndBackEachUpload() {
			var (model, _) = Show(config => config.MeshDoubleBuffering = true);
			var filter = Renderer(model, "face").GetComponent<MeshFilter>();
			var first = filter.sharedMesh;
			Frame();
			// Show already played a frame, so this upload swaps in the other mesh, filled with the
			// same vertices; the next upload swaps back.
			Assert.NotSame(first, filter.sharedMesh);
			Assert.Equal(first.vertices, filter.sharedMesh.vertices);
			Frame();
			Assert.Same(first, filter.sharedMesh);
		}

		[Fact]
		public void TheProfilerGivesEachBackendsCpuTimes() {
			var (_, camera) = Show();
			var profiler = camera.GetComponent<ModelProfiler>();
			var stat = Assert.Single(profiler);
			Assert.Equal(1, profiler.Count);
			Assert.Same(profiler[0].backend, stat.backend);
			Assert.True(stat.update > TimeSpan.Zero && stat.render > TimeSpan.Zero);
		}

		[Fact]
		public void ClosingAndDestroyingReleaseTheSceneObjectsMaskTextureNativeModelAndBody() {
			var (model, camera) = Show(config => config.UseThread = true);
			var backend = Backend(camera);
			// The private worker thread is read by reflection before closing, so its end can be
			// checked later.
			var worker = (Thread)typeof(EuclidModelNative).GetField("workerThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(backend.eModelNative);
			var maskTexture = Properties(Renderer(model, "cheek")).GetTexture(Shader.PropertyToID("euclid_MaskTex"));
			// Close removes the anchor and its renderers and frees the mask texture, but leaves
			// RootOffset.
			backend.Close();
			Assert.Equal(new[] { "RootOffset" }, Children(model.transform).Select(t => t.name));
			// Unity's overloaded equality reports a destroyed texture as null, which Assert.Null
			// would not see.
			Assert.True(maskTexture == null);

			// Destroying the camera releases the native model, stops the worker thread and empties
			// the profiler.
			UnityEngine.Object.Destroy(camera.gameObject);
			Assert.Null(backend.eModelNative);
			Assert.False(worker.IsAlive);
			Assert.Equal(0, camera.GetComponent<ModelProfiler>().Count);
			var asset = model.configure.ModelAsset;
			UnityEngine.Object.Destroy(asset);
			Assert.False(asset.Valid);
		}

		[Fact]
		public void AFileThatIsNoModelAndAMeshWithoutTextureAreLoggedAndTheOtherModelsStillDrawn() {
			var errors = new StringWriter();
			var stderr = Console.Error;
			// Error output is captured so the logged lines can be checked, and the finally block
			// restores it even when an assertion fails.
			Console.SetError(errors);
			try {
				var broken = Program.CreateModel(new TextAsset("not a model"));
				// The appended mesh bare has no valid texture; the rest of this model is the
				// shared file.
				var model = Program.CreateModel(new TextAsset(AssetTests.ModelFile().text + "mesh bare -1 0 60 0 0\nv 0 0 0 0 0\nv 1 0 0 1 0\nv 0 1 0 0 1\ntri 0 1 2\n"));
				model.configure.HeadJointAxis = EuclidModelConfig.HeadJointAxisType.Y_up;
				var camera = Program.CreateCamera(thirtyDegreesRight, false, broken, model);
				Play(broken, model, camera);
				Frame();
				Frame();
				// Exactly two lines, in this order, over three frames: one for the broken model
				// and one for the textureless mesh.
				Assert.Collection(errors.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries),
					line => Assert.EndsWith("Failed to load model.", line), line => Assert.EndsWith("Model has no valid texture resource ID.", line));
				// Only the good model has a backend in the profiler, and it still updates, turns
				// to the camera at 30 and shows bare.
				var stat = Assert.Single(camera.GetComponent<ModelProfiler>());
				Assert.True(stat.update > TimeSpan.Zero && stat.render > TimeSpan.Zero);
				Assert.Equal(30, Math.Round(stat.backend.getParameterValue("PARAM_JOINT_X")));
				Assert.True(Renderer(model, "bare").enabled);
			} finally {
				Console.SetError(stderr);
			}
		}
	}
}
