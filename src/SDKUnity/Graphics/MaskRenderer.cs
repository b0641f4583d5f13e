/*
 * Renders a model's clipping masks into a render texture through a command buffer. Initialize
 * binds the model, makes sure the texture matches the configured size and format, and picks a
 * drawing strategy. It uses GPU instancing when both the platform and the mask material allow it,
 * and otherwise one draw per mask. Render calls the strategy around each frame and each masked
 * mesh. The instanced strategy collects one matrix per draw and issues them in Submit, while the
 * on-demand strategy records each draw straight into the buffer.
 */
using live2d.Euclid.SDKUnity.Native;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace live2d.Euclid.SDKUnity.Graphics {
	[ExecuteInEditMode, AddComponentMenu("")]
	public sealed partial class MaskRenderer : MonoBehaviour {
		internal EuclidModelNative model;
		RenderStrategy strategy;

		[SerializeField] RenderTexture Texture;
		CommandBuffer _buffer;
		/// <summary>
		/// Shader property IDs are filled in Awake and shared by every instance.
		/// </summary>
		static int meshScaleFactor;
		static int modelDistance;
		internal EuclidModelConfig configure { get { return model.configure; } }
		internal EuclidMesh[] meshList { get { return model._euclidMeshList; } }

		internal void Initialize(EuclidModelNative model) {
			this.model = model;
			reviveMaskTexture();
			// Allocates the texture's GPU surface before any commands target it.
			Texture.Create();
			if(SystemInfo.supportsInstancing && configure.MaskMaterial.enableInstancing) {
				strategy = new InstancingRenderStrategy(this);
			} else {
				strategy = new OnDemandRenderStrategy(this);
			}
		}

		abstract class RenderStrategy {
			readonly MaskRenderer _renderer;
			protected readonly Material material;

			protected EuclidModelNative model => _renderer.model;
			protected EuclidBody body => model.body;
			protected CommandBuffer buffer => _renderer._buffer;
			protected EuclidMesh[] meshList => model._euclidMeshList;

			/// <summary>
			/// One block is shared by every draw of this strategy, and GetPropertyBlock overwrites
			/// its texture and returns the same instance each time.
			/// </summary>
			MaterialPropertyBlock propBlock = new MaterialPropertyBlock();

			public RenderStrategy(MaskRenderer renderer) {
				_renderer = renderer;
				material = _renderer.configure.MaskMaterial;
			}

			static readonly int propIDMainTex = Shader.PropertyToID("_MainTex");
			protected MaterialPropertyBlock GetPropertyBlock(EuclidMesh mesh) {
				propBlock.SetTexture(propIDMainTex, mesh.texture);
				return propBlock;
			}

			public virtual void OnPreRender() { }
			public virtual void OnPostRender() { }
			public virtual void BeginMesh(EuclidMesh mesh) { }
			public virtual void EndMesh(EuclidMesh mesh) { }

			public abstract void DrawMesh(int index, EuclidMesh mesh, Matrix4x4 W);
			public abstract void Submit();
		}

		sealed class OnDemandRenderStrategy : RenderStrategy {
			public OnDemandRenderStrategy(MaskRenderer _renderer) : base(_renderer) { }

			public override void BeginMesh(EuclidMesh mesh) { buffer.BeginSample(mesh.IdName); }
			public override void EndMesh(EuclidMesh mesh) { buffer.EndSample(mesh.IdName); }
			public override void DrawMesh(int index, EuclidMesh mesh, Matrix4x4 W) {
				// Uses submesh 0, and pass -1 so every shader pass runs.
				buffer.DrawMesh(mesh.unityMesh, W, material, 0, -1, GetPropertyBlock(mesh));
			}
			public override void Submit() { }
		}

		sealed class InstancingRenderStrategy : RenderStrategy {
			/// <summary>
			/// Both arrays are indexed by the stencil mesh's index, with one slot per mesh in the
			/// model.
			/// </summary>
			readonly int[] maskCount;
			readonly Matrix4x4[][] maskMat;

			public InstancingRenderStrategy(MaskRenderer _renderer) : base(_renderer) {
				maskCount = new int[meshList.Length];
				maskMat = new Matrix4x4[meshList.Length][];

				// Counts how often each mesh appears in any StencilList to size its matrix array;
				// for example, if meshes 3 and 5 both list mesh 1, maskMat[1] gets two slots.
				foreach(var mesh in meshList) {
					if(mesh.HasStencil()) {
						for(int i = 0, count_ = mesh.StencilList.Length; i < count_; i++) {
							maskCount[mesh.StencilList[i]]++;
						}
					}
				}

				for(int i = 0, count_ = maskCount.Length; i < count_; i++) {
					if(0 < maskCount[i]) {
						maskMat[i] = new Matrix4x4[maskCount[i]];
					}
				}
			}

			/// <summary>
			/// The constructor leaves capacities in maskCount, so counts are reset here and filling
			/// restarts at slot zero each frame.
			/// </summary>
			public override void OnPreRender() { Array.Clear(maskCount, 0, maskCount.Length); }

			/// <summary>
			/// Appends the draw's parameter matrix to the stencil mesh's list instead of drawing
			/// now.
			/// </summary>
			public override void DrawMesh(int index, EuclidMesh mesh, Matrix4x4 W) { maskMat[index][maskCount[index]++] = W; }
			public override void Submit() {
				for(int i = 0; i < maskMat.Length; i++) {
					if(maskCount[i] != 0) {
						EuclidMesh mesh = meshList[i];
						buffer.BeginSample(mesh.IdName);
						// Issues one instanced draw per stencil mesh, covering every matrix
						// recorded for it this frame.
						buffer.DrawMeshInstanced(mesh.unityMesh, 0, material, -1, maskMat[i], maskCount[i], GetPropertyBlock(mesh));
						buffer.EndSample(mesh.IdName);
					}
				}
			}
		}
	}
}
