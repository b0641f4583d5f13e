/*
 * Wraps one art mesh of a natively driven model as a Unity mesh object, copying vertex, UV and
 * index data out of native buffers and choosing materials and shader properties for it. The
 * constructor creates and parents the mesh object, Initialize builds its geometry and common
 * properties, InitializeStencilMesh resolves stencil ids against the complete mesh list and, for
 * meshes that need custom stencil drawing, builds extra mask renderers, and SetupMainMaterial and
 * SetupSSMaskMaterial assign materials and textures. Later calls refresh positions
 * (UpdatePositions), decide status (UpdateShowing), pick active masks (EnableStencilRenderer) and
 * apply visibility, UVs and sorting order (FinalizeRenderer). propBlock is the single block shared
 * by these steps; its values build up across calls and reach the renderer only when
 * SetPropertyBlock is called.
 */
using live2d.Euclid.SDKUnity.Graphics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace live2d.Euclid.SDKUnity.Native
{
    internal partial class EuclidMesh
    {
        // Shaderプロパティ // static-readonlyなのでコストがかかる点に注意
        private static readonly int propIDMainTex = Shader.PropertyToID("_MainTex");
        /// <summary>
        /// Each ID is resolved once for the type and then used as the key for writes into propBlock
        /// and the mask blocks.
        /// </summary>
        private static readonly int isRightEye = Shader.PropertyToID("euclid_RightEye");
        private static readonly int meshScaleFactor = Shader.PropertyToID("euclid_MeshScaleFactor");
        private static readonly int modelDistance = Shader.PropertyToID("euclid_ModelDistance");
        private static readonly int maskAlphaThreshold = Shader.PropertyToID("euclid_MaskThreshold");
        private static readonly int maskTexture = Shader.PropertyToID("euclid_MaskTex");
        private static readonly int maskTexture_ST = Shader.PropertyToID("euclid_MaskTex_ST");
        private static readonly int maskChannel = Shader.PropertyToID("euclid_MaskChannel");
        private static readonly int maskTileBounds = Shader.PropertyToID("euclid_MaskTileBounds");

        // プロパティブロック(全種類のシェーダ共通)
        private readonly MaterialPropertyBlock propBlock = new MaterialPropertyBlock();

        /// <summary>
        /// Owner of every native query; each getter here passes MeshIndex to it.
        /// </summary>
        private readonly EuclidModelNative _nativeModel;
        public readonly int MeshIndex;
        private MeshObject _mesh;

        public readonly bool HasDepthInfo; // Euclid Depth/Base描画専用のポリゴンか

        private MeshFilter _maskBaseFilter;        // 親のポリゴンのマスク用フィルタ
        private MeshRenderer _maskBaseRenderer;    // 親のポリゴンのマスク用レンダラ
        private MeshFilter[] _maskFilter;          // 子のポリゴンのマスク用フィルタ
        private MeshRenderer[] _maskRenderer;      // 子のポリゴンのマスク用レンダラ

        // Native uv/vertex 配列
        private IntPtr _vertexPtr; // Vector3[vertexCount] @ Native
        private IntPtr _uvsPtr;    // Vector2[vertexCount] @ Native
        
        /// <summary>
        /// Scratch list reused for vertex positions and then for UVs, so each fill overwrites the
        /// previous contents before it is handed to the mesh.
        /// </summary>
        private List<Vector3> _tempBuffer; // Vector3 or Vector4[vertexCount] @ Managed

        // ---- ---- ---- ---- ----
        // Euclid Settings.

        internal EuclidModelConfig configure
            => _nativeModel.configure;

        internal EuclidBody body
            => configure.euclidBody;

        // ---- ---- ---- ---- ----
        // Unity Materials

        internal Texture2D texture { get; private set; }

        // Meshサイズ調整のスケール。
        internal float MeshScale => configure.EuclidMeshScale;
        /// <summary>
        /// Uniform scale on all three axes, e.g. MeshScale 0.01 gives (0.01, 0.01, 0.01).
        /// </summary>
        private Vector3 _meshScale => new Vector3() { x = MeshScale, y = MeshScale, z = MeshScale };


        // ---- ---- ---- ---- ----
        // Native Getters

        public string IdName => _mesh.name;

        internal BlendMode _getBlendingMode()
            => (BlendMode)_nativeModel.GetArtmeshBlendMode(MeshIndex);
        public BlendMode BlendingMode => _getBlendingMode();

        internal float _getStencilThreshold()
            => _nativeModel.GetArtmeshStencilThreshold(MeshIndex);
        public float StencilThreshold => _getStencilThreshold();

        public int _getTextureIdx()
            => _nativeModel.GetArtmeshTextureIndex(MeshIndex);
        /// <summary>
        /// -1 is the native value for no texture; SetupMainMaterial stops early on it.
        /// </summary>
        public bool HasValidResourceId => _getTextureIdx() != -1;
        public bool HasValidTexture => texture != null;

        /// <summary>
        /// Unityのシーン上に表示するべきかどうかを表すステータス。
        /// </summary>
        public MeshStatus status { get; private set; }

        public Rect MeshBounds { get; private set; }

        internal Mesh unityMesh => _mesh.frontMesh;
        internal Mesh backMesh => _mesh.backMesh;
        internal GameObject gameObject => _mesh;

        // ---- ---- ---- ---- ----
        // ステンシルマスク

        // ステンシルマスクの情報取得はあまり速くないので、初回のみ行う。
        private IntPtr _stencilOverlaps = IntPtr.Zero; // bool[StencilList.Length] @ Native
        /// <summary>ステンシルマスクのID一覧。</summary>
        internal int[] StencilList { get; private set; }
        /// <summary>今描画に使うステンシルマスクのID</summary>
        internal List<int> EnabledStencilList { get; private set; }

        /// <summary>
        /// Non-zero only after InitializeStencilMesh found at least one stencil entry, which is
        /// also when StencilList is assigned.
        /// </summary>
        public bool HasStencil() => _stencilOverlaps != IntPtr.Zero;
        private unsafe bool IsStencilOverlapped(int index)
        {
            // Reads one byte per StencilList entry from native memory with no bounds check, so
            // index must stay below StencilList.Length.
            var ptr = (byte*)_stencilOverlaps.ToPointer();
            return ptr[index] != 0;
        }
        /// <summary>
        /// ステンシルマスクのID一覧を取得する。
        /// </summary>
        /// <param name="stencilIds">bool[_euclidMeshList.Length]で、初期全要素がfalseのもの。</param>
        public void GetStencilIds(bool[] stencilIds)
        {
            // Flags are ORed in, so the same array can be passed through every mesh to collect all
            // masks in use; a mask listed twice or by several meshes stays true.
            for (int i = 0, l = StencilList.Length; i < l; i++)
            {
                var maskId = StencilList[i];
                stencilIds[maskId] = stencilIds[maskId] || IsStencilOverlapped(i);
            }
        }

        /// <summary>
        /// ステンシルマスク専用のカスタムレンダリングを行うかどうか返す
        /// </summary>
        /// <returns></returns>
        public bool UseStencilMask()
        {
            // Requires StencilList to be set unless HasDepthInfo is true, which is why callers
            // test HasStencil first.
            if (HasDepthInfo)
            {
                // Depth/BaseやBack面に描画する場合は、表示/非表示調整に使わないのでマスクの描画を行う必要が出てきます。
                return true;
            }
            foreach (var i in StencilList)
            {
                // listingの中にDepth/BaseやBack面の場合もマスクの描画を行う必要があります。
                if (_nativeModel._euclidMeshList[i].HasDepthInfo) return true;
            }
            return false;
        }


        /// <summary>
        /// Only creates and places the object; geometry, materials and stencil data come from later
        /// calls.
        /// </summary>
        public EuclidMesh(int index, EuclidModelNative nativeModel)
        {
            MeshIndex = index;
            _nativeModel = nativeModel;

            HasDepthInfo = _nativeModel.HasArtMeshDepthInfo(MeshIndex);

            var id = _nativeModel.GetArtmeshId(MeshIndex);
            // The second constructor argument decides whether a back mesh exists, which
            // InitializeMeshBuffers and PrepareToUpload rely on.
            _mesh = new MeshObject(id, configure.MeshDoubleBuffering);
            _mesh.transform.SetParent(_nativeModel.transform, false);
            _mesh.transform.localScale = _meshScale; // いまはArtMeshの初期化タイミングでしか変更しない。
        }

        /// <summary>
        /// 初期化を行う。
        /// </summary>
        /// <param name="isRight"></param>
        public void Initialize(bool isRight)
        {
            // メッシュ及び固有のプロパティブロック作成
            InitializeMeshBuffers();
            _mesh.enabled = true;
            status = MeshStatus.Enabled;

            // Writes into propBlock only; the values reach the renderer when SetMaskProperty or
            // FinalizeRenderer pushes the block.
            SetCommonMaterialProperty(propBlock, isRight);
        }
        /// <summary>
        /// meshList must already hold every mesh, because stencil ids are turned into positions in
        /// that array.
        /// </summary>
        public void InitializeStencilMesh(EuclidMesh[] meshList)
        {
            // マスクメッシュ作成

            // ステンシルマスク情報の取得
            int listedCount = _nativeModel.GetArtmeshStencilNum(MeshIndex);
            // With no entries the method returns before _stencilOverlaps and StencilList are set,
            // so HasStencil stays false for this mesh.
            if (listedCount == 0) return;

            _stencilOverlaps = _nativeModel.GetArtmeshStencilOverlaps(MeshIndex);
            StencilList = new int[listedCount];
            EnabledStencilList = new List<int>(listedCount);

            for (int i = 0; i < listedCount; i++)
            {
                var id = _nativeModel.GetArtmeshStencilId(MeshIndex, i);
                // FindIndex scans from position 0 and stores the first mesh whose IdName matches
                // the native stencil id.
                StencilList[i] = Array.FindIndex(meshList, 0, q => q.IdName == id);
            }

            if (UseStencilMask())
            {
                // マスク描画が必要となるケースのみ専用のオブジェクトを有効化する。
                // ここからはDepth/BaseやBack表示専用のポリゴン用の特殊な表示設定なので、
                // 通常のポリゴンでは必要ない処理。

                // AlphaMesh#npマスク描画専用の親子オブジェクト
                var template = new GameObject("__template", new[] { typeof(MeshFilter), typeof(MeshRenderer) });
                // The template is configured once before cloning so that every Instantiate copy
                // inherits its parent, scale and shadow settings.
                template.transform.SetParent(_nativeModel.transform, false);
                template.transform.localScale = _meshScale;
                var templateRenderer = template.GetComponent<MeshRenderer>();
                templateRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                templateRenderer.receiveShadows = false;
                templateRenderer.SetPropertyBlock(propBlock);

                _maskFilter = new MeshFilter[listedCount];
                _maskRenderer = new MeshRenderer[listedCount];

                for (int i = 0; i < listedCount; i++)
                {
                    // The false argument keeps the template's local transform under the model
                    // transform instead of converting from world space.
                    var child = UnityEngine.Object.Instantiate(template, _nativeModel.transform, false);
                    _maskFilter[i] = child.GetComponent<MeshFilter>();
                    _maskRenderer[i] = child.GetComponent<MeshRenderer>();

                    child.name = "Mask:" + meshList[StencilList[i]].IdName + " of " + IdName;
                    child.hideFlags = HideFlags.NotEditable | HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
                    _maskRenderer[i].sharedMaterial = configure.SSMaskMaterial;
                }
                {
                    // After the clones are made, the template itself is reused as the base mask
                    // object drawing this mesh's own geometry.
                    var baseObj = template;
                    _maskBaseFilter = baseObj.GetComponent<MeshFilter>();
                    _maskBaseRenderer = baseObj.GetComponent<MeshRenderer>();

                    baseObj.name = "BaseMask:" + IdName;
                    baseObj.hideFlags = HideFlags.NotEditable | HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor;
                    _maskBaseRenderer.sharedMaterial = configure.SSBaseMaterial;
                }
            }

            // dynamic-batching回避
            propBlock.SetFloat("EUCLID_INTERNAL_prevent_dynamic_batching", MeshIndex);
        }

        public void SetMaskProperty(Texture texture, TilePool.Tile tile, float tileScale, float baseLength)
        {
            // Packs scale into xy and offset into zw, e.g. tileScale 0.5 with translate (0.25,
            // 0.75) gives (0.5, 0.5, 0.25, 0.75).
            var tileScaleST = new Vector4()
            {
                x = tileScale,
                y = tileScale,
                z = tile.translate.x,
                w = tile.translate.y,
            };
            this.propBlock.SetTexture(maskTexture, texture);
            this.propBlock.SetVector(maskTexture_ST, tileScaleST);
            this.propBlock.SetVector(maskTileBounds, tile.bounds);
            this.propBlock.SetFloat(maskChannel, tile.channel);

            this.propBlock.SetFloat(modelDistance, baseLength);

            // Pushes everything accumulated in propBlock so far, including earlier texture and
            // common values, not only the mask values.
            _mesh.SetPropertyBlock(this.propBlock);
        }

        /// <summary>
        /// Takes the native vertex and UV buffers, and gives the front mesh, and the back mesh when
        /// double buffering, their vertices and then their triangles.
        /// </summary>
        unsafe void InitializeMeshBuffers()
        {
            _vertexPtr = _nativeModel.GetArtmeshVertexBuffer(MeshIndex);
            _uvsPtr = _nativeModel.GetArtmeshUVsBuffer(MeshIndex);
            // Filled with zero vectors so the list Count equals the vertex count and the index
            // writes in UpdatePositions and UpdateUvs stay in range.
            _tempBuffer = new List<Vector3>(new Vector3[_nativeModel.GetArtmeshVertexCount(MeshIndex)]);

            // Three 16-bit indices per triangle.
            var indexPtr = (ushort*)_nativeModel.GetArtmeshIndicesBuffer(MeshIndex).ToPointer();
            // Native indices are 16-bit, so each is widened to int for Unity's SetTriangles.
            var triangles = new int[_nativeModel.GetArtmeshTriangleCount(MeshIndex) * 3];
            for (int i = 0; i < triangles.Length; ++i)
                triangles[i] = indexPtr[i];

            // Vertices are set before triangles because Unity checks triangle indices against the
            // current vertex count.
            UpdatePositions();
            unityMesh.SetTriangles(triangles, 0);
            if (backMesh != null)
            {
                // _tempBuffer still holds the positions just written by UpdatePositions, so both
                // meshes start with the same geometry.
                backMesh.SetVertices(_tempBuffer);
                backMesh.SetTriangles(triangles, 0);
            }
        }

        /// <summary>
        /// UV/Vertices設定。
        /// </summary>
        unsafe void UpdateUvs()
        {
            var uvPtr = (Vector2*)_uvsPtr.ToPointer();

            // Only offset and length drive the loop, so the vertices covered are the sum of the
            // submesh vertex counts.
            int offset = 0, length;
            var submeshNum = (int)_nativeModel.GetArtmeshSubmeshCount(MeshIndex);
            for (var submeshIndex = 0; submeshIndex < submeshNum; ++submeshIndex)
            {
                var opacity = _nativeModel.GetArtmeshSubmeshOpacity(MeshIndex, submeshIndex);
                // length is the end offset of this submesh; e.g. vertex counts 3 and 2 give
                // vertices 0 to 2 with the first opacity and 3 to 4 with the second.
                length = offset + (int)_nativeModel.GetArtmeshSubmeshVertexCount(MeshIndex, submeshIndex);
                for (; offset < length; offset++)
                {
                    // The UV is stored as a Vector3 with y negated and the submesh opacity in z,
                    // so the shader receives opacity per vertex.
                    _tempBuffer[offset] = new Vector3(uvPtr[offset].x, -uvPtr[offset].y, opacity); // Y--
                }
            }

            unityMesh.SetUVs(0, _tempBuffer);
        }
        public unsafe void UpdatePositions()
        {
            var vertPtr = (Vector3*)_vertexPtr.ToPointer();
            for (int i = 0, l = _tempBuffer.Count; i < l; ++i)
                _tempBuffer[i] = -vertPtr[i]; // Y--.
            unityMesh.SetVertices(_tempBuffer);

            // MeshBounds is taken from native data and is separate from the Unity mesh bounds
            // computed next.
            MeshBounds = _nativeModel.GetArtmeshBounds(MeshIndex);// あると高速化効きました
            unityMesh.RecalculateBounds(); // 事前に設定した値は使わないけど、MeshRendererはこっちが必要
        }

        /// <summary>
        /// Opacityを計算し、Active、Inactiveにする.
        /// </summary>
        public bool UpdateOpacity()
        {
            bool invalid = true;
            var submeshNum = _nativeModel.GetArtmeshSubmeshCount(MeshIndex);
            for (var submeshIndex = 0; submeshIndex < submeshNum; ++submeshIndex)
            {
                invalid = invalid && (_nativeModel.GetArtmeshSubmeshOpacity(MeshIndex, submeshIndex) < 0.001f);
            }
            return true;
        }

        /// <summary>
        /// Unityスレッドに転送するための準備。
        /// </summary>
        public void PrepareToUpload()
        {
            // Delegated entirely to the mesh object, which owns the front and back meshes.
            _mesh.activateBackMesh();
        }

        /// <summary>
        /// ステンシルマスク描画-専用オブジェクト有効化用。
        /// </summary>
        /// <param name="meshList"></param>
        public void EnableStencilRenderer(EuclidMesh[] meshList) // 内部処理が別オブジェクトを動かすものなのでmasterオブジェクトに入れた。
        {
            // Rebuilt from scratch on each call, so only masks valid for the current statuses
            // remain.
            EnabledStencilList.Clear();

            bool useStencil = UseStencilMask();

            for (int i = 0, l = StencilList.Length; i < l; i++)
            {
                var mask = meshList[StencilList[i]];

                // Reads the other meshes' status, so UpdateShowing must have run on them before
                // this call for the result to be current.
                var enableMask = (mask.status != MeshStatus.Discard) && IsStencilOverlapped(i);

                // Mask renderer arrays exist only when UseStencilMask was true at
                // InitializeStencilMesh, so every access is guarded by useStencil.
                if(useStencil) _maskRenderer[i].enabled = enableMask;

                if (enableMask)
                {
                    EnabledStencilList.Add(StencilList[i]);
                    // The mask renderer draws the masking mesh's current front geometry rather
                    // than a copy.
                    if (useStencil) _maskFilter[i].sharedMesh = mask.unityMesh;
                }
            }
            if (useStencil)
            {
                _maskBaseRenderer.enabled = true;
                // The base mask draws this mesh's own geometry and is turned on whenever custom
                // stencil drawing applies.
                _maskBaseFilter.sharedMesh = this.unityMesh;
            }
        }

        /// <summary>
        /// ポリゴンの描画ステータスを確認し、描画に必要であればActiveにする。
        /// </summary>
        public void UpdateShowing()
        {
            // Discardにするべきかどうか----
            if (_mesh.activeInHierarchy == false ||
                _nativeModel.GetArtmeshNeedToDraw(MeshIndex) == false)
            {
                // AlphaMesh#nがactive=falseのものもこっちに飛んでくることになる。
                // ベースオブジェクトがinactiveだと、子オブジェクトもinactiveになるので。
                status = MeshStatus.Discard;
            }
            else if (UpdateOpacity())
            {
                status = MeshStatus.Enabled;
            }
            else
            {
                status = MeshStatus.UpdateOnly;
            }

            // ステンシルマスクを利用するmesh、あと親mesh対象
            if (status != MeshStatus.Enabled && HasStencil() && UseStencilMask())
            {
                // 親Worldの再有効化で自動的に有効化するので
                // 明示的に非表示にしておく。
                foreach (var renderer in _maskRenderer)
                {
                    // Hides every mask renderer for this mesh, whatever EnableStencilRenderer
                    // decided earlier.
                    renderer.enabled = false;
                }
                _maskBaseRenderer.enabled = false;
            }
        }

        /// <summary>
        /// ポリゴンの描画の最終処理を行う。
        /// </summary>
        public void FinalizeRenderer()
        {
            bool visible = status == MeshStatus.Enabled;

            // Writes enabled only when it changes, avoiding redundant component toggles.
            if (_mesh.enabled != visible)
            {
                _mesh.enabled = visible;
            }

            // 不可視のポリゴンは見えないので更新不要
            if (visible)
            {
                // UVs, which carry per-submesh opacity, are refreshed only for visible meshes.
                UpdateUvs();

                // Meshes that have stencil data but no custom stencil drawing skip this push here.
                if (!HasStencil() || UseStencilMask())
                {
                    _mesh.SetPropertyBlock(propBlock);
                }

                // ステンシル不要な場合もベースは要設定
                var sortingOrder = _nativeModel.GetArtmeshSortingOrder(MeshIndex);
                if (_mesh.sortingOrder != sortingOrder)
                {
                    _mesh.sortingOrder = sortingOrder;

                    if (HasStencil() && UseStencilMask())
                    {
                        // Example: sortingOrder 10 gives the base mask 8 and each mask 9, so the
                        // base draws first, then the masks, then the mesh itself.
                        _maskBaseRenderer.sortingOrder = sortingOrder - 2;
                        foreach (var renderer in _maskRenderer)
                        {
                            renderer.sortingOrder = sortingOrder - 1;
                        }
                    }
                }
            }
        }

        // ---- ---- ---- ---- ----

        /// <summary>
        /// 描画に必要なステータス。
        /// </summary>
        public enum MeshStatus
        {
            /// <summary>ディスカード</summary>
            Discard = 0,

            /// <summary>アップデートのみ</summary>
            UpdateOnly = 1,

            /// <summary>有効</summary>
            Enabled = 2,
        }

        /// <summary>ブレンドモード</summary>
        public enum BlendMode
        {
            None = -1,
            Normal = 0,
            Screen = 1,
            Multiply = 2,
            Additive = 3,
        }

        // ---- ---- ---- ---- ----

        /// <summary>
        /// Common material properties.
        /// </summary>
        private void SetCommonMaterialProperty(MaterialPropertyBlock prop, bool isRight)
        {
            // The right-eye flag is stored as 1 or 0, since the block holds floats;
            // SetupSSMaskMaterial reads it back the same way.
            prop.SetFloat(EuclidMesh.isRightEye, isRight ? 1f : 0f);

            prop.SetFloat(maskAlphaThreshold, StencilThreshold);
            prop.SetFloat(meshScaleFactor, configure.EuclidMeshScale);
        }

        Material chooseMaterial(Material model, Material mask, Material ssMask)
        {
            // HasStencil is tested first so that UseStencilMask only reads StencilList after it
            // has been assigned.
            if (HasStencil()) // モデルにマスク情報がある場合は使う。
            {
                // ステンシルマスクを利用するポリゴンか。
                if (UseStencilMask()) return ssMask; // この場合はカスタムマスク描画。マスク本体はDepth/Base描画を行います。
                return mask;
            }

            return model;
        }

        /// <summary>
        /// テクスチャIDを検索し、該当するテクスチャを探す。
        /// </summary>
        public void SetupMainMaterial()
        {
            int resourceId = _getTextureIdx();
            if (resourceId == -1)
            {
                Debug.LogError("[Live2D Euclid] Model has no valid texture resource ID.");
                return;
            }

            Material material = null;
            // Only Normal, Multiply and Additive choose a material here, each picking one of three
            // variants through chooseMaterial.
            switch (BlendingMode)
            {
                case BlendMode.Normal:
                    material = chooseMaterial(configure.ModelNormalMaterial, configure.ModelMaskedNormalMaterial, configure.ModelSSMaskedNormalMaterial);
                    break;
                case BlendMode.Multiply:
                    material = chooseMaterial(configure.ModelMultiplyMaterial, configure.ModelMaskedMultiplyMaterial, configure.ModelSSMaskedMultiplyMaterial);
                    break;
                case BlendMode.Additive:
                    material = chooseMaterial(configure.ModelAdditiveMaterial, configure.ModelMaskedAdditiveMaterial, configure.ModelSSMaskedAdditiveMaterial);
                    break;
            }
            _mesh.sharedMaterial = material;

            // The texture index from native data selects the texture from the body's list; the
            // texture is also kept on this object so SetupSSMaskMaterial can reuse it.
            texture = body.TextureList[resourceId];
            propBlock.SetTexture(propIDMainTex, texture);
        }

        public void SetupSSMaskMaterial() // マスクオブジェクトの本体のみこっち
        {
            if (HasStencil() && UseStencilMask())
            {
                var prop = new MaterialPropertyBlock();
                // Must follow Initialize, which stored the right-eye flag in propBlock, so both
                // eyes get the same value here.
                SetCommonMaterialProperty(prop, propBlock.GetFloat(isRightEye) != 0);
                var meshes = _nativeModel._euclidMeshList;
                for (int i = 0, l = _maskRenderer.Length; i < l; i++)
                {
                    // Each mask renderer samples the texture of the mesh it masks, so
                    // SetupMainMaterial must already have run on those meshes.
                    prop.SetTexture(propIDMainTex, meshes[StencilList[i]].texture);
                    _maskRenderer[i].SetPropertyBlock(prop);
                }
            }
        }
    }
}
