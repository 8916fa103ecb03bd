/*
 * Runs a timed intro: a join panel shows first, the skip button appears after m_minSeconds, and
 * after m_joinSeconds the join panel gives way to a story panel whose scrollbar runs from 1 down
 * to 0 over m_scrollTime seconds. Update holds all the timing, counted from the time Start
 * records, and does nothing while InterfaceStack reports a transition. Both reaching the end of
 * the scroll and pressing skip go through ButtonSkip, which stops the theme and moves on to
 * m_nextScene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuareVia;
using FunSound;

namespace Dungeon
{
	public class IntroScene : MonoBehaviour
	{
		//----------------------------------------------------------------
		#region Members
				
		[SerializeField][HeaderAttribute("UI")]
		private SceneModel m_sceneModel;
		
		[SerializeField]
		private RectTransform m_joinRect;
		
		[SerializeField]
		private RectTransform m_storyRect;
		
		[SerializeField][TextAreaAttribute(2, 5)]
		private string m_storyText;
		
		[SerializeField]
		private Text m_storyDisplay;
		
		[SerializeField]	
		private Scrollbar m_scrollBar;
		
		[SerializeField]
		private InputButton m_skipButton;
		
		[SerializeField]
		private int m_minSeconds;
		
		[SerializeField]
		private int m_joinSeconds;
		
		[SerializeField]
		private float m_scrollTime;
		
		[SerializeField]
		private string m_nextScene;
		
		private static IntroScene s_instance;
		
		private DateTime m_startupTime;
		
		private bool m_showSkip;
		
		private bool m_showStory;
		
		private float m_scrollValue;

		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Properties
		
		public static bool initialized
		{
			get { return s_instance != null; }
		}
		
		public static IntroScene instance
		{
			get { return s_instance; }
		}

		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region MonoBehaviour
		
		void Awake()
		{
			m_sceneModel.Initialize(ShutdownHandler);
			
			m_joinRect.gameObject.SetActive(true);
			m_storyRect.gameObject.SetActive(false);
			
			m_storyDisplay.text = m_storyText;
			
			m_skipButton.gameObject.SetActive(false);
		}
		
		void Start()
		{
			m_startupTime = DateTime.Now;
			m_showStory = false;
			// Setting the instance last makes initialized true, and only then does Update start
			// running its timers.
			s_instance = this;
		}

		void Update()
		{
			if(!initialized || InterfaceStack.inTransition)
				return;

			// Each reveal returns early, so if both thresholds have already passed, the skip
			// button appears on one frame and the story on the next.
			if(!m_showSkip && (DateTime.Now - m_startupTime).TotalSeconds >= m_minSeconds)
			{
				m_skipButton.gameObject.SetActive(true);
				m_showSkip = true;
				
				return;
			}
			
			if(!m_showStory && (DateTime.Now - m_startupTime).TotalSeconds >= m_joinSeconds)
			{
				m_joinRect.gameObject.SetActive(false);
				m_storyRect.gameObject.SetActive(true);
				
				m_scrollBar.value = m_scrollValue = 1.0f;
				
				m_showStory = true;
				
				return;
			}
			
			if(m_showStory)
			{
				// Subtracting deltaTime over m_scrollTime makes the full scroll take m_scrollTime
				// seconds at any frame rate; with m_scrollTime 20, a 0.05 s frame moves the bar by
				// 0.0025.
				m_scrollValue -= Time.deltaTime / m_scrollTime;
				
				if(m_scrollValue <= 0.0f)
				{
					m_scrollValue = 0.0f;
					
					ButtonSkip();
				}
				
				m_scrollBar.value = m_scrollValue;
			}
		}
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Methods
		
		public void ButtonSkip()
		{
			Master.instance.StopTheme();
            InterfaceStack.ReplaceScene(m_nextScene);
		}
		
		private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
		{
		}
		
		//----------------------------------------------------------------
		#endregion
	}
}
