namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Option popup model
	public class ConfirmOneModel : PopupOneModel
	{
		// Disabled confirmations
		private const int CONFIRM_DEFAULT = 1;

		// Local UI
		[Header("Confirm One")]
		[SerializeField] private ToggleModel m_confirmToggle = null;
		[SerializeField] private Text m_confirmText = null;

		// Local data
		private string m_confirmKey;
		private bool m_confirm;

		public override void ButtonOptionOne()
		{
			// Save confirmation state
			if (!string.IsNullOrEmpty(m_confirmKey))
			{
				// The toggle state is saved only when option one is chosen, so unticking and then
				// exiting leaves the stored preference unchanged.
				PlayerPrefs.SetInt(m_confirmKey, m_confirm ? 1 : 0);
			}

			// Do override action
			base.ButtonOptionOne();
		}

		/// <summary>
		/// Opens the popup, or skips it and calls handlerOne at once when the preference stored
		/// under confirmKey has switched this confirmation off.
		/// </summary>
		public void Open(string heading, string details, Handler handlerOne, Color colorOne, string textOne, Close closeOne, string confirmKey, string confirmText, Handler exitHandler, Close exitClose)
		{
			InitializePopup(heading, exitHandler, exitClose);
			InitializeOne(details, handlerOne, colorOne, textOne, closeOne);

			// Confirm logic
			m_confirmKey = confirmKey;
			m_confirm = true;

			// Check for confirmation override
			if (!string.IsNullOrEmpty(m_confirmKey) && handlerOne != null)
			{
				// A key that was never saved reads as CONFIRM_DEFAULT (1), so the confirmation is
				// shown until the player turns it off.
				m_confirm = PlayerPrefs.GetInt(m_confirmKey, CONFIRM_DEFAULT) != 0;
				m_confirmToggle.Initialize(m_confirm, HandleConfirmToggle);
				m_confirmText.text = !string.IsNullOrEmpty(confirmText) ? confirmText : "Enable this confirmation";
				m_confirmText.color = Color.white;
			}
			else
			{
				m_confirmToggle.Initialize(m_confirm, null);
				m_confirmText.text = "Disable not available";
			}

			// Check for confirmation
			if (m_confirm)
			{
				DoOpen();
			}
			else
			{
				// m_confirm can only be false after the branch above, which requires handlerOne to
				// be non-null, so this call always has a handler.
				handlerOne();	// do not use button option, instead go straight to handler
			}
		}

		// Private
		private void HandleConfirmToggle(bool value)
		{
			m_confirm = value;
		}
	}
}
