/*
 * Tab that shows its own GameObject when opened and hides it when closed. With always active set,
 * the object is switched on at initialization, open and close leave it alone, and open still
 * reports success.
 */
using UnityEngine;

namespace QuareVia
{
    public class TabPanelModel : TabModel
    {
        [Header("Panel")]
        [SerializeField]
        private bool m_alwaysActive = false;

        public override bool TabInitialize(TabBarModel tabBar)
        {
            if (m_alwaysActive)
            {
                this.gameObject.SetActive(true);
            }
            return base.TabInitialize(tabBar);
        }

        protected override bool DoOpen()
        {
            if (!m_alwaysActive)
            {
                this.gameObject.SetActive(true);
            }
            return true;
        }

        protected override void DoClose()
        {
            if (!m_alwaysActive)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
