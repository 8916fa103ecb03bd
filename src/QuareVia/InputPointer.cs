using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace QuareVia
{
	/// <summary>
	/// Per-event flags for which pointer events may advance a tutorial; all default to false.
	/// </summary>
	[System.Serializable]
	public struct InputPointerAdvance
	{
		public bool clickEvent	{ get { return m_clickEvent; } }	/// Whether to advance tutorial on click events.
		public bool enterEvent	{ get { return m_enterEvent; } }	/// Whether to advance tutorial on enter events.
		public bool downEvent	{ get { return m_downEvent; } }		/// Whether to advance tutorial on down events.
		public bool upEvent		{ get { return m_upEvent; } }		/// Whether to advance tutorial on up events.
		public bool exitEvent	{ get { return m_exitEvent; } }		/// Whether to advance tutorial on exit events.

		[SerializeField]
		private bool m_clickEvent;	/// Whether to advance tutorial on click events.

		[SerializeField]
		private bool m_enterEvent;	/// Whether to advance tutorial on enter events.

		[SerializeField]
		private bool m_downEvent;	/// Whether to advance tutorial on down events.

		[SerializeField]
		private bool m_upEvent;		/// Whether to advance tutorial on up events.

		[SerializeField]
		private bool m_exitEvent;	/// Whether to advance tutorial on exit events.
	}

	public class InputPointer : InputBase
	{
		// public functions

		public Button uiButton
		{
			get { return m_uiButton; }
		}

		// protected functions

		protected override bool targetValid
		{
			// Always valid because the button is optional and the event triggers do the work.
			get { return true; }
		}

		protected override bool initialInteractable
		{
			// With no button assigned, the input starts interactable.
			get { return m_uiButton != null ? m_uiButton.interactable : true; }
		}

		protected override void SetInteractable()
		{
			if (m_uiButton != null)
			{
				m_uiButton.interactable = interactable;
			}

			// If the input is disabled between a down and an up, a synthetic up is sent with the
			// stored down data. ForceEvent is used because TriggerEvent would drop it now that the
			// input is not interactable. It passes no tutorial advance, and clearing the data
			// stops a second forced up.
			if (!interactable && m_upEvent != null && m_lastDownData != null)
			{
				ForceEvent("up", m_upEvent, m_lastDownData, m_audioUp, false);
				m_lastDownData = null;
			}
		}

		// public member functions

		public void ClickEvent(BaseEventData data)
		{
			TriggerEvent("click", m_clickEvent, data, audioClick, m_tutorialAdvance.clickEvent);
		}

		public void EnterEvent(BaseEventData data)
		{
			TriggerEvent("enter", m_enterEvent, data, m_audioEnter, m_tutorialAdvance.enterEvent);
		}

		public void DownEvent(BaseEventData data)
		{
			// Stored before the interactable check, so a down that is ignored is still remembered
			// as an open press.
			m_lastDownData = data;
			TriggerEvent("down", m_downEvent, data, m_audioDown, m_tutorialAdvance.downEvent);
		}

		public void UpEvent(BaseEventData data)
		{
			// Cleared before dispatch, so an ignored up still closes the press and no later forced
			// up is sent.
			m_lastDownData = null;
			TriggerEvent("up", m_upEvent, data, m_audioUp, m_tutorialAdvance.upEvent);
		}

		public void ExitEvent(BaseEventData data)
		{
			TriggerEvent("exit", m_exitEvent, data, m_audioExit, m_tutorialAdvance.exitEvent);
		}

		// private member functions

		void TriggerEvent(string type, EventTrigger.TriggerEvent trigger, BaseEventData data, AudioClip sound, bool advance)
		{
			if (interactable)
			{
				ForceEvent(type, trigger, data, sound, advance);
			}
			else if (!clicksDisabled) // THIS IS FINE - but highlight on debug builds
			{
				InputIgnored();
			}
		}

		/// <summary>
		/// Skips the interactable check. It accepts only PointerEventData. A trigger with no
		/// persistent (inspector-assigned) listeners counts as unhandled, even if listeners were
		/// added at runtime.
		/// </summary>
		void ForceEvent(string type, EventTrigger.TriggerEvent trigger, BaseEventData data, AudioClip sound, bool advance)
		{
			if (data is PointerEventData)
			{
				if (trigger.GetPersistentEventCount() > 0)
				{
					trigger.Invoke(data);

					if (advance)
					{
						AdvanceTutorial();
					}

					InvokeListeners(sound);
				}
				else
				{
					Debug.LogError("InputPointer " + type + " unhandled: " + gameObject.name);
					InputIgnored();
				}
			}
			else
			{
				Debug.LogError("InputPointer " + type + " data not pointer: " + gameObject.name + " " + (data != null ? data.GetType().ToString() : "<null>"));
				InputIgnored();
			}
		}

		// member variables

		[SerializeField] [Header("InputPointer")]
		private Button m_uiButton = null;						/// Optional button to receive input and disable during tutorials.

		[SerializeField]
		private AudioClip m_audioEnter;							/// Optional sound clip to play when this input is entered.
		[SerializeField]
		private AudioClip m_audioDown;							/// Optional sound clip to play when this input is pressed down.
		[SerializeField]
		private AudioClip m_audioUp;							/// Optional sound clip to play when this input is released.
		[SerializeField]
		private AudioClip m_audioExit;							/// Optional sound clip to play when this input is exited.

		[SerializeField]
		private InputPointerAdvance m_tutorialAdvance;			/// Options for which events can advance a tutorial sequence.

		[SerializeField]
		private EventTrigger.TriggerEvent m_clickEvent;			/// Click action to peform if this input is turned on.
		[SerializeField]
		private EventTrigger.TriggerEvent m_enterEvent;			/// Enter action to perform if this input is turned on.
		[SerializeField]
		private EventTrigger.TriggerEvent m_downEvent;			/// Down action to perform if this input is turned on.
		[SerializeField]
		private EventTrigger.TriggerEvent m_upEvent;			/// Up action to perform if this input is turned on.
		[SerializeField]
		private EventTrigger.TriggerEvent m_exitEvent;			/// Exit action to perform if this input is turned on.

		private BaseEventData m_lastDownData = null;			/// Last valid down handler callback data.
	}
}
