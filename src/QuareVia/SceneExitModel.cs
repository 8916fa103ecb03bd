/*
 * Exit button handler that pops the current scene off InterfaceStack. An optional check set by
 * Initialize can veto the pop by returning false.
 */
using UnityEngine;

namespace QuareVia
{
    public class SceneExitModel : MonoBehaviour
    {
        public delegate bool CanExitCheck();

        private CanExitCheck m_canExitCheck = null;

        public void Initialize(CanExitCheck canExitCheck)
        {
            m_canExitCheck = canExitCheck;
        }

        public void ButtonExit()
        {
            if (m_canExitCheck == null || m_canExitCheck())
            {
                InterfaceStack.PopScene();
            }
        }
    }
}
