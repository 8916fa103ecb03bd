/*
 * Tab that pushes a named scene onto InterfaceStack when opened and stays selected. Closing does
 * nothing, so the scene stack is left as is.
 */
using UnityEngine;

namespace QuareVia
{
    public class TabSceneModel : TabModel
    {
        [SerializeField]
        [Header("Scene")]
        private string m_sceneName = null;

        public override bool TabInitialize(TabBarModel tabBar)
        {
            // An empty name is only logged. Initialization still succeeds.
            if (string.IsNullOrEmpty(m_sceneName))
            {
                Debug.LogError("Tab scene name missing: " + name);
            }
            return base.TabInitialize(tabBar);
        }
        protected override bool DoOpen()
        {
            InterfaceStack.PushScene(m_sceneName);
            return true;
        }

        protected override void DoClose()
        {
        }
    }
}
