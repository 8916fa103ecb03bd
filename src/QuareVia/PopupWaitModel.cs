/*
 * Shows a popup with a description and a pulsing loading label. It offers no exit button or
 * handlers, so it leaves the overlay stack only when code calls Close.
 */
namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Popup loading model
	public class PopupWaitModel : MonoBehaviour, OverlayInterface
	{
		// UI
		[SerializeField]
		[Header("UI")]
		private Text m_descriptionText = null;
		[SerializeField] private Text m_loadingText = null;

		// External
		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}

		string OverlayInterface.name
		{
			get
			{
				return name;
			}
		}

		public void Open(string description, string loading)
		{
			m_descriptionText.text = description;
			m_loadingText.text = loading;

			// Push overlay to top
			InterfaceStack.PushOverlay(this);
		}

		public void Close()
		{
			// Passing itself means the pop is refused, with a log, if another overlay has been
			// pushed on top since Open.
			InterfaceStack.PopOverlay(this);
		}

		// Private
		private void Update()
		{
			// Keeps the label's color but overwrites its alpha with a 0 to 1 to 0 cycle every two
			// seconds.
			m_loadingText.color = new Color(m_loadingText.color.r, m_loadingText.color.g, m_loadingText.color.b, Mathf.PingPong(Time.time, 1f));
		}
	}
}
