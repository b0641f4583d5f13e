/*
 * Checks the model asset on its own: loading from text, validity and format version, the parameter
 * and physics point lists it reports, the bone hierarchy built from those points, texture matching
 * by name, and loading with the mesh combining flag. ModelFile is also the model source for the
 * scene tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using live2d.Euclid;
using live2d.Euclid.SDKUnity.Native;
using UnityEngine;
using Xunit;

// The stand-in's Time and TilePool's tiles are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EuclidSDK.Tests {
	public class AssetTests {
		/// <summary>
		/// Reads the model file from the test output folder anew on each call, so no two tests
		/// share a TextAsset.
		/// </summary>
		internal static TextAsset ModelFile() {
			return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Models", "model.euclid")));
		}

		[Fact]
		public void CreateInstanceLoadsTheBodyThatDestroyingReleases() {
			var asset = EuclidModelAsset.CreateInstance(ModelFile());
			Assert.True(asset.Valid);
			Assert.Equal(1, EuclidBody.GetFormatVersion(asset));
			// Destroying the asset also releases its loaded body, so Valid turns false while the
			// C# reference is still usable.
			UnityEngine.Object.DestroyImmediate(asset);
			Assert.False(asset.Valid);
		}

		[Fact]
		public void IsValidTextAssetTellsAModelFromOtherText() {
			Assert.True(EuclidModelAsset.IsValidTextAsset(ModelFile()));
			Assert.False(EuclidModelAsset.IsValidTextAsset(new TextAsset("hello")));
		}

		[Fact]
		public void GetParametersInfoLeavesOutTheJointParameters() {
			// The model also drives PARAM_JOINT_X and PARAM_JOINT_Y, as the scene tests read, yet
			// only PARAM_SMILE is listed here.
			var info = Assert.Single(EuclidModelAsset.CreateInstance(ModelFile()).GetParametersInfo());
			Assert.Equal(("PARAM_SMILE", 0.5f, 0f, 1f), (info.Name, info.DefaultValue, info.MinimumValue, info.MaximumValue));
		}

		[Fact]
		public void BackendGetParametersInfoReadsATemporaryAssetTheAssetOrTheBody() {
			var config = new EuclidModelConfig { EuclidFile = new TextAsset("euclid 1\nparam PARAM_OTHER 0 0 1\n") };
			// With no asset on the config, the backend reads the inline EuclidFile text and leaves
			// ModelAsset unset, as the next assertion shows.
			Assert.Equal("PARAM_OTHER", Assert.Single(EuclidModelBackend.GetParametersInfo(config)).Name);
			Assert.Null(config.ModelAsset);

			config.ModelAsset = EuclidModelAsset.CreateInstance(ModelFile());
			// Once an asset is set, its list wins over the inline text, and creating the body does
			// not change that.
			Assert.Equal("PARAM_SMILE", Assert.Single(EuclidModelBackend.GetParametersInfo(config)).Name);
			Assert.NotNull(EuclidBody.GetInstance(config));
			Assert.Equal("PARAM_SMILE", Assert.Single(EuclidModelBackend.GetParametersInfo(config)).Name);
		}

		[Fact]
		public void GetPhysicsPointsInfoGivesEachPoint() {
			var points = EuclidModelAsset.CreateInstance(ModelFile()).GetPhysicsPointsInfo();
			Assert.Equal(new[] { "root", "neck", "collider", "hair", "ribbon" }, points.Select(p => p.name));
			// Parents are indices into the same list, with -1 for the root; the collider, hair and
			// ribbon all hang from the neck.
			Assert.Equal(new[] { -1, 0, 1, 1, 1 }, points.Select(p => p.parent));
			Assert.Equal(new[] { PhysicsPointType.Control, PhysicsPointType.Control }, points.Take(2).Select(p => p.type));
			Assert.Equal(new[] { false, false, true, false, false }, points.Select(p => p.isCollider));
			Assert.Equal(new Vector3(1, 2, 3), points[3].position);
		}

		[Fact]
		public void GenerateBoneStructurePutsEachPointUnderItsParentAndSkipsColliders() {
			var root = new GameObject("Points");
			PhysicsPointRoot.GenerateBoneStructure(root, EuclidModelAsset.CreateInstance(ModelFile()));
			// The root point gets no child object, so the only child is the neck; the collider at
			// index 2 is skipped, and hair and ribbon keep their list indices 3 and 4 as ids.
			Assert.Equal(1, root.transform.childCount);
			var neck = root.transform.GetChild(0);
			Assert.Equal(("neck", 1), (neck.name, neck.GetComponent<PhysicsPointObject>().id));
			Assert.Equal(new[] { ("hair", 3), ("ribbon", 4) }, Enumerable.Range(0, neck.childCount)
				.Select(i => neck.GetChild(i)).Select(t => (t.name, t.GetComponent<PhysicsPointObject>().id)));
		}

		[Fact]
		public void TheTextureListMatchesTexturesByNameWithoutPng() {
			var face = new Texture2D(1, 1) { name = "face" };
			var config = new EuclidModelConfig {
				EuclidFile = ModelFile(),
				TextureList = new[] { null, new Texture2D(1, 1) { name = "hair.png" }, face }
			};
			// Results follow the model's texture order, face then hair: the null entry is passed
			// over, and the texture named hair.png does not match, leaving the hair slot null.
			Assert.Equal(new[] { face, null }, EuclidBody.GetInstance(config).TextureList);
		}

		[Fact]
		public void AnAssetWithMeshCombiningLoadsThroughTheNativeFlag() {
			// Built without CreateInstance so the private model and flag fields can be set by
			// reflection before OnValidate is called by hand to load it.
			var asset = ScriptableObject.CreateInstance<EuclidModelAsset>();
			var flags = BindingFlags.Instance | BindingFlags.NonPublic;
			typeof(EuclidModelAsset).GetField("euclidModel", flags).SetValue(asset, ModelFile());
			typeof(EuclidModelAsset).GetField("__experimental_MeshCombining", flags).SetValue(asset, true);
			typeof(EuclidModelAsset).GetMethod("OnValidate", flags).Invoke(asset, null);
			Assert.True(asset.Valid);
			Assert.Single(asset.GetParametersInfo());
		}
	}
}
