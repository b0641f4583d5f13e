// Part of the stand-in for the Unity engine (see Object.cs): cameras, meshes, materials, textures and
// command buffers keep what they are given, so a host can read it back; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
	public class Camera : Component {
		public bool orthographic { get; set; }
	}

	public sealed class MeshFilter : Component {
		public Mesh sharedMesh { get; set; }
	}

	public class MeshRenderer : Component {
		MaterialPropertyBlock properties = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public Material sharedMaterial { get; set; }
		/// <summary>
		/// The shared material itself; Unity would give the renderer its own copy.
		/// </summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
		public int sortingOrder { get; set; }

		/// <summary>
		/// The block's values are copied, as in Unity.
		/// </summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties) { this.properties = new MaterialPropertyBlock(properties); }
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(properties); }
	}

	public sealed class Mesh : Object {
		Vector3[] _vertices = new Vector3[0];
		int[] _triangles = new int[0];
		readonly Dictionary<int, Vector3[]> uvs = new Dictionary<int, Vector3[]>();

		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } }
		public int[] triangles { get { return (int[])_triangles.Clone(); } }

		public void MarkDynamic() { }
		public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); }
		public void SetUVs(int channel, List<Vector3> inUVs) { uvs[channel] = inUVs.ToArray(); }
		/// <summary>
		/// The submesh argument is ignored, and one triangle list is kept for the whole mesh,
		/// unlike Unity, which keeps a separate list for each submesh.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh) { _triangles = (int[])triangles.Clone(); }

		public void GetUVs(int channel, List<Vector3> outUVs) {
			outUVs.Clear();
			if (uvs.TryGetValue(channel, out var values)) { outUVs.AddRange(values); }
		}

		/// <summary>
		/// Nothing here culls, so no bounds are kept.
		/// </summary>
		public void RecalculateBounds() { }
	}

	public sealed class Shader : Object {
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		/// <summary>
		/// Every name gives a new Shader here, unlike Unity, which returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }

		/// <summary>
		/// One id per name.
		/// </summary>
		public static int PropertyToID(string name) {
			lock (ids) {
				if (!ids.TryGetValue(name, out int id)) { ids.Add(name, id = ids.Count + 1); }
				return id;
			}
		}
	}

	public class Material : Object {
		public Material(Shader shader) { this.shader = shader; }

		public Shader shader { get; set; }
		public bool enableInstancing { get; set; }
	}

	public sealed class MaterialPropertyBlock {
		readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public MaterialPropertyBlock() { }
		internal MaterialPropertyBlock(MaterialPropertyBlock source) { CopyFrom(source); }

		internal void CopyFrom(MaterialPropertyBlock source) {
			values.Clear();
			foreach (var pair in source.values) { values.Add(pair.Key, pair.Value); }
		}

		public void SetFloat(int nameID, float value) { values[nameID] = value; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
		public void SetTexture(int nameID, Texture value) { values[nameID] = value; }

		T Get<T>(int nameID) { return values.TryGetValue(nameID, out var value) ? (T)value : default(T); }
		public float GetFloat(int nameID) { return Get<float>(nameID); }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { return Get<Vector4>(nameID); }
		public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, R8 = 16 }

	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public class RenderTexture : Texture {
		/// <summary>
		/// The depth and readWrite arguments are ignored, unlike Unity, which sets the depth buffer
		/// and colour space from them.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public RenderTextureFormat format { get; }

		/// <summary>
		/// No memory stands behind the texture, so these have nothing to do.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
		public void DiscardContents() { }
	}

	public static class Graphics {
		/// <summary>
		/// The commands of the last buffer executed: the stand-in's record of what reached the GPU.
		/// </summary>
		public static IReadOnlyList<string> lastExecuted { get; private set; } = new string[0];

		public static void ExecuteCommandBuffer(CommandBuffer buffer) { lastExecuted = buffer.commands.ToArray(); }
	}
}

namespace UnityEngine.Rendering {
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

	public class SortingGroup : Component { }

	/// <summary>
	/// Records its commands as text, one a line, until Clear or Release.
	/// </summary>
	public class CommandBuffer {
		internal readonly List<string> commands = new List<string>();

		public string name { get; set; }

		public void SetRenderTarget(RenderTexture rt) { commands.Add("SetRenderTarget " + rt.name); }
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { commands.Add("ClearRenderTarget"); }
		public void SetGlobalFloat(int nameID, float value) { commands.Add("SetGlobalFloat " + nameID + " " + value); }

		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) {
			commands.Add("DrawMesh " + mesh.name);
		}

		public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties) {
			commands.Add("DrawMeshInstanced " + mesh.name + " " + count);
		}

		public void BeginSample(string name) { commands.Add("BeginSample " + name); }
		public void EndSample(string name) { commands.Add("EndSample " + name); }
		public void Clear() { commands.Clear(); }
		public void Release() { commands.Clear(); }
	}
}
