/*
 * Button side of a tab, tying a button and an active indicator image to a TabModel and forwarding
 * presses to the bar's handler. The button is interactable only if the model initialized. The
 * indicator shows only after a successful open.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuareVia
{
    public class TabInputModel : MonoBehaviour
    {
        public delegate void Handler(TabInputModel tab);

        [SerializeField]
        private InputButton m_button = null;
        [SerializeField]
        private Image m_active = null;
        [SerializeField]
        private TabModel m_model = null;
        private Handler m_handler = null;

        public TabModel model { get { return m_model; } }

        public bool Initialize(TabBarModel tabBar, Handler handler)
        {
            m_handler = handler;
            bool valid = false;
            if (m_model != null)
            {
                valid = m_model.TabInitialize(tabBar);
            }
            else
            {
                Debug.LogError("Tab input tab bar missing: " + name);
            }
            m_button.targetInteractable = valid;
            return valid;
        }

        public bool OpenTab()
        {
            if (m_model != null && m_model.TabOpen())
            {
                m_active.enabled = true;
                return true;
            }
            return false;
        }

        public void CloseTab()
        {
            // The indicator is cleared even when no model is set.
            m_active.enabled = false;
            if (m_model != null)
            {
                m_model.TabClose();
            }
        }

        public void OnTabButton()
        {
            if (m_handler != null)
            {
                m_handler(this);
            }
        }
    }
}
