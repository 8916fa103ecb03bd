/*
 * Serves as the base for option popups that live on the InterfaceStack overlay stack, showing and
 * hiding by activating the game object. Subclasses call InitializePopup before DoOpen so the
 * heading and exit behavior are set when the popup is pushed.
 */
namespace QuareVia
{
	using UnityEngine;

	// Base two option popup model
	public class PopupModel : MonoBehaviour, OverlayInterface
	{
		// Close handling
		public enum Close
		{
			NO,
			YES
		}

		// External callback
		public delegate void Handler();

		// UI
		[SerializeField]
		[Header("Popup")]
		private PopupHeadingModel m_headingModel = null;

		// State
		private Handler m_exitHandler;
		private Close m_exitClose;

		// External
		public string heading
		{
			get
			{
				return m_headingModel.heading;
			}
		}

		// OverlayInterface
		public virtual void Show()
		{
			gameObject.SetActive(true);
		}

		public virtual void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns the Unity object name, which InterfaceStack uses in its pop mismatch log.
		/// </summary>
		string OverlayInterface.name
		{
			get
			{
				return name;
			}
		}

		// Base
		protected void InitializePopup(string heading, Handler exitHandler, Close exitClose)
		{
			m_exitHandler = exitHandler;
			m_exitClose = exitClose;

			// Initialize header model
			m_headingModel.Initialize(heading, ExitHandler, m_exitHandler != null || m_exitClose == Close.YES);
		}

		protected void DoOpen()
		{
			// Push overlay to top
			InterfaceStack.PushOverlay(this);
		}

		protected void DoClose(Close close)
		{
			// Close overlay
			if (close == Close.YES)
			{
				InterfaceStack.PopOverlay(this);
			}
		}

		// Private
		private void ExitHandler()
		{
			// The popup is popped before the handler runs, so a popup opened by the handler is
			// pushed above whatever was revealed.
			DoClose(m_exitClose);
			if (m_exitHandler != null)
			{
				m_exitHandler();
			}
		}
	}
}
