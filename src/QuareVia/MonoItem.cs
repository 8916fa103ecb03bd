/*
 * Pools copies of a MonoBehaviour. The pool instantiates its original, parks each copy inactive
 * under a root object that survives scene loads, and hands items out through Take in
 * last-in-first-out order. MonoItem wraps one copy together with its owning pool, so Release can
 * send it back.
 */
using UnityEngine;

namespace QuareVia {
    public class MonoItem<T> where T : MonoBehaviour {
        public class Pool : PoolBase<MonoItem<T>> {
            GameObject m_rootGameObject;
            T m_original;

            public Pool(string name, T instance, int initialSize, int expandSize) : base(name + "Pool") {
                m_rootGameObject = new GameObject(poolName);
                Object.DontDestroyOnLoad(m_rootGameObject);
                m_original = instance;
                InitializePool(initialSize, expandSize);
            }

            public T original { get { return m_original; } }

            public MonoItem<T> TakeFrom(string name) {
                // Items come out still inactive and parented under the pool root; the caller
                // activates and places them.
                return Take();
            }

            public override void Return(MonoItem<T> item) {
                // Reparenting to the root and deactivating put a returned item in the same state
                // as a freshly made one.
                item.transform.parent = m_rootGameObject.transform;
                item.SetActive(false);
                base.Return(item);
            }

            protected override void ExpandPool(int count) {
                while (--count >= 0) {
                    T instance = Object.Instantiate(m_original);
                    MonoItem<T> item = new MonoItem<T>(instance, this);
                    instance.gameObject.transform.parent = m_rootGameObject.transform;
                    item.SetActive(false);
                    base.Return(item);
                }
            }
        }

        Pool m_pool;
        T m_behaviour;

        protected MonoItem(T instance, Pool pool) {
            m_pool = pool;
            m_behaviour = instance;
        }

        public T behaviour { get { return m_behaviour; } }

        public Transform transform { get { return m_behaviour.gameObject.transform; } }

        public void SetActive(bool active) {
            m_behaviour.gameObject.SetActive(active);
        }

        public void Release() {
            m_pool.Return(this);
        }
    }
}
