namespace QuareVia
{
	using UnityEngine;

	// UI model controller for settings toggles; target is left with rest of local confirmations to be handled by parent
	public class ToggleModel : MonoBehaviour
	{
		public delegate void Handler(bool value);

		// UI
		[SerializeField] private InputToggle m_toggle = null;

		// Local
		private Handler m_handler;

		public virtual void Initialize(bool value, Handler handler)
		{
			if (m_toggle != null)
			{
				// Runs before the handler is stored, so any change callback raised here reaches
				// the previous handler, or none on the first call.
				m_toggle.SetToggle(value);
			}
			else
			{
				Debug.LogError("Toggle input missing: " + name);
			}

			// Stored even when the toggle is missing; only logged.
			m_handler = handler;
			if (m_handler == null)
			{
				Debug.LogError("Toggle handler missing: " + name);
			}
		}

		public void SetInteractable(bool interactable)
		{
			if (m_toggle != null)
			{
				m_toggle.targetInteractable = interactable;
			}
		}

		public void OnToggleChange(bool value)
		{
			// Changes are dropped before Initialize or with a null handler.
			if (m_handler != null)
			{
				m_handler(value);
			}
		}
	}
}
