/*
 * Adapts a Unity Slider to InputBase. The slider's interactable state seeds the target flag, and
 * SetInteractable writes the effective state back. OnValueChanged forwards the new value to the
 * serialized m_OnValueChanged event, then advances the tutorial and notifies listeners with the
 * click sound, but only when the input is interactable. SetSlider reconfigures the range and value
 * in code.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuareVia
{
	public class InputSlider : InputBase
	{
		// Slider values
		public enum Values { FLOAT, WHOLE }

		// Member properties

		public float value
		{
			// Reads as 0 when no slider is assigned.
			get { return targetValid ? m_uiSlider.value : 0.0f; }
		}

		protected override bool targetValid
		{
			get { return m_uiSlider != null; }
		}

		protected override bool initialInteractable
		{
			get { return targetValid ? m_uiSlider.interactable : false; }
		}

		// Member functions

		protected override void Awake()
		{
			if (!targetValid)
			{
				Debug.LogError("InputSlider target missing: " + gameObject.name);
			}

			base.Awake();
		}

		protected override void SetInteractable()
		{
			if (targetValid)
			{
				m_uiSlider.interactable = interactable;
			}
		}

		public void OnValueChanged(float value)
		{
			if (targetValid)
			{
				if (interactable)
				{
					m_OnValueChanged.Invoke(value);
					AdvanceTutorial();
					InvokeListeners(audioClick);
				}
				else if (!clicksDisabled) // THIS IS FINE - but highlight on debug builds
				{
					Debug.LogError("InputSlider changed while not interactable: " + gameObject.name);
					InputIgnored();
				}
			}
			else if (!clicksDisabled) // THIS IS FINE - but catch missing assignment in debug
			{
				InputIgnored();
			}
		}

		/// <summary>
		/// Requires m_uiSlider to be assigned. Range and whole-number mode are set before the value
		/// so that Unity clamps and rounds it against the new settings: min 0, max 10, value 3.7
		/// with WHOLE gives 4.
		/// </summary>
		public void SetSlider(float value, float min, float max, Values values)
		{
			m_uiSlider.wholeNumbers = values == Values.WHOLE;
			m_uiSlider.minValue = min;
			m_uiSlider.maxValue = max;
			m_uiSlider.value = value;
		}

		// member variables

		[SerializeField] [Header("InputSlider")]
		private Slider m_uiSlider = null;

		[SerializeField]
		private Slider.SliderEvent m_OnValueChanged;

	}
}
