/*
 * Opens a popup showing one Reward and registers the caller's handler as the popup's close
 * callback. The Continue button closes the popup and then calls that handler.
 */
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	public class RewardPopupModel : QuareVia.PopupModel
	{
		public delegate bool RewardedHandler();
		[SerializeField]
		private RewardModel m_rewardModel;
		private RewardedHandler m_rewardedHandler;
		public void Open(string heading, Reward reward, RewardedHandler handler)
		{
			m_rewardedHandler = handler;
			InitializePopup(heading, CloseHandler, Close.YES);
			m_rewardModel.Initialize(reward);
			DoOpen();
		}
		public void ButtonContinue()
		{
			DoClose(Close.YES);
			CloseHandler();
		}
		private void CloseHandler()
		{
			if(m_rewardedHandler != null)
			{
				m_rewardedHandler();
			}
		}
	}
}
