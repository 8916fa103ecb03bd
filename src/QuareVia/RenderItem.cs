/*
 * Pooled wrapper around a Renderer of type T, paired with the pool that owns it so Release sends
 * it back. The pool keeps its original renderer and a root object that survives scene loads.
 */
using UnityEngine;

namespace QuareVia {
    public partial class RenderItem<T> where T : Renderer {
        public partial class Pool : PoolBase<RenderItem<T>> {
            GameObject m_rootGameObject;
            T m_original;

            public Pool(string name, T instance, int initialSize, int expandSize) : base(name + "Pool") {
                m_rootGameObject = new GameObject(poolName);
                Object.DontDestroyOnLoad(m_rootGameObject);
                m_original = instance;
                InitializePool(initialSize, expandSize);
            }

            public T original { get { return m_original; } }

            /// <summary>
            /// Returns the next item from PoolBase.Take, which grows the pool when it is empty.
            /// </summary>
            public RenderItem<T> TakeFrom(string name) {
                return Take();
            }

            public override void Return(RenderItem<T> item) {
                // Returned items are parked under the root and deactivated before they go back on
                // the stack.
                item.transform.parent = m_rootGameObject.transform;
                item.SetActive(false);
                base.Return(item);
            }
        }

        Pool m_pool;
        T m_renderer;

        protected RenderItem(T instance, Pool pool) {
            m_pool = pool;
            m_renderer = instance;
        }

        public T renderer { get { return m_renderer; } }

        public void Release() {
            m_pool.Return(this);
        }
    }
}
