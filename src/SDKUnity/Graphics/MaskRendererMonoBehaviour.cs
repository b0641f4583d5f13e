/*
 * Manages the mask texture and command buffer. Awake creates the buffer and looks up shader IDs.
 * reviveMaskTexture rebuilds the texture when the configured size or format changes, and OnDestroy
 * frees both.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using live2d.Euclid.SDKUnity.Native;

namespace live2d.Euclid.SDKUnity.Graphics {
	public sealed partial class MaskRenderer {
		void destroyTexture() {
			Texture.Release();
			// Outside play mode the deferred Destroy is not allowed, so DestroyImmediate is used
			// there.
			if(Application.isPlaying) {
				UnityEngine.Object.Destroy(Texture);
			} else {
				UnityEngine.Object.DestroyImmediate(Texture);
			}
			Texture = null;
		}

		void reviveMaskTexture() {
			if(Texture) {
				// Only the width is compared because the texture is always created square.
				if(Texture.width != configure.MaskTextureSize || Texture.format != configure.MaskTextureFormat) {
					destroyTexture();
				} else {
					return;
				}
			}
			Texture = new RenderTexture(configure.MaskTextureSize, configure.MaskTextureSize, 0, configure.MaskTextureFormat, RenderTextureReadWrite.Linear);
			Texture.name = "EuclidMaskTexture";
		}

		void Awake() {
			_buffer = new CommandBuffer();
			_buffer.name = "EuclidMaskCommandBuffer";
			meshScaleFactor = Shader.PropertyToID("euclid_MeshScaleFactor");
			modelDistance = Shader.PropertyToID("euclid_ModelDistance");
		}

		void Update() { }

		void OnDisable() {
			if(Texture != null) { Texture.DiscardContents(); }
		}
		void OnDestroy() { destroyTexture(); _buffer.Release(); }
	}
}
