/*
 * Adapts a Unity Button to InputBase. The button's own interactable state seeds the target flag,
 * and SetInteractable writes the effective state back. OnClick runs the serialized m_OnClick
 * event, advances the tutorial and notifies listeners with the click sound, but only when the
 * input is interactable. Otherwise it plays the disabled sound unless clicks are globally
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuareVia
{
	public class InputButton : InputBase
	{
		// public functions

		public Button uiButton
		{
			get { return m_uiButton; }
		}

		// protected functions

		protected override void Awake()
		{
			if (!targetValid)
			{
				Debug.LogError("InputButton target missing: " + gameObject.name);
			}

			base.Awake();
		}

		protected override bool targetValid
		{
			get { return m_uiButton != null; }
		}

		protected override bool initialInteractable
		{
			get { return targetValid ? m_uiButton.interactable : false; }
		}

		protected override void SetInteractable()
		{
			if (targetValid)
			{
				// m_alwaysClickable keeps the Button clickable while the input is blocked, so such
				// clicks reach OnClick and take the ignored branch there.
				m_uiButton.interactable = interactable || m_alwaysClickable;
			}
		}

		// public member functions

		public void OnClick()
		{
			if (targetValid)
			{
				if (interactable)
				{
					m_OnClick.Invoke();
					AdvanceTutorial();
					InvokeListeners(audioClick);
				}
				else if (!clicksDisabled) // THIS IS FINE - but highlight on debug builds
				{
					Debug.LogError("InputButton clicked while not interactable: " + gameObject.name);
					InputIgnored();
				}
			}
			else if (!clicksDisabled) // THIS IS FINE - but catch missing assignment in debug
			{
				InputIgnored();
			}
		}

		// member variables

		[SerializeField] [Header("InputButton")]
		private Button m_uiButton = null;

		[SerializeField]
		private bool m_alwaysClickable = false;

		[SerializeField]
		private Button.ButtonClickedEvent m_OnClick;
	}
}
