/*
 * Pooled container that renders its own copy of a mesh with a single material. Each MeshPool is
 * built for one mesh type and source mesh and keeps idle items under its own root object. It hands
 * them out through TakeFrom, which adds a mesh init flag on top of the container setup. The
 * renderer stays disabled until a non-null material is assigned, and Release clears the material
 * before the container teardown.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace QuareVia {
    public class MeshCache : ContainerCache {
        public class MeshPool : PoolBase<MeshCache> {
            string     m_meshType;
            Mesh       m_meshInstance;
            GameObject m_rootGameObject;

            /// <summary>
            /// Unlike ContainerPool and SpritePool, this pool is an instance, so several mesh types
            /// can each have their own pool and root; the constructor fills it at once.
            /// </summary>
            public MeshPool(string meshType, Mesh mesh, int initialSize, int expandSize) : base(meshType + "Pool") {
                m_meshType     = meshType;
                m_meshInstance = mesh;
                m_rootGameObject = new GameObject(poolName);
                Object.DontDestroyOnLoad(m_rootGameObject);
                InitializePool(initialSize, expandSize);
            }

            public string meshType { get { return m_meshType; } }

            public Mesh GetMeshCopy() {
                // Every item gets its own Mesh, so editing one item's geometry leaves the source
                // mesh and the other items alone.
                return new Mesh {
                    vertices  = m_meshInstance.vertices,
                    triangles = m_meshInstance.triangles,
                    normals   = (Vector3[])m_meshInstance.normals.Clone(),
                    uv        = (Vector2[])m_meshInstance.uv.Clone()
                };
            }

            public MeshCache TakeFrom(string name, ContainerCache parent) {
                MeshCache item = Take();

                item.InitializeMesh(name, parent);
                return item;
            }

            public override void Return(MeshCache item) {
                item.gameObject.transform.parent = m_rootGameObject.transform;
                base.Return(item);
            }

            protected override void ExpandPool(int count) {
                while (--count >= 0) {
                    // Each item receives this pool, so its Release returns it here.
                    MeshCache item = new MeshCache(this);
                    item.gameObject.transform.parent = m_rootGameObject.transform;
                    base.Return(item);
                }
            }
        }

        MeshPool m_meshPool;
        Mesh m_mesh;
        MeshFilter m_meshFilter;
        Material m_material;
        string m_layer;
        int m_order;
        MeshRenderer m_meshRenderer;
        bool m_meshInit;

        protected MeshCache(MeshPool pool) : base(pool.meshType) {
            m_meshPool = pool;

            // spawn components
            m_meshFilter = this.gameObject.AddComponent<MeshFilter>();
            // The mesh copy is made once per pooled item and kept across reuse.
            m_meshFilter.mesh = m_mesh = m_meshPool.GetMeshCopy();
            m_meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
            m_meshRenderer.material = m_material = null;
            // Shadows and light and reflection probes are turned off, and the renderer starts
            // disabled.
            m_meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            m_meshRenderer.receiveShadows = false;
            m_meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            m_meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            m_meshRenderer.enabled = false;
        }

        //
        // accessors
        //

        public override bool initialized           { get { return base.initialized && m_meshInit; } }

        /// <summary>
        /// Assigning null disables the renderer; any other material enables it.
        /// </summary>
        public Material material {
            get {
                return Usable() ? m_material : null;
            }
            set {
                if (Usable() && m_material != value) {
                    m_meshRenderer.material = m_material = value;
                    m_meshRenderer.enabled = m_material != null;
                }
            }
        }

        //
        // protected methods
        //

        public override void Release() {
            if (m_meshPool == null) {
                Debug.LogError("MeshCache pool uninitialized");
                return;
            }

            Uninitialize();
            m_meshPool.Return(this);
        }

        protected void InitializeMesh(string newName, ContainerCache parent) {
            // format name
            newName = FormatName(newName);

            if (m_meshInit) {
                Debug.LogError(newName + " already initialized");
                return;
            }
            // m_meshInit is set only after the container is initialized, so initialized, which
            // needs both flags, stays false during InitializeContainer.
            this.InitializeContainer(newName, parent);
            m_meshInit = true;
        }

        protected override void Uninitialize() {
            if (!m_meshInit) {
                Debug.LogWarning(this.name + "already uninitialized");
                return;
            } else {
                // Clearing the material here means a reused item renders nothing until a new
                // material is set.
                m_meshRenderer.material = m_material = null;
                m_meshRenderer.enabled = false;

                m_meshInit = false;

                // The mesh flag is cleared first; the base then detaches this object from its
                // parent, releases its children and deactivates the GameObject.
                base.Uninitialize();
            }
        }

        //
        // get and set helpers
        //

        public void Get(ref Mesh mesh, ref Material material, ref TransformCache transform) {
            if (Usable()) {
                // Hands out the item's own Mesh instance, so changes made to it show on this item.
                mesh = m_mesh;
                material = m_material;
                this.Get(ref transform);
            } else {
                mesh = null;
                material = null;
                transform.Reset();
            }
        }
    }
}
