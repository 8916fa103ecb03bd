/*
 * Shows the end-of-game popup with a story that scrolls by itself. Open sets the title, inducts
 * the hero, stores the story text and duration, and opens the popup. Show then resets the
 * scrollbar to 1, and Update lowers it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon {
	public class EndGameModel : PopupModel {
		[Header ("End Game")]
		[SerializeField]		RectTransform		m_storyRect;
		[SerializeField]		Text				m_storyDisplay;
		[SerializeField]		Scrollbar			m_scrollBar;
		bool				m_showStory;
		float				m_storyTime = 1;
		float				m_scrollValue = 1;

		void Update ()
		{
			if (m_showStory) {
				// The value falls by deltaTime over storyTime, so a 20-second story loses 0.05 per
				// second and is hidden on reaching 0.
				m_scrollValue -= Time.deltaTime / m_storyTime;
				if (m_scrollValue <= 0) {
					m_scrollValue = 0;
					HideStory ();
				}
				m_scrollBar.value = m_scrollValue;
			}
		}

		public override void Show ()
		{
			m_scrollBar.value = m_scrollValue = 1;
			m_storyRect.gameObject.SetActive (true);
			m_showStory = true;
			base.Show ();
		}
		public override void Hide ()
		{
			HideStory ();
			base.Hide ();
		}
		public void Open (string storyText, float storyTime, Handler handler)
		{
			InitializePopup ("Hero of the Realm!", handler, Close.YES);
			Master.instance.InductHero ();
			m_storyDisplay.text = storyText;
			m_storyTime = storyTime;
			DoOpen ();
		}
		void HideStory ()
		{
			m_storyRect.gameObject.SetActive (false);
			m_showStory = false;
		}
	}
}
