/*
 * Shows the hints popup: Open titles it and shows the next GAME tip, and the two buttons step back
 * or forward through tips of that same category.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon {
	public class GameInfoModel : PopupModel {
		[SerializeField, Header ("UI")]	Text				m_tipText;

		public void Open ()
		{
			InitializePopup ("Hints & Tips", null, PopupModel.Close.YES);
			m_tipText.text = TipText.GetNextTip (TipText.Category.GAME);
			DoOpen ();
		}
		public void ButtonPreviousTip ()
		{
			m_tipText.text = TipText.GetPreviousTip (TipText.Category.GAME);
		}
		public void ButtonNextTip ()
		{
			m_tipText.text = TipText.GetNextTip (TipText.Category.GAME);
		}
	}
}
