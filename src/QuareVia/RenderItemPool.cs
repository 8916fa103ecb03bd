/*
 * Part of RenderItem<T>. Growing the pool clones the original renderer count times, parents each
 * clone under the pool's root, deactivates it and hands it to the base pool. SetActive and
 * transform act on the renderer's GameObject.
 */
using UnityEngine;

namespace QuareVia {
    public partial class RenderItem<T> where T : Renderer {
        public partial class Pool {
            protected override void ExpandPool(int count) {
                // Runs exactly count times; a count of zero or less adds nothing.
                while (--count >= 0) {
                    T instance = Object.Instantiate(m_original);
                    RenderItem<T> item = new RenderItem<T>(instance, this);
                    instance.gameObject.transform.parent = m_rootGameObject.transform;
                    // Clones go into the pool inactive, so pooled items are hidden until taken.
                    item.SetActive(false);
                    base.Return(item);
                }
            }
        }

        public Transform transform { get { return m_renderer.gameObject.transform; } }

        public void SetActive(bool active) {
            m_renderer.gameObject.SetActive(active);
        }
    }
}
