/*
 * Builds each frame's mask texture. Each mesh that is enabled, has stencils and does not use a
 * stencil mask gets a tile from a fresh TilePool. Only the first mesh to claim a tile draws its
 * stencil meshes into it. Commands execute only when some tile was allocated.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using live2d.Euclid.SDKUnity.Native;

namespace live2d.Euclid.SDKUnity.Graphics {
	partial class MaskRenderer {
		void DrawMesh(EuclidMesh mesh, TilePool.Tile tile, float tileScale) {
			strategy.BeginMesh(mesh);

			// W carries parameters, not a transform: column 0 holds the bounds, column 1 the tile
			// scale twice and then the offset, and column 2 the channel and the threshold.
			var W = Matrix4x4.zero;
			W.SetColumn(0, tile.bounds);
			W[4] = tileScale;
			W[5] = tileScale;
			W[6] = tile.translate.x;
			W[7] = tile.translate.y;
			W[8] = tile.channel;
			W[9] = mesh.StencilThreshold;

			for(int j = 0, count_ = mesh.EnabledStencilList.Count; j < count_; j++) {
				int index = mesh.EnabledStencilList[j];
				strategy.DrawMesh(index, meshList[index], W);
			}

			strategy.EndMesh(mesh);
		}

		internal void Render() {
			var tilePool = new TilePool(configure, meshList);

			reviveMaskTexture();
			strategy.OnPreRender();

			_buffer.SetRenderTarget(Texture);
			_buffer.ClearRenderTarget(false, true, Color.clear);
			_buffer.SetGlobalFloat(meshScaleFactor, configure.EuclidMeshScale);
			_buffer.SetGlobalFloat(modelDistance, model.CameraDistance);

			for(int i = 0; i < meshList.Length; i++) {
				EuclidMesh mesh = meshList[i];
				if(
					mesh.status == EuclidMesh.MeshStatus.Enabled &&
					mesh.HasStencil() &&
					!mesh.UseStencilMask()
				) {
					var tile = tilePool.AcquireTile(i);
					mesh.SetMaskProperty(Texture, tile, tilePool.invSubdiv, model.CameraDistance);
					// A count of one means this mesh claimed the tile first, while later meshes
					// sharing it reuse what was drawn. A full pool's empty tile has a count of
					// zero and is skipped.
					if(tile.used == 1) { DrawMesh(mesh, tile, tilePool.invSubdiv); }
				}
			}

			if(!tilePool.Clean) {
				strategy.Submit();
				UnityEngine.Graphics.ExecuteCommandBuffer(_buffer);
			}

			strategy.OnPostRender();

			// Empties the buffer so the next Render starts recording from nothing.
			_buffer.Clear();
		}
	}
}
