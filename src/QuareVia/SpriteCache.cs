/*
 * Pooled container that shows one sprite through a SpriteRenderer and mirrors the renderer's
 * sprite, material, color, sorting layer and order in a RenderCache. The static SpritePool must be
 * initialized once. TakeFrom hands out a blank sprite, Duplicate hands out one that copies another
 * sprite's render state, and Release tears down the sprite state and then the container. Setters
 * write to the renderer only when the cached value changes, and the renderer is enabled only while
 * a sprite is set.
 */
using UnityEngine;

namespace QuareVia {
    public class SpriteCache : ContainerCache {
        public class SpritePool : PoolBase<SpriteCache> {
            /// <summary>
            /// Idle sprites live under this root, which survives scene loads.
            /// </summary>
            static GameObject s_rootGameObject;

            public SpritePool() : base("SpritePool") {
            }

            /// <summary>
            /// Call once before TakeFrom, Duplicate or Release; repeated calls log an error and
            /// keep the existing pool.
            /// </summary>
            public static void Initialize(int initialSize, int expandSize) {
                if (SpriteCache.s_spritePool != null) {
                    Debug.LogError("SpriteCache pool already initialized");
                    return;
                }

                SpriteCache.s_spritePool = new SpritePool();
                s_rootGameObject = new GameObject(SpriteCache.s_spritePool.poolName);
                Object.DontDestroyOnLoad(s_rootGameObject);
                SpriteCache.s_spritePool.InitializePool(initialSize, expandSize);
            }

            public static SpriteCache TakeFrom(string name, ContainerCache parent) {
                if (SpriteCache.s_spritePool == null) {
                    Debug.LogError("SpriteCache pool uninitialized");
                    return null;
                }

                SpriteCache item = SpriteCache.s_spritePool.Take();
                item.InitializeSprite(name, null, parent);
                return item;
            }

            /// <summary>
            /// Copies only the original's render state, not its transform or parent.
            /// </summary>
            public static SpriteCache Duplicate(string name, SpriteCache original, ContainerCache parent) {
                if (SpriteCache.s_spritePool == null) {
                    Debug.LogError("SpriteCache pool uninitialized");
                    return null;
                }
                if (original == null) {
                    Debug.LogError("Original sprite null");
                    return null;
                }

                SpriteCache item = SpriteCache.s_spritePool.Take();
                item.InitializeSprite(name, original, parent);
                return item;
            }

            public override void Return(SpriteCache item) {
                item.gameObject.transform.parent = s_rootGameObject.transform;
                base.Return(item);
            }

            protected override void ExpandPool(int count) {
                while (--count >= 0) {
                    // Built with type sprite, so default names read like sprite<4>.
                    SpriteCache item = new SpriteCache("sprite");
                    item.gameObject.transform.parent = s_rootGameObject.transform;
                    base.Return(item);
                }
            }
        }

        static SpritePool s_spritePool;

        SpriteRenderer m_spriteRenderer;
        /// <summary>
        /// Stays at default values until InitializeSprite reads the renderer into it.
        /// </summary>
        RenderCache m_render;
        bool m_spriteInit;

        protected SpriteCache(string type) : base(type) {
            // The renderer is added once per pooled object, kept across reuse, and starts
            // disabled.
            m_spriteRenderer = this.gameObject.AddComponent<SpriteRenderer>();
            m_spriteRenderer.enabled = false;
        }

        //
        // accessors
        //

        public override bool initialized { get { return base.initialized && m_spriteInit; } }

        public Sprite sprite       {
            get {
                return Usable() ? m_render.sprite : null;
            }
            set {
                if (Usable() && m_render.sprite != value) {
                    m_spriteRenderer.sprite = m_render.sprite = value;
                    // A null sprite disables the renderer; any other sprite enables it.
                    m_spriteRenderer.enabled = m_render.sprite != null;
                }
            }
        }
        public Material material   {
            get {
                return Usable() ? m_render.material : null;
            }
            set {
                if (Usable() && m_render.material != value) {
                    m_spriteRenderer.material = m_render.material = value;
                }
            }
        }
        public Color    color      {
            get {
                // As in the base class, getters only log when the sprite is unusable and still
                // return the cached value.
                Usable();
                return m_render.color;
            }
            set {
                if (Usable() && m_render.color != value) {
                    m_spriteRenderer.color = m_render.color = value;
                }
            }
        }
        public string   layer      {
            get {
                Usable();
                return m_render.layer;
            }
            set {
                if (Usable() && m_render.layer != value) {
                    m_spriteRenderer.sortingLayerName = m_render.layer = value;
                }
            }
        }
        public int      order      {
            get {
                Usable();
                return m_render.order;
            }
            set {
                if (Usable() && m_render.order != value) {
                    m_spriteRenderer.sortingOrder = m_render.order = value;
                }
            }
        }

        //
        // protected methods
        //

        public override void Release() {
            if (s_spritePool == null) {
                Debug.LogError("SpriteCache pool uninitialized");
                return;
            }

            Uninitialize();
            s_spritePool.Return(this);
        }

        protected void InitializeSprite(string newName, SpriteCache original, ContainerCache parent) {
            // format name
            newName = FormatName(newName);

            if (m_spriteInit) {
                Debug.LogError(newName + " already initialized");
                return;
            }

            // Container init runs first; m_spriteInit, and therefore initialized, stays false
            // until the end.
            this.InitializeContainer(newName, parent);
            m_spriteRenderer.enabled = false;
            // Reads the renderer back into the cache. After reuse only the sprite was cleared, so
            // material, color, layer and order from the last use carry over unless Duplicate or
            // Set replaces them.
            m_render.Set(m_spriteRenderer);

            if (original != null) {
                // DirectSet skips Usable, which would fail here because m_spriteInit is not yet
                // set.
                DirectSet(original.m_render);
            }

            m_spriteInit = true;
        }

        protected override void Uninitialize() {
            if (!m_spriteInit) {
                Debug.LogWarning(this.name + "already uninitialized");
                return;
            } else {
                // The renderer is disabled and its sprite cleared before the base teardown, which
                // releases children and deactivates the GameObject.
                m_spriteRenderer.enabled = false;
                m_spriteRenderer.sprite = null;
                m_spriteInit = false;

                base.Uninitialize();
            }
        }

        //
        // get and set helpers
        //

        public void Get(ref RenderCache render) {
            if (Usable()) {
                render.Set(m_render);
            } else {
                // When the sprite is unusable, render receives the reset values.
                render.Reset();
            }
        }

        public void Get(ref RenderCache render, ref TransformCache transform) {
            if (Usable()) {
                render.Set(m_render);
                base.Get(ref transform);
            } else {
                render.Reset();
                transform.Reset();
            }
        }

        public void Set(Sprite sprite, Material material, Color color, string layer, int order) {
            // Builds a RenderCache so the call goes through Set and its Usable check.
            RenderCache render = new RenderCache(sprite, material, color, layer, order);
            Set(render);
        }

        public void Set(RenderCache render) {
            if (Usable()) {
                DirectSet(render);
            }
        }

        public void Set(RenderCache render, TransformCache transform) {
            if (Usable()) {
                DirectSet(render);
                // base.DirectSet writes the transform through the container's setters, which write
                // only changed values.
                base.DirectSet(transform);
            }
        }

        protected void DirectSet(RenderCache render) {
            // Writes every field without comparing to the cache, then enables the renderer only if
            // a sprite is set.
            m_spriteRenderer.sprite          = m_render.sprite   = render.sprite;
            m_spriteRenderer.material        = m_render.material = render.material;
            m_spriteRenderer.color           = m_render.color    = render.color;
            m_spriteRenderer.sortingLayerName= m_render.layer    = render.layer;
            m_spriteRenderer.sortingOrder    = m_render.order    = render.order;
            m_spriteRenderer.enabled         = m_render.sprite != null;
        }
    }
}
