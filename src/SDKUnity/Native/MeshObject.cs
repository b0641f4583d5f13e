/*
 * Wraps a hidden GameObject that carries a MeshFilter and a MeshRenderer, together with one or two
 * dynamic meshes. With double buffering, the constructor also creates a back mesh, and
 * activateBackMesh swaps the two meshes and points the filter at the new front mesh. The other
 * properties forward directly to the GameObject, the filter or the renderer. The renderer starts
 * disabled with shadows off, so nothing draws until enabled is set.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace live2d.Euclid.SDKUnity.Native
{
    internal struct MeshObject
    {
        #region フィールド

        internal readonly GameObject gameObject;

        internal readonly MeshFilter Filter;
        internal readonly MeshRenderer Renderer;

        private Mesh _frontMesh;
        private Mesh _backMesh;

        #endregion フィールド

        #region プロパティ

        internal Mesh frontMesh
        {
            get { return _frontMesh; }
            private set { _frontMesh = value; }
        }
        internal Mesh backMesh
        {
            get { return _backMesh; }
            private set { _backMesh = value; }
        }

        private string _name;

        #endregion プロパティ

        #region 演算子

        /// <summary>
        /// Lets a MeshObject be passed anywhere a GameObject is expected.
        /// </summary>
        public static implicit operator GameObject(MeshObject obj)
        {
            return obj.gameObject;
        }

        #endregion 演算子

        #region コンストラクタ

        public MeshObject(string name, bool doubleBuffering) : this()
        {
            _name = name;

            gameObject = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            // These flags keep the object out of saved scenes and builds and make it uneditable in
            // the editor.
            gameObject.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;

            Filter = gameObject.GetComponent<MeshFilter>();
            Renderer = gameObject.GetComponent<MeshRenderer>();

            frontMesh = new Mesh();
            frontMesh.name = name;
            // MarkDynamic tells Unity that this mesh's vertex data is rewritten often.
            frontMesh.MarkDynamic();

            // バックメッシュ
            backMesh = null;
            // Without double buffering, backMesh stays null and activateBackMesh does nothing.
            if (doubleBuffering)
            {
                backMesh = new Mesh();
                backMesh.name = name;
                backMesh.MarkDynamic();
            }

            Filter.sharedMesh = frontMesh;

            Renderer.shadowCastingMode = ShadowCastingMode.Off;
            Renderer.receiveShadows = false;
            Renderer.enabled = false;
        }

        /// <summary>
        /// MeshObject is a struct, so the swap changes only this instance's fields; Filter is
        /// shared by reference. Calling this on a copy re-points the shared filter while the stored
        /// value keeps the old frontMesh and backMesh.
        /// </summary>
        public void activateBackMesh()
        {
            if (backMesh != null)
            {
                // Swap mesh pointers.
                Mesh swapMesh = backMesh;
                backMesh = frontMesh;
                frontMesh = swapMesh;

                Filter.sharedMesh = frontMesh;
            }
        }

        #endregion コンストラクタ

        #region プロパティ

        // ゲームオブジェクト
        public string name
        {
            get { return _name; }
            // This renames the GameObject only; both meshes keep the name given in the
            // constructor.
            set { gameObject.name = _name = value; }
        }

        public bool activeInHierarchy
        {
            get { return gameObject.activeInHierarchy; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        // MeshFilter
        public Mesh sharedMesh
        {
            get { return Filter.sharedMesh; }
            set { Filter.sharedMesh = value; }
        }

        // MeshRenderer
        public Material material
        {
            // In Unity, reading Renderer.material instantiates a per-renderer copy of the
            // material, whereas sharedMaterial does not.
            get { return Renderer.material; }
            set { Renderer.material = value; }
        }

        public Material sharedMaterial
        {
            get { return Renderer.sharedMaterial; }
            set { Renderer.sharedMaterial = value; }
        }

        public bool enabled
        {
            get { return Renderer.enabled; }
            set { Renderer.enabled = value; }
        }

        public int sortingOrder
        {
            get { return Renderer.sortingOrder; }
            set { Renderer.sortingOrder = value; }
        }

        #endregion プロパティ

        #region メソッド

        public void SetPropertyBlock(MaterialPropertyBlock prop)
        {
            Renderer.SetPropertyBlock(prop);
        }
        #endregion メソッド
    }
}
