/*
 * Holds the opening scene for at least a set number of seconds, then pushes the next scene with
 * the fade turned off. The timer starts on the first Update after Start has marked the scene
 * initialized. The push is tried only while no interface transition is running. Also defines a
 * small holder that pairs a heading with details text.
 */
using UnityEngine;
using System;
using QuareVia;
using FunSound;

namespace Dungeon
{
	public class FirstScene : MonoBehaviour
	{
		#region CONSTANTS
		
		public static bool initialized { get { return s_instance != null; } }
		
		#endregion
		#region INSPECTOR
		
		[Header("UI")]
		[SerializeField] private string m_nextScene;
		/// <summary>
		/// Whole seconds; with zero, the push happens on the first frame.
		/// </summary>
		[SerializeField] private int m_minSeconds;
		
		#endregion
		#region COMPONENT
		
		void Start()
		{
			m_startupTime = DateTime.MinValue;
			s_instance = this;
		}
		
		void Update()
		{
			if (!initialized) { return; }
			// DateTime.MinValue marks the start time as unset, so the clock starts on the first
			// frame and loading time before it does not count toward m_minSeconds.
			if (m_startupTime == DateTime.MinValue) { m_startupTime = DateTime.Now; }
			if (!InterfaceStack.inTransition)
			{
				if ((DateTime.Now - m_startupTime).TotalSeconds >= m_minSeconds)
				{
					InterfaceStack.DisableFade(true);
					InterfaceStack.PushScene(m_nextScene);
				}
			}
		}
		
		#endregion
		#region PRIVATE
		
		private static FirstScene s_instance = null;
		private DateTime m_startupTime;
		
		#endregion
	}
	
	//***********************************************************************//
	// CLASS
	//***********************************************************************//
	
	public class ConfirmationData
	{
		#region CONSTANTS
		
		public string heading { get; private set; }
		public string details { get; private set; }
		
		#endregion
		#region INTERFACE
		
		public ConfirmationData(string heading, string details)
		{
			this.heading = heading;
			this.details = details;
		}
		
		#endregion
	}
}
