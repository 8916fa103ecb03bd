namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// UI model controller for settings sliders with values; target is left with rest of local confirmations to be handled by parent
	public class SliderValueModel : SliderModel
	{
		// UI
		[SerializeField] private Text m_value = null;

		public override void Initialize(float value, float min, float max, InputSlider.Values values, Handler handler)
		{
			// The base runs first, so slider and handler errors are logged before the text check.
			base.Initialize(value, min, max, values, handler);

			if (m_value == null)
			{
				Debug.LogError("Slider value text missing: " + name);
			}
		}

		public void SetValueText(string text)
		{
			// Silently ignored when no value text is assigned.
			if (m_value != null)
			{
				m_value.text = text;
			}
		}
	}
}
