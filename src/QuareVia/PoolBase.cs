/*
 * Base class for the pools. Idle items sit on a stack, and Take pops the most recently returned
 * one. When the stack is empty, Take asks the subclass's ExpandPool for more, and Return pushes
 * items back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuareVia {
    public abstract class PoolBase<T> {
        private string m_name;
        private int m_totalCount;

		protected abstract void ExpandPool(int count);

        private Stack<T> m_inactive = new Stack<T>();
        private int m_expandSize = 1;

        public PoolBase(string name) {
            m_name = string.IsNullOrEmpty(name) ? ("ComponentPool<" + typeof(T) + ">") : name;
        }

		public string poolName { get { return m_name; } }

        /// <summary>
        /// Each read advances the counter.
        /// </summary>
        protected int nextCount { get { return ++m_totalCount; } }

        public void InitializePool(int initialSize, int expandSize) {
            // Sizes below 1 become 1; for example, (0, -5) creates one item and grows by one at a
            // time.
            initialSize = (initialSize > 0) ? initialSize : 1;
            m_expandSize = (expandSize > 0) ? expandSize : 1;
            this.ExpandPool(initialSize);
        }

        public virtual void Return(T item) {
            if (item != null) {
                m_inactive.Push(item);
            } else {
                Debug.LogWarning(m_name + " return item null");
            }
        }

		protected virtual T Take() {
            T item = default(T);
            if (m_inactive.Count < 1) {
                // ExpandPool is expected to push new items through Return; if it adds none, Take
                // logs an error and returns default(T).
                this.ExpandPool(m_expandSize);
            }
            if (m_inactive.Count > 0) {
                item = m_inactive.Pop();
            } else {
                Debug.LogError(m_name + " take null");
            }
            return item;
		}
    }
}
