/*
 * Tab that invokes its configured click event when opened, then reports false. The bar therefore
 * never selects it or closes it, and reaching close logs an error.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuareVia
{
    public class TabDelegateModel : TabModel
    {
        [Header("Delegate")]
        [SerializeField]
        private Button.ButtonClickedEvent m_OnClick = null;

        public override bool TabInitialize(TabBarModel tabBar)
        {
            return base.TabInitialize(tabBar);
        }

        protected override bool DoOpen()
        {
            m_OnClick.Invoke();
            return false;
        }

        protected override void DoClose()
        {
            Debug.LogError("Tab delegate close unexpected: " + name);
        }
    }
}
