/*
 * Extends the one-option popup with a second option button that has its own handler, color, text
 * and close mode. Open fills the heading and both options before pushing. Each button's press
 * closes first, depending on its own close mode, and then calls its own handler.
 */
namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Two option popup model
	public class PopupTwoModel : PopupOneModel
	{
		// UI
		[SerializeField]
		[Header("Popup Two")]
		private InputButton m_optionTwoButton = null;
		[SerializeField] private Image m_optionTwoBacking = null;
		[SerializeField] private Text m_optionTwoText = null;

		// State
		private Handler m_optionTwoHandler;
		private Close m_optionTwoClose;

		public void Open(string heading, string details, Handler handlerOne, Color colorOne, string textOne, Close closeOne, Handler handlerTwo, Color colorTwo, string textTwo, Close closeTwo, Handler exitHandler = null, Close exitClose = Close.YES)
		{
			InitializePopup(heading, exitHandler, exitClose);
			InitializeOne(details, handlerOne, colorOne, textOne, closeOne);
			// Both options must be set before DoOpen, so the popup is never shown with stale
			// button state.
			InitializeTwo(handlerTwo, colorTwo, textTwo, closeTwo);
			DoOpen();
		}

		public void ButtonOptionTwo()
		{
			// Button action
			DoClose(m_optionTwoClose);
			if (m_optionTwoHandler != null)
			{
				m_optionTwoHandler();
			}
		}

		// Protected
		protected void InitializeTwo(Handler handler, Color color, string text, Close close)
		{
			m_optionTwoHandler = handler;
			m_optionTwoClose = close;
			m_optionTwoBacking.color = color;
			m_optionTwoText.text = text;
			// The same rule as option one applies: the button stays disabled unless pressing it
			// would run a handler or close the popup.
			m_optionTwoButton.targetInteractable = m_optionTwoHandler != null || m_optionTwoClose == Close.YES;
		}
	}
}
