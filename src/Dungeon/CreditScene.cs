/*
 * Shows the credits screen. The theme plays from Start and stops when the scene model reports
 * shutdown, the exit button pops this scene off the interface stack, and three link buttons each
 * open a fixed web page.
 */
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	public class CreditScene : MonoBehaviour
	{
		#region INTERFACE
		
		[SerializeField, Header("UI")] private SceneModel m_sceneModel = null;
		[SerializeField, Header("Audio")] private FunSound.SoundClip m_themSound = null;
		
		#endregion
		#region COMPONENT
		
		void Awake()
		{
			// Registered in Awake so the shutdown callback is in place before the theme starts in
			// Start.
			m_sceneModel.Initialize(ShutdownHandler);
		}
		
		void Start()
		{
			Master.instance.PlayTheme(m_themSound);
		}
		
		#endregion
		#region INTERFACE
		
		public void ButtonExit()
		{
			InterfaceStack.PopScene();
		}
		
		public void LinkNovaWing()
		{
			Application.OpenURL("http://www.studio.example/nova-wing");
		}
		
		public void LinkMiLandGrab()
		{
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.renvalorgames.hopper");
		}
		
		public void LinkRenvaLor()
		{
			Application.OpenURL("http://studio.example");
		}
		
		private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
		{
			Master.instance.StopTheme();
		}
		#endregion
	}
}
