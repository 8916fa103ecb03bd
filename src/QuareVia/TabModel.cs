/*
 * Base for tab contents. It stores the owning bar at initialization and routes open and close to
 * subclass hooks. DoOpen returning false tells the bar not to keep the tab selected.
 */
using UnityEngine;

namespace QuareVia
{
    public abstract class TabModel : MonoBehaviour
    {
        private TabBarModel m_tabBar = null;
        protected TabBarModel tabBar { get { return m_tabBar; } }

        public virtual bool TabInitialize(TabBarModel tabBar)
        {
            m_tabBar = tabBar;
            return true;
        }
        public virtual bool TabOpen() { return DoOpen(); }
        public virtual void TabClose() { DoClose(); }

        protected abstract bool DoOpen();
        protected abstract void DoClose();
    }
}
