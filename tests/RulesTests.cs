/*
 * Unit checks of the math and small helpers the scene relies on: head angles from a camera
 * position, the root rotation for each head joint axis, forbidden characters in parameter ids, and
 * the front and back swap of a mesh object. AssertNear is shared with the scene tests.
 */
using live2d.Euclid;
using live2d.Euclid.SDKUnity.Native;
using UnityEngine;
using Xunit;

namespace EuclidSDK.Tests {
	public class RulesTests {
		internal static void AssertNear(Vector3 expected, Vector3 actual) {
			// Passes when the two points are less than 0.001 apart, which absorbs float error in
			// the angle and rotation math.
			Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");
		}

		[Fact]
		public void ConvertLive2dParameterTakesYawFromALevelView() {
			// A level camera 2 units away, 30 degrees right of +z, at (1, 0, 1.73); yaw comes back
			// in x as 30 and pitch in y as 0.
			var camera = new Vector3(System.MathF.Sin(System.MathF.PI / 6), 0, System.MathF.Cos(System.MathF.PI / 6)) * 2;
			var angles = ParameterConversion.ConvertLive2dParameter(Matrix4x4.Rotate(Quaternion.identity), camera, Vector3.zero, Vector3.up, Matrix4x4.Rotate(Quaternion.identity));
			AssertNear(new Vector3(30, 0, 0), angles);
		}

		[Theory]
		[InlineData(2, -1, -90)]
		[InlineData(-2, 1, 90)]
		public void ConvertLive2dParameterClampsPitchStraightAboveAndBelow(float height, float sign, float pitch) {
			// Straight above (height 2) gives pitch -90 and straight below gives +90; the extra
			// 0.5 then shows in x as 0.5 radians in degrees, about 28.65, negative above and
			// positive below.
			var angles = ParameterConversion.ConvertLive2dParameter(Matrix4x4.Rotate(Quaternion.identity), new Vector3(0, height, 0), Vector3.zero, Vector3.up, Matrix4x4.Rotate(Quaternion.identity), 0.5f);
			AssertNear(new Vector3(sign * 0.5f * Mathf.Rad2Deg, pitch, 0), angles);
		}

		[Theory]
		[InlineData(EuclidModelConfig.HeadJointAxisType.X_up, -1, 0, 0)]
		[InlineData(EuclidModelConfig.HeadJointAxisType.Y_up, 0, 1, 0)]
		[InlineData(EuclidModelConfig.HeadJointAxisType.Z_up, 0, 0, 1)]
		[InlineData(EuclidModelConfig.HeadJointAxisType.X_down, 1, 0, 0)]
		[InlineData(EuclidModelConfig.HeadJointAxisType.Y_down, 0, -1, 0)]
		[InlineData(EuclidModelConfig.HeadJointAxisType.Z_down, 0, 0, -1)]
		internal void UpdateRootRotationTurnsUpOntoTheHeadJointAxis(EuclidModelConfig.HeadJointAxisType axis, float x, float y, float z) {
			var config = new EuclidModelConfig { HeadJointAxis = axis };
			new EuclidModelBackend(config, null).UpdateRootRotation();
			// X_up sends up to -x and X_down to +x, while the Y and Z types send it along the
			// named axis.
			AssertNear(new Vector3(x, y, z), config.rootRotation * Vector3.up);
		}

		[Fact]
		public void UpdateRootRotationCancelsTheHeadRotation() {
			var config = new EuclidModelConfig { HeadJointAxis = EuclidModelConfig.HeadJointAxisType.Y_up, HeadRotation = 90 };
			new EuclidModelBackend(config, null).UpdateRootRotation();
			// A HeadRotation of 90 about y is undone: forward (0, 0, 1) ends at -x, where a +90
			// turn would put it at +x.
			AssertNear(new Vector3(-1, 0, 0), config.rootRotation * new Vector3(0, 0, 1));
		}

		[Fact]
		public void HasConstraintCharFindsForbiddenCharacters() {
			Assert.True(ParameterId.hasConstraintChar("a/b"));
			Assert.True(ParameterId.hasConstraintChar("back\\slash"));
			Assert.True(ParameterId.hasConstraintChar(ParameterId.Invalid.getString()));
			Assert.False(ParameterId.hasConstraintChar("PARAM_ANGLE_X"));
		}

		[Fact]
		public void MeshObjectSwapsFrontAndBackOnlyWhenDoubleBuffering() {
			var doubled = new MeshObject("doubled", true);
			Mesh front = doubled.frontMesh, back = doubled.backMesh;
			doubled.activateBackMesh();
			Assert.Same(back, doubled.frontMesh);
			Assert.Same(front, doubled.backMesh);
			// With double buffering the pair swaps and sharedMesh follows the new front; without
			// it there is no back mesh and the front stays in place.
			Assert.Same(back, doubled.sharedMesh);

			var single = new MeshObject("single", false);
			front = single.frontMesh;
			single.activateBackMesh();
			Assert.Null(single.backMesh);
			Assert.Same(front, single.sharedMesh);
		}
	}
}
