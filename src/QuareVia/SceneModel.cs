/*
 * Scene root component. On Start it registers itself with InterfaceStack. Shutdown passes the
 * stack mode and the next scene name to the handler given to Initialize.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuareVia
{
    public class SceneModel : MonoBehaviour
    {
        public delegate void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene);

        private ShutdownHandler m_shutdownHandler = null;

        private void Start()
        {
            InterfaceStack.SceneLoaded(this);
        }

        public void Initialize(ShutdownHandler shutdownHandler)
        {
            m_shutdownHandler = shutdownHandler;
            // A missing handler is logged with the active scene's name, and Shutdown then does
            // nothing.
            if (m_shutdownHandler == null)
            {
                Debug.LogError("SceneModel shutdown handler missing: " + SceneManager.GetActiveScene().name);
            }
        }

        public void Shutdown(InterfaceStack.StackMode mode, string nextScene)
        {
            if (m_shutdownHandler != null)
            {
                m_shutdownHandler(mode, nextScene);
            }
        }
    }
}
