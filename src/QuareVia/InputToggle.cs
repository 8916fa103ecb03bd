/*
 * Wraps a UI Toggle so that its value changes reach the serialized event only while the control is
 * interactable. When the change goes through, it also calls AdvanceTutorial and hands the click
 * clip to InvokeListeners. Changes that arrive while not interactable are logged and reported
 * through InputIgnored, unless clicks or the tutorial have disabled input.
 */
namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Control input with a toggle; must include OnValueChanged(bool) function
	public class InputToggle : InputBase
	{
		// Local system
		[SerializeField]
		[Header("InputToggle")]

		// Target to enabled and disable
		private Toggle m_uiToggle = null;

		// Events
		[SerializeField] private Toggle.ToggleEvent m_OnValueChanged = null;

		protected override void Awake()
		{
			if (!targetValid)
			{
				Debug.LogError("InputToggle target missing: " + gameObject.name);
			}

			base.Awake();
		}

		protected override bool targetValid
		{
			get
			{
				return m_uiToggle != null;
			}
		}

		protected override bool initialInteractable
		{
			get
			{
				return targetValid ? m_uiToggle.interactable : false;
			}
		}

		protected override void SetInteractable()
		{
			if (targetValid)
			{
				m_uiToggle.interactable = interactable;
			}
		}

		// Set value
		public void SetToggle(bool isOn)
		{
			m_uiToggle.isOn = isOn;
		}

		// Input field callback
		public void OnValueChanged(bool value)
		{
			if (targetValid)
			{
				if (interactable)
				{
					// Passing the event comes before AdvanceTutorial and InvokeListeners, so
					// listeners see the new value first. A missing event reference is not checked
					// here.
					m_OnValueChanged.Invoke(value);
					AdvanceTutorial();
					InvokeListeners(audioClick);
				}
				else if (!clicksDisabled && !tutorialDisable)
				{
					Debug.LogError("InputToggle changed while not interactable: " + gameObject.name);
					InputIgnored();
				}
			}
			else if (!clicksDisabled)
			{
				InputIgnored();
			}
		}
	}
}
