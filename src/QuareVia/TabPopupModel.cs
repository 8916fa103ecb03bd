/*
 * Tab that opens as an overlay: opening pushes it onto InterfaceStack and closing pops it. Show
 * and Hide toggle its GameObject. The heading is read from a Text field, which subclasses set
 * through InitializePopup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuareVia
{
    public class TabPopupModel : TabModel, OverlayInterface
    {
        [Header("Popup")]
        [SerializeField]
        private Text m_headingText = null;

        public string heading { get { return m_headingText.text; } }

        public override bool TabInitialize(TabBarModel tabBar)
        {
            if (m_headingText == null)
            {
                Debug.LogError("Tab popup heading missing: " + name);
            }
            return base.TabInitialize(tabBar);
        }

        protected override bool DoOpen()
        {
            InterfaceStack.PushOverlay(this);
            return true;
        }

        protected override void DoClose()
        {
            InterfaceStack.PopOverlay(this);
        }

        public virtual void Show() { this.gameObject.SetActive(true); }
        public virtual void Hide() { this.gameObject.SetActive(false); }

        protected void InitializePopup(string heading)
        {
            m_headingText.text = heading;
        }

        /// <summary>
        /// Asks the owning bar to close this tab, which succeeds only while this tab is selected.
        /// </summary>
        private void ExitHandler()
        {
            tabBar.CloseTab(this);
        }

        string OverlayInterface.name { get { return name; } }
    }
}
