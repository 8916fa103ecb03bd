namespace QuareVia
{
	using UnityEngine;

	// UI model controller for settings sliders; target is left with rest of local confirmations to be handled by parent
	public class SliderModel : MonoBehaviour
	{
		public delegate void Handler(float value);

		// UI
		[SerializeField] private InputSlider m_slider = null;

		// Local
		private Handler m_handler;

		public float value
		{
			get
			{
				// Reads 0 when no slider is assigned.
				return m_slider != null ? m_slider.value : 0f;
			}
		}

		public virtual void Initialize(float value, float min, float max, InputSlider.Values values, Handler handler)
		{
			if (m_slider != null)
			{
				// Runs before the handler is stored, so any callback raised while setting the
				// slider sees the previous handler.
				m_slider.SetSlider(value, min, max, values);
			}
			else
			{
				Debug.LogError("Slider input missing: " + name);
			}

			// Stored even when the slider is missing; the missing slider is only logged.
			m_handler = handler;
			if (m_handler == null)
			{
				Debug.LogError("Slider handler missing: " + name);
			}
		}

		public void SetInteractable(bool interactable)
		{
			if (m_slider != null)
			{
				m_slider.targetInteractable = interactable;
			}
		}

		public void OnSliderChange(float value)
		{
			// Changes are dropped before Initialize or with a null handler.
			if (m_handler != null)
			{
				m_handler(value);
			}
		}
	}
}
