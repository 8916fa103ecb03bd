namespace QuareVia
{
	using UnityEngine;
	using UnityEngine.UI;

	// Control input with a text entry field; must include OnChange(string) function
	public class InputTextEdit : InputBase
	{
		// Local system
		[Header("InputButton")]

		// Target to enabled and disable
		[SerializeField] private InputField m_uiInputField = null;

		// Editing audio
		[SerializeField] private AudioClip m_audioChange = null;

		// Events
		[SerializeField] private InputField.OnChangeEvent m_OnChange = null;
		[SerializeField] private InputField.SubmitEvent m_OnSubmit = null;

		// Best effort for Android's issue with copy events
		private string m_androidBackup;		// If change occurrs with empty string store last good value for submit use
		/// <summary>
		/// Holds the value forwarded by the last change, after any backup substitution, so a
		/// restored backup also counts as a good change.
		/// </summary>
		private string m_androidLast;		// Store last valid value for comparison of only one good change event

		public InputField uiInputField
		{
			get
			{
				return m_uiInputField;
			}
		}

		protected override void Awake()
		{
			if (!targetValid)
			{
				Debug.LogError("InputTextEdit target missing: " + gameObject.name);
			}

			base.Awake();
		}

		protected override bool targetValid
		{
			get
			{
				return m_uiInputField != null;
			}
		}

		protected override bool initialInteractable
		{
			get
			{
				return targetValid ? m_uiInputField.interactable : false;
			}
		}

		protected override void SetInteractable()
		{
			if (targetValid)
			{
				m_uiInputField.interactable = interactable;
			}
		}

		// Input field callback
		public void OnChange(string value)
		{
			if (targetValid)
			{
				if (interactable)
				{
					// Best effort for Android's issue with copy
					if (!string.IsNullOrEmpty(value))
					{
						// Save good data as possible backup
						m_androidBackup = value;
					}
					else if (!string.IsNullOrEmpty(m_androidLast))
					{
						// No data on change; if last change was good then assume issue (but don't update field - it will reflect clipboard copy)
						value = m_androidBackup;
					}
					else
					{
						// Previous change empty so continue just to clear backup
						m_androidBackup = string.Empty;
					}
					// Recorded after substitution, so repeated empty changes keep forwarding the
					// backup until a submit clears it or a non-empty value arrives.
					m_androidLast = value;

					if (m_OnChange != null)
					{
						m_OnChange.Invoke(value);
						// Change audio and listeners fire only when an OnChange event is assigned.
						InvokeListeners(m_audioChange);
					}
				}
				else if (!clicksDisabled)
				{
					Debug.LogError("InputTextEdit change while not interactable: " + gameObject.name);
					InputIgnored();
				}
			}
			else if (!clicksDisabled)
			{
				InputIgnored();
			}
		}

		// Input field callback
		public void OnSubmit(string value)
		{
			if (targetValid)
			{
				if (interactable)
				{
					// Best effort for Android's issue with copy (which inputs empty string on copy)
					if (!string.IsNullOrEmpty(value))
					{
						// Good data; nothing to restore
					}
					else if (!string.IsNullOrEmpty(m_androidBackup))
					{
						// Clear of field data; use backup data if exists and update to reflect backup field data
						value = m_androidBackup;
						// Writes the backup into the field so the displayed text matches what gets
						// submitted.
						m_uiInputField.text = value;
					}
					else
					{
						// No backup data as good
					}
					// Cleared after every interactable submit, so an empty submit after this one
					// passes through as empty.
					m_androidBackup = string.Empty;

					m_OnSubmit.Invoke(value);
					// The tutorial advances only on a non-empty value, including a restored
					// backup.
					if (!string.IsNullOrEmpty(value))
					{
						AdvanceTutorial();
					}
					InvokeListeners(audioClick);
				}
				else if (!clicksDisabled)
				{
					Debug.LogError("InputTextEdit submit while not interactable: " + gameObject.name);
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
