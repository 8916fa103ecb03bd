/*
 * Shows the logo screen while game saves load, then moves to m_nextScene once loading has finished
 * and at least m_minSeconds have passed since Start. Update starts InitializationRoutine on its
 * first frame and waits for the routine to set m_initialized. Only then does it check the timer,
 * and it skips that check while InterfaceStack is in transition. Start also begins the theme music
 * through Master.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;
using FunSound;

namespace Dungeon
{
	public class LogoScene : MonoBehaviour
	{
		//----------------------------------------------------------------
		#region Members
		
		[HeaderAttribute("UI")][SerializeField]
		private SceneModel m_sceneModel;
		
		[SerializeField]
		private Image m_trialsLogo;
		
		[SerializeField]
		private int m_minSeconds;
		
		[SerializeField]
		private string m_nextScene;
		
		[HeaderAttribute("Audio")][SerializeField]
		private SoundClip m_themeSound;
		
		private static LogoScene s_instance;
		
		private bool m_initializing;
		
		private bool m_initialized;
		
		private DateTime m_startupTime;
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Properties
		
		public static bool initialized
		{
			get { return s_instance != null && s_instance.m_initialized; }
		}

		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region MonoBehaviour
		
		void Awake()
		{
			m_sceneModel.Initialize(ShutdownHandler);
			
			// The trials logo is visible only when Master reports billing enabled.
			m_trialsLogo.gameObject.SetActive(Master.instance.billingEnabled);
		}
		
		void Start()
		{
			m_initializing = false;
			m_initialized = false;
			m_startupTime = DateTime.Now;
			s_instance = this;
			
			Master.instance.PlayTheme(m_themeSound);
		}
		
		void Update()
		{
			if(s_instance == null)
				return;
			
			if(!m_initializing)
			{
				m_initializing = true;
				// The coroutine is started by name, so this string must match the routine's method
				// name exactly.
				StartCoroutine("InitializationRoutine");
				
				return;
			}
			
			if(!initialized)
				return;
			
	        if(!InterfaceStack.inTransition)
			{
				// The minimum time counts from Start, so loading time is part of it; if loading
				// takes longer than m_minSeconds, the scene changes on the first frame after it
				// finishes.
				if((DateTime.Now - m_startupTime).TotalSeconds >= m_minSeconds)
		            InterfaceStack.ReplaceScene(m_nextScene);
			}
		}
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Routines
		
		private IEnumerator InitializationRoutine()
		{
			Master.instance.LoadGameSaves();
			
			// Waits one frame after the saves load before marking the scene initialized.
			yield return null;
			
			m_initialized = true;
		}
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Methods
		
		private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
		{
		}
		
		//----------------------------------------------------------------
		#endregion
	}
}
