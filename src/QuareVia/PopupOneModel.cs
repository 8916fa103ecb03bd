/*
 * Adds a detail text and one option button to the base popup. Open configures the heading, the
 * option and the exit behavior, then pushes the popup onto the overlay stack. ButtonOptionOne is
 * virtual, so subclasses can run their own steps before the base action.
 */
namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// One option popup model
	public class PopupOneModel : PopupModel
	{
		// UI
		[Header("Popup One")]
		[SerializeField] private Text m_detailText = null;
		[SerializeField] private InputButton m_optionOneButton = null;
		[SerializeField] private Image m_optionOneBacking = null;
		[SerializeField] private Text m_optionOneText = null;

		// State
		private Handler m_optionOneHandler;
		private Close m_optionOneClose;

		public void Open(string heading, string details, Handler handler, Color color, string text, Close close, Handler exitHandler = null, Close exitClose = Close.YES)
		{
			InitializePopup(heading, exitHandler, exitClose);
			InitializeOne(details, handler, color, text, close);
			DoOpen();
		}

		public virtual void ButtonOptionOne()
		{
			// Button action
			DoClose(m_optionOneClose);
			if (m_optionOneHandler != null)
			{
				m_optionOneHandler();
			}
		}

		// Protected
		protected void InitializeOne(string details, Handler handler, Color color, string text, Close close)
		{
			m_detailText.text = details;
			m_optionOneHandler = handler;
			m_optionOneClose = close;
			m_optionOneBacking.color = color;
			m_optionOneText.text = text;
			// The button is disabled when pressing it would do nothing; for example, a null
			// handler with close NO leaves a button that cannot be pressed.
			m_optionOneButton.targetInteractable = m_optionOneHandler != null || m_optionOneClose == Close.YES;
		}
	}
}
