/*
 * Manages a row of tab inputs and keeps at most one selected. Initialize builds the active list
 * from the regular tabs, adds the debug tabs only in debug builds and hides them otherwise, then
 * opens the default tab. Presses arrive in OnTabButton, which closes the current tab before
 * opening the new one. CloseTab and Uninitialize close the selected tab from outside.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuareVia
{
    public class TabBarModel : MonoBehaviour
    {
        [SerializeField]
        private TabInputModel m_defaultTab = null;
        [SerializeField]
        private List<TabInputModel> m_tabs = null;
        [SerializeField]
        private List<TabInputModel> m_debugTabs = null;
        private List<TabInputModel> m_activeTabs = new List<TabInputModel>();
        /// <summary>
        /// Index into m_activeTabs, or -1 when no tab is open.
        /// </summary>
        private int m_selected = -1;

        public void Initialize()
        {
            m_activeTabs.Clear();
            m_selected = -1;
            for (int i = 0; i < m_tabs.Count; i++)
            {
                TabInputModel active = m_tabs[i];
                // Regular tabs come before debug tabs, so an index into m_tabs is also the active
                // index. Tabs that fail to initialize are still added.
                if (active.Initialize(this, OnTabButton) && m_defaultTab != null && active == m_defaultTab)
                {
                    m_selected = i;
                }
                m_activeTabs.Add(active);
            }
            for (int i = 0; i < m_debugTabs.Count; i++)
            {
                TabInputModel active = m_debugTabs[i];
                if (Debug.isDebugBuild)
                {
                    active.Initialize(this, OnTabButton);
                    m_activeTabs.Add(active);
                    active.gameObject.SetActive(true);
                }
                else
                {
                    active.gameObject.SetActive(false);
                }
            }
            if (m_selected >= 0)
            {
                // If opening the default returns false, no tab is left selected.
                if (!m_defaultTab.OpenTab())
                {
                    Debug.LogError("Tab bar default not sticky: " + name);
                    m_selected = -1;
                }
            }
            else if (m_defaultTab != null)
            {
                Debug.LogError("Tab bar default invalid: " + name);
            }
        }

        public void Uninitialize()
        {
            if (m_selected >= 0 && m_selected < m_activeTabs.Count)
            {
                m_activeTabs[m_selected].CloseTab();
            }
            m_selected = -1;
        }

        /// <summary>
        /// Only the selected tab can be closed this way. Anything else logs an error and returns
        /// false.
        /// </summary>
        public bool CloseTab(TabModel model)
        {
            if (model == null)
            {
                Debug.LogError("Tab close model missing");
                return false;
            }
            for (int i = 0; i < m_activeTabs.Count; i++)
            {
                if (m_activeTabs[i].model == model)
                {
                    if (i != m_selected)
                    {
                        Debug.LogError("Tab close model not selected: " + model.name);
                        return false;
                    }
                    m_selected = -1;
                    m_activeTabs[i].CloseTab();
                    return true;
                }
            }
            Debug.LogError("Tab close model not found: " + model.name);
            return false;
        }

        private void OnTabButton(TabInputModel tab)
        {
            if (tab == null)
            {
                Debug.LogError("Tab selection missing");
                return;
            }
            if (m_selected >= 0 && m_selected < m_activeTabs.Count)
            {
                // Pressing the already selected tab does nothing.
                if (m_activeTabs[m_selected] == tab)
                {
                    return;
                }
                m_activeTabs[m_selected].CloseTab();
            }
            m_selected = -1;
            for (int i = 0; i < m_activeTabs.Count; i++)
            {
                TabInputModel active = m_activeTabs[i];
                if (active == tab)
                {
                    // A tab whose open returns false stays unselected, and the previous tab is
                    // already closed by then.
                    if (active.OpenTab())
                    {
                        m_selected = i;
                    }
                    return;
                }
            }
            Debug.LogError("Tab selection not found: " + tab.name);
        }
    }
}
