/*
 * Divides the mask texture into a subdiv-by-subdiv grid in each of four color channels and hands
 * out one cell per distinct stencil set. Meshes with equal enabled stencil lists and thresholds
 * share a tile. The tile's used count tells the renderer whether a mesh was first. The tile array
 * is static and only grows, so pools built each frame reuse it. usedTile marks how many entries
 * belong to the current pool.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using live2d.Euclid.Extension.Rect;
using live2d.Euclid.Extension.Vector;
using live2d.Euclid.SDKUnity.Native;
using UnityEngine;

namespace live2d.Euclid.SDKUnity.Graphics {
	struct TilePool {
		public struct Tile {
			public int used;
			public float threshold;
			public int irefMask;
			public int channel;
			public Vector2 translate;
			public Vector4 bounds;
		}

		int usedTile;
		readonly int subdiv;
		readonly Vector2 TileSize;
		public readonly float invSubdiv;
		readonly EuclidModelConfig configure;
		readonly EuclidMesh[] meshList;

		static Tile[] tiles;
		/// <summary>
		/// Four cells per grid position, one per color channel.
		/// </summary>
		static int _tilesupto(int subdiv) { return subdiv * subdiv * 4; }

		public bool Clean { get { return usedTile == 0; } }
		int TileCount { get { return subdiv * subdiv; } }
		int TilesUpto { get { return TileCount * 4; } }

		public TilePool(EuclidModelConfig configure, EuclidMesh[] meshList) {
			usedTile = 0;
			// For example, a MaskDivider of 1 gives a 2-by-2 grid, which is 4 cells per channel
			// and 16 tiles in all.
			subdiv = configure.MaskDivider + 1;
			this.configure = configure;
			this.meshList = meshList;
			
			int tileCount = _tilesupto(subdiv);
			if(tiles == null || tiles.Length < tileCount) {
				tiles = new Tile[tileCount];
			}

			invSubdiv = 1f / subdiv;
			TileSize = new Vector2(configure.MaskTextureSize * invSubdiv, configure.MaskTextureSize * invSubdiv);
		}

		static bool MemberwiseEquals(List<int> lhs, List<int> rhs) {
			if(lhs.Count != rhs.Count) { return false; }
			for(int i = 0, count_ = lhs.Count; i < count_; i++) {
				if(lhs[i] != rhs[i]) { return false; }
			}
			return true;
		}

		Tile AllocateTile(float threshold, int meshIndex, Vector4 bounds) {
			// Fills every cell of one channel before moving to the next. With subdiv 2 and
			// usedTile 5, channel is 1, u is 0 and v is 1, so translate is (0, 0.5).
			int channel = usedTile / TileCount;
			int tuid = usedTile % TileCount;
			int u = tuid / subdiv;
			int v = tuid % subdiv;

			Tile tile = new Tile {
				used = 1,
				threshold = threshold,
				irefMask = meshIndex,
				channel = channel,
				translate = new Vector2(u * invSubdiv, v * invSubdiv),
				bounds = bounds
			};

			tiles[usedTile++] = tile;
			return tile;
		}

		int FindTile(List<int> masks, float threshold) {
			for(int i = 0; i < usedTile; i++) {
				List<int> _masks = meshList[tiles[i].irefMask].EnabledStencilList;
				// Thresholds compare exactly, and stencil lists must match in both order and
				// contents.
				if(tiles[i].threshold == threshold && MemberwiseEquals(masks, _masks)) {
					return i;
				}
			}
			return -1;
		}

		// xy means origin | zw means inverted size
		Vector4 MaskBounds(List<int> masks) {
			Rect bounds = meshList[masks[0]].MeshBounds;
			for(int i = 1, count_ = masks.Count; i < count_; i++) {
				bounds = bounds.United(meshList[masks[i]].MeshBounds);
			}
			// The origin is measured from the union's corner to the model center, in units of the
			// clamped size.
			Vector2 origin = (Vector2)configure.CenterPosition - bounds.position;
			// Clamping to at least one tile size keeps tiny masks from getting very large inverse
			// scales.
			Vector2 invSize = Vector2.Max(bounds.size, TileSize).Inverted();
			origin.Scale(invSize);
			return new Vector4(origin.x, origin.y, invSize.x, invSize.y);
		}

		public Tile AcquireTile(int meshIndex) {
			var mesh = meshList[meshIndex];
			var masks = mesh.EnabledStencilList;
			float threshold = mesh.StencilThreshold;
			int foundIndex = FindTile(masks, threshold);

			if(foundIndex < 0) {
				// A full pool gives an unused tile, which is never drawn into, rather than a tile
				// past the array or beyond the fourth channel.
				if(usedTile == TilesUpto) { return default(Tile); }
				Vector4 bounds = MaskBounds(masks);
				return AllocateTile(threshold, meshIndex, bounds);
			} else {
				// Only the stored tile's count grows; the caller receives a copy.
				tiles[foundIndex].used++;
				return tiles[foundIndex];
			}
		}
	}
}
