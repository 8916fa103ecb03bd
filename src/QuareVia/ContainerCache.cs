/*
 * Pooled wrapper around a GameObject that mirrors its local position, rotation, scale and active
 * flag in a TransformCache and keeps its own parent/child tree. The nested ContainerPool must be
 * initialized once before TakeFrom hands out containers. Each container is then given a name and
 * an optional parent, edited through the cached properties, and handed back through Release, which
 * also releases every child. Property setters write to Unity only when the cached value changes,
 * so the cache and the GameObject must stay in step. Subclasses add their own init flags and pools
 * on top of this cycle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuareVia {
    public class ContainerCache {
        //
        // classes
        //

        public class ContainerPool : PoolBase<ContainerCache> {
            /// <summary>
            /// Holds every idle container and survives scene loads, so pooled GameObjects are not
            /// destroyed with the scene.
            /// </summary>
            static GameObject s_rootGameObject;

            public ContainerPool() : base("ContainerPool") {
            }

            /// <summary>
            /// Must run once before TakeFrom or Release; a second call logs an error and keeps the
            /// first pool. Sizes below 1 become 1 in PoolBase.InitializePool.
            /// </summary>
            public static void Initialize(int initialSize, int expandSize) {
                if (s_containerPool != null) {
                    Debug.LogError("ContainerCache pool already initialized");
                    return;
                }

                s_containerPool = new ContainerPool();
                s_rootGameObject = new GameObject(s_containerPool.poolName);
                Object.DontDestroyOnLoad(s_rootGameObject);
                s_containerPool.InitializePool(initialSize, expandSize);
            }

            public static ContainerCache TakeFrom(string name, ContainerCache parent = null) {
                if (s_containerPool == null) {
                    Debug.LogError("ContainerCache pool uninitialized");
                    return null;
                }

                ContainerCache item = s_containerPool.Take();
                // Names the item and links it under parent; a null or empty name becomes the
                // default type<index> form.
                item.InitializeContainer(name, parent);
                return item;
            }

            public override void Return(ContainerCache item) {
                // Release has already detached the item from any parent, so the item is parked
                // back under the pool root before it is stacked.
                item.gameObject.transform.parent = s_rootGameObject.transform;
                base.Return(item);
            }

            protected override void ExpandPool(int count) {
                while (--count >= 0) {
                    // New items are parked under the pool root and pushed with base.Return, which
                    // skips the reparenting done in the override.
                    ContainerCache item = new ContainerCache("container");
                    item.gameObject.transform.parent = s_rootGameObject.transform;
                    base.Return(item);
                }
            }
        }

        //
        // variables
        //

        static int s_newCount = 0;
        /// <summary>
        /// A shared empty list lets children return an enumerator when a container has no children.
        /// </summary>
        static LinkedList<ContainerCache> s_noChildren = new LinkedList<ContainerCache>();
        static ContainerPool s_containerPool;

        int m_newIndex;
        string m_type;
        string m_name;
        GameObject m_gameObject;
        TransformCache m_transform;
        bool m_containerInit;
        ContainerCache m_parent;
        LinkedListNode<ContainerCache> m_parentNode;
        LinkedList<ContainerCache> m_children;

        //
        // methods
        //

        protected ContainerCache(string type) {
            // s_newCount is static on ContainerCache, so containers, meshes and sprites share one
            // counter. The index makes default names unique: the third cache ever built, if it is
            // a plain container, is named container<3>.
            m_newIndex = ++s_newCount;
            m_type = string.IsNullOrEmpty(type) ? "unknown" : type;
            m_name = FormatName(null);
            m_gameObject = new GameObject(m_name);
            // The GameObject starts inactive, and Uninitialize deactivates it again, so a taken
            // container stays hidden until active is set to true.
            m_gameObject.SetActive(false);
        }

        //
        // accessors
        //

        public virtual bool   initialized { get { return m_containerInit; } }

        public string         name          { get { return m_name; } }
        public GameObject     self          { get { return Usable() ? m_gameObject : null; } }
        /// <summary>
        /// Getters call Usable only to log misuse and still return the cached value; setters do
        /// nothing when the container is not usable.
        /// </summary>
        public Vector3        position      { get { Usable(); return this.cachePos;         } set { if (Usable()) { this.cachePos         = value; } } }
        public Vector3        eulerAngles   { get { Usable(); return this.cacheEulerAngles; } set { if (Usable()) { this.cacheEulerAngles = value; } } }
        public Vector3        scale         { get { Usable(); return this.cacheScale;       } set { if (Usable()) { this.cacheScale       = value; } } }
        public bool           active        { get { Usable(); return this.cacheActive;      } set { if (Usable()) { this.cacheActive      = value; } } }
        public ContainerCache parent        {
            get {
                Usable();
                return m_parent;
            }
            set {
                if (Usable()) {
                    // Leaving the old parent clears m_parentNode, which AddChild requires to be
                    // null.
                    if (m_parent != null) {
                        m_parent.RemoveChild(this);
                        m_parent = null;
                    }
                    if (value != null) {
                        value.AddChild(this);
                    }
                    // Setting transform.parent keeps the world pose, which changes the local
                    // values, so the cache is re-read from the GameObject after reparenting.
                    m_transform.Set(m_gameObject);
                }
            }
        }
        /// <summary>
        /// RemoveChild drops an emptied list to null, which is why this falls back to the shared
        /// empty list.
        /// </summary>
        public IEnumerator<ContainerCache>
                              children    { get { return (m_children != null) ? m_children.GetEnumerator() : s_noChildren.GetEnumerator(); } }

        //
        // protected methods
        //

        public virtual void Release() {
            if (s_containerPool == null) {
                Debug.LogError("ContainerCache pool uninitialized");
                return;
            }

            // Uninitialize detaches this object from its parent and releases all of its children
            // before it goes back on the stack.
            Uninitialize();
            s_containerPool.Return(this);
        }

        protected int newIndex { get { return m_newIndex; } }
        public GameObject gameObject { get { return m_gameObject; } }

        protected string FormatName(string newName) {
            // Only a null or empty name gets the default; for example, type sprite with index 7
            // gives sprite<7>.
            return string.IsNullOrEmpty(newName) ? m_type + "<" + m_newIndex + ">" : newName;
        }

        protected void InitializeContainer(string newName, ContainerCache parent) {
            // format name
            newName = FormatName(newName);

            if (m_containerInit) {
                Debug.LogError(newName + " already initialized");
                return;
            }
            m_gameObject.name = m_name = newName;

            // parent assignment
            if (parent != null) {
                // Links the child directly rather than through AddChild, because AddChild rejects
                // children that are not yet initialized and m_containerInit is only set at the
                // end.
                if (parent.m_children == null) {
                    parent.m_children = new LinkedList<ContainerCache>();
                }
                m_parentNode = parent.m_children.AddLast(this);
                m_parent     = parent;
                m_gameObject.transform.parent = parent.m_gameObject.transform;
            } else {
                // With no parent, the GameObject leaves the pool root and sits at the scene root.
                m_gameObject.transform.parent = null;
            }

            // Loads the cache from the GameObject's current local transform and active state, so
            // later setters compare against real values.
            m_transform.Set(m_gameObject);
            m_containerInit = true;
        }

        protected virtual void Uninitialize() {
            // destroy children first, allowing them to send update events to parent available for last time.
            if (!m_containerInit) {
                Debug.LogWarning(this.name + "already uninitialized");
                return;
            } else {
                // remove this from parent here as opposed to last so parent doesn't destroy/disassociate parent info from child
                // it doesn't happen in this case, infinite loop created
                if (m_parent != null) {
                    // RemoveChild moves the GameObject to the scene root and clears m_parent and
                    // m_parentNode; the pool's Return later parks it under the pool root.
                    m_parent.RemoveChild(this);
                }

                if (m_children != null) {
                    while (m_children.Count > 0) {
                        LinkedListNode<ContainerCache> child = m_children.First;
                        m_children.RemoveFirst();
                        // Each child must hold the node it sits in; a mismatch is only logged and
                        // the release goes on.
                        if (child.Value.m_parentNode != child) {
                            Debug.LogError(m_name + " child " + child.Value.m_name + " parent node mismatch");
                        }
                        // Clearing the child's parent links before Release keeps the child's own
                        // Uninitialize from calling RemoveChild on this list while it is being
                        // drained.
                        child.Value.m_parentNode = null;
                        child.Value.m_parent     = null;
                        child.Value.Release();
                    }
                }

                // de-activate
                this.cacheActive = false;

                m_containerInit = false;
            }
        }

        /// <summary>
        /// Logs an error and returns false when not initialized; subclasses override initialized,
        /// so this check also covers their flags.
        /// </summary>
        protected virtual bool Usable() {
            if (initialized) {
                return true;
            }

            Debug.LogError(m_name + " uninitialized");
            return false;
        }

        //
        // get and set helpers
        //

        public void Get(ref TransformCache transform) {
            // When the container is unusable, transform receives the reset values: zero position
            // and angles, unit scale, inactive.
            if (Usable()) {
                transform.Set(m_transform);
            } else {
                transform.Reset();
            }
        }

        /// <summary>
        /// Goes through the cache setters, so only the fields that differ touch the GameObject.
        /// </summary>
        public void Set(TransformCache transform) {
            if (Usable()) {
                cachePos         = transform.position;
                cacheEulerAngles = transform.eulerAngles;
                cacheScale       = transform.scale;
                cacheActive      = transform.active;
            }
        }

        public void Set(Vector3 position, Vector3 eulerAngles, Vector3 scale, BoolActive active) {
            if (Usable()) {
                cachePos         = position;
                cacheEulerAngles = eulerAngles;
                cacheScale       = scale;
                // Only BoolActive.ACTIVE counts as active.
                cacheActive      = active == BoolActive.ACTIVE;
            }
        }

        protected Vector3       cachePos         {
            get {
                return m_transform.position;
            }
            set {
                // The check compares against the cache, not the Transform, so a change made
                // directly on the GameObject is not seen until the cache is reloaded.
                if (m_transform.position != value) {
                    m_gameObject.transform.localPosition = m_transform.position = value;
                }
            }
        }
        protected Vector3       cacheEulerAngles {
            get {
                return m_transform.eulerAngles;
            }
            set {
                if (m_transform.eulerAngles != value) {
                    m_gameObject.transform.localEulerAngles = m_transform.eulerAngles = value;
                }
            }
        }
        protected Vector3       cacheScale       {
            get {
                return m_transform.scale;
            }
            set {
                if (m_transform.scale != value) {
                    m_gameObject.transform.localScale = m_transform.scale = value;
                }
            }
        }
        protected bool          cacheActive      {
            get {
                return m_transform.active;
            }
            set {
                if (m_transform.active != value) {
                    m_transform.active = value;
                    m_gameObject.SetActive(m_transform.active);
                }
            }
        }

        /// <summary>
        /// Works like Set but without the Usable check, for callers that have already checked or
        /// are still initializing.
        /// </summary>
        protected void DirectSet(TransformCache transform) {
            cachePos         = transform.position;
            cacheEulerAngles = transform.eulerAngles;
            cacheScale       = transform.scale;
            cacheActive      = transform.active;
        }

        // generic hierarchical transform helpers...

        void AddChild(ContainerCache child) {
            // The child must also be initialized and not yet parented; each failed check only logs
            // and returns.
            if (!Usable()) {
                return;
            } else if (child == null) {
                Debug.LogWarning(m_name + " add child null");
                return;
            } else if (!child.initialized) {
                Debug.LogError(m_name + " add child uninitialized");
                return;
            } else if (child.m_parentNode != null) {
                Debug.LogError(m_name + " add child already parented");
                return;
            }

            // hook up linked-list and node
            if (m_children == null) {
                m_children = new LinkedList<ContainerCache>();
            }

            child.m_parent = this;
            child.m_parentNode = m_children.AddLast(child);

            // This reparenting keeps the world pose; the parent setter re-reads the cache
            // afterwards.
            child.m_gameObject.transform.parent = m_gameObject.transform;
        }

        void RemoveChild(ContainerCache child) {
            if (!Usable()) {
                return;
            } else if (child == null) {
                Debug.LogWarning(m_name + " remove child null");
                return;
            } else if (child.m_parent != this) {
                Debug.LogError(m_name + " remove child not parented");
                return;
            }

            // The child goes to the scene root; the caller decides where it ends up next.
            child.m_gameObject.transform.parent = null;

            m_children.Remove(child.m_parentNode);
            child.m_parentNode = null;
            child.m_parent = null;

            // Dropping the empty list lets children fall back to s_noChildren.
            if (m_children.Count < 1) {
                m_children = null;
            }
        }
    }
}
