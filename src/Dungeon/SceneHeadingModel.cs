/*
 * Sets a scene's heading text and passes an exit check to its exit model; the one-argument form
 * passes null for that check.
 */
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
	public class SceneHeadingModel : MonoBehaviour
	{
		[SerializeField]
		private Text m_headingText;
		
		[SerializeField]
		private SceneExitModel m_exitModel;
		
		public void Initialize(string heading)
		{
			Initialize(heading, null);
		}
		
		public void Initialize(string heading, SceneExitModel.CanExitCheck canExit)
		{
			m_headingText.text = heading;
			m_exitModel.Initialize(canExit);
		}
	}
}
