/*
 * Shows the player summary popup and can share a screenshot of it. Open sets the player, the title
 * and the exit handler, initializes the attribute view, then opens. Show refreshes the attributes
 * before showing. ShareSummary hides the share button, then a coroutine captures the screen,
 * shares the image and shows the button again.
 */
using UnityEngine;
using UnityEngine.UI;
using QuareVia;
using System.Collections;
using System.Collections.Generic;

namespace Dungeon
{
	public class SummaryModel : PopupModel
	{
		//---------------------------------------------------------------------

		[SerializeField] [Header("Attributes")]
		private AttributeModel m_attributeModel;

		[Header("Tab Bar")]
		[SerializeField] private TabBarModel m_tabBar;

		[SerializeField] private InputButton m_shareButton;

		//---------------------------------------------------------------------

		private Player m_player;

		//---------------------------------------------------------------------

		public void Open(Player player)
		{
			// The button is re-shown in case an earlier share left it hidden.
			m_shareButton.gameObject.SetActive(true);
			m_player = player;
			InitializePopup("Summary", ExitHandler, Close.YES);
			m_attributeModel.Initialize(m_player);
			DoOpen();
		}

		public override void Show()
		{
			RefreshAll();
			base.Show();
		}

		public void ShareSummary()
		{
			m_shareButton.gameObject.SetActive(false);
			// The coroutine is started by name, so renaming ShareScreen would break this call
			// without a compile error.
			StartCoroutine("ShareScreen");
		}

		private IEnumerator ShareScreen()
		{
			// Waiting for end of frame lets the UI redraw without the share button before pixels
			// are read, so the button is left out of the image.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			// Full-screen texture that receives the back buffer through ReadPixels. Apply uploads
			// the pixels before sharing.
			Texture2D screenShot = new Texture2D(Screen.width, Screen.height);
			screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			screenShot.Apply();
			UM_ShareUtility.ShareMedia("Dungeoneers Academy", "Check out this hero in the making!", screenShot);
			// The texture is destroyed right after sharing, so each share does not keep a
			// screen-sized texture in memory.
			Destroy(screenShot);
			m_shareButton.gameObject.SetActive(true);
		}

		private void Start()
		{
			// The tab bar is set up once here, not on each Open.
			m_tabBar.Initialize();
		}

		private void ExitHandler()
		{
		}

		private void RefreshAll()
		{
			m_attributeModel.Refresh();
		}
	}
}
