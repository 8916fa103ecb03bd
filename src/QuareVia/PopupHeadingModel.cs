/*
 * Drives a popup's title bar, showing the heading text and routing presses of the exit button to a
 * single stored handler.
 */
namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Popup heading control
	public class PopupHeadingModel : MonoBehaviour
	{
		// Exit handling
		public delegate void ExitHandler();

		// Heading
		[SerializeField] private Text m_headingText = null;
		[SerializeField] private InputButton m_exitButton = null;

		// Local
		private ExitHandler m_exitHandler;

		public string heading
		{
			get
			{
				return m_headingText.text;
			}
		}

		public void Initialize(string heading, ExitHandler exitHandler, bool active)
		{
			// With an empty heading or no exit button, the whole bar is hidden and logged, and the
			// handler and text keep their previous values.
			if (string.IsNullOrEmpty(heading))
			{
				gameObject.SetActive(false);
				Debug.LogError("Popup header text missing");
				return;
			}

			if (m_exitButton == null)
			{
				gameObject.SetActive(false);
				Debug.LogError("Popup exit button missing: " + heading);
				return;
			}

			gameObject.SetActive(true);
			m_headingText.text = heading;
			m_exitHandler = exitHandler;
			// The exit button is interactable only when the caller asks for it; PopupModel passes
			// true when exiting would do something.
			m_exitButton.targetInteractable = active;
		}

		public void ButtonExit()
		{
			if (m_exitHandler != null)
			{
				m_exitHandler();
			}
		}
	}
}
