/*
 * Opens the graduation popup with the player's name and a green Continue button, awarding the
 * diploma before it is shown.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon {
	public class GraduationModel : PopupOneModel {
		public void Open (PopupModel.Handler handler)
		{
			InitializePopup ("Graduation!", handler, Close.YES);
			InitializeOne (Master.instance.GetPlayerName(), handler, Color.green, "Continue", Close.YES);
			Master.instance.HandOutDiploma ();
			DoOpen ();
		}
	}
}
