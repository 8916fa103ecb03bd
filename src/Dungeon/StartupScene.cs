/*
 * Holds the startup scene until both it and Master report initialized. It then waits until at
 * least m_minSeconds have passed from that moment and no transition is running, and replaces
 * itself with m_nextScene.
 */
using UnityEngine;
using System;
using QuareVia;

namespace Dungeon
{
    public class StartupScene : MonoBehaviour
    {
        [SerializeField]
        [Header("UI")]
        private string m_nextScene;

        [SerializeField]
        private int m_minSeconds;

        private DateTime m_startupTime;

        private static StartupScene s_instance;

        public static bool initialized
        {
            get { return (s_instance != null); }
        }

        void Start()
        {
            // MinValue marks the timer as not started yet.
            m_startupTime = DateTime.MinValue;

            s_instance = this;
        }

        void Update()
        {
            if (!initialized || !Master.initialized)
            {
                return;
            }

            // The minimum time starts on the first frame when both are ready, not at Start.
            if (m_startupTime == DateTime.MinValue)
            {
                m_startupTime = DateTime.Now;
            }

            // The check waits while a transition is running, including one started by the replace
            // below.
            if (!InterfaceStack.inTransition)
            {
                if ((DateTime.Now - m_startupTime).TotalSeconds >= m_minSeconds)
                {
                    InterfaceStack.DisableFade(false);
                    InterfaceStack.ReplaceScene(m_nextScene);
                }
            }
        }
    }
}
