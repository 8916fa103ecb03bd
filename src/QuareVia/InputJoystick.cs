using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace QuareVia
{
	/// <summary>
	/// On-screen joystick driven by pointer events. It reports angle, dead-zone-calibrated
	/// magnitude and an 8-way direction while pressed.
	/// </summary>
	public class InputJoystick : InputBase
	{
		// public enum

		public enum Direction
		{
			NONE,
			UL, U, UR,
			L,	C,	R,
			DL,	D, DR
		}

		// public functions

		public bool useLog
		{
			set { m_useLog = value; }
			get { return m_useLog; }
		}

		public bool inBox
		{
			get { return m_in; }
		}

		public bool inUse
		{
			// Requires a press outside the dead zone, since the magnitude is zeroed inside it.
			get { return m_down && m_magnitude > 0.0f; }
		}

		public float angle
		{
			get { return m_angle; }
		}

		public float magnitude
		{
			get { return m_useLog ? m_log : m_magnitude; }
		}

		public Direction direction
		{
			get
			{
				if (!inUse)
				{
					return Direction.NONE;
				}

				// Atan2 degrees run from -180 to 180 with 0 to the right and y up. Each direction
				// spans 45 degrees, and both ends around 180 map to L.
				if (angle > 157.5f)
				{
					return Direction.L;
				}
				else if (angle > 112.5f)
				{
					return Direction.UL;
				}
				else if (angle > 67.5f)
				{
					return Direction.U;
				}
				else if (angle > 22.5f)
				{
					return Direction.UR;
				}
				else if (angle > -22.5f)
				{
					return Direction.R;
				}
				else if (angle > -67.5f)
				{
					return Direction.DR;
				}
				else if (angle > -112.5f)
				{
					return Direction.D;
				}
				else if (angle > -157.5f)
				{
					return Direction.DL;
				}
				else
				{
					return Direction.L;
				}
			}
		}

		// protected functions

		protected override bool targetValid
		{
			get { return m_canvas != null && m_uiRect != null; }
		}

		protected override bool initialInteractable
		{
			get { return m_interactible; }
		}

		protected override void SetInteractable()
		{
			// The effective state is written back so the serialized flag tracks it. Losing
			// interactability drops any touch in progress, so a stale press cannot keep the
			// joystick in use.
			m_interactible = interactable;

			if (!interactable)
			{
				m_in = m_down = false;
				m_angle = m_magnitude = m_log = 0.0f;
			}
		}

		// public member functions

		public void EnterEvent(BaseEventData data)
		{
			if (TriggerEvent("enter", data))
			{
				m_in = true;
				// Moves only update while pressed, so entering matters only when a press drags
				// back in.
				TriggerMove(data as PointerEventData);
				TriggerDone(m_audioEnter);
			}
		}

		public void DownEvent(BaseEventData data)
		{
			if (TriggerEvent("down", data))
			{
				m_down = true;
				TriggerMove(data as PointerEventData);
				TriggerDone(m_audioDown);
			}
		}

		public void MoveEvent(BaseEventData data)
		{
			if (TriggerEvent("move", data))
			{
				TriggerMove(data as PointerEventData);
				TriggerDone(m_audioMove);
			}
		}

		public void UpEvent(BaseEventData data)
		{
			if (TriggerEvent("up", data))
			{
				// Release keeps m_in, since the pointer may still be over the joystick.
				m_down = false;
				m_angle = m_magnitude = m_log = 0.0f;
				TriggerDone(m_audioUp);
			}
		}

		public void ExitEvent(BaseEventData data)
		{
			if (TriggerEvent("exit", data))
			{
				m_in = false;
				m_angle = m_magnitude = m_log = 0.0f;
				TriggerDone(m_audioExit);
			}
		}

		public void ResetEvent()
		{
			m_in = m_down = false;
			m_angle = m_magnitude = m_log = 0.0f;
		}

		/// <summary>
		/// Only pointer events are accepted. While clicks are globally disabled, ignored input
		/// plays no sound.
		/// </summary>
		private bool TriggerEvent(string type, BaseEventData data)
		{
			if (interactable)
			{
				if (data is PointerEventData)
				{
					return true;
				}
				else
				{
					Debug.LogError("InputJoystick " + type + " data not pointer: " + gameObject.name + " " + (data != null ? data.GetType().ToString() : "<null>"));
					InputIgnored();
				}
			}
			else if (!clicksDisabled) // THIS IS FINE - but highlight on debug builds
			{
				InputIgnored();
			}

			return false;
		}

		public void TriggerMove(PointerEventData pointer)
		{
			// NOTE: There has got to be at least a press/click on the joystick to take in account the move event triggers
			if (m_down)
			{
				Vector2 joystickPosition = gameObject.transform.position;
				// The radius is half the rect width in local units. It is converted to screen
				// pixels by the canvas scale factor when there is a press camera, and by the lossy
				// scale otherwise.
				float radius = m_uiRect.rect.width * 0.5f;

				if (pointer.pressEventCamera)
				{
					joystickPosition = RectTransformUtility.WorldToScreenPoint(pointer.pressEventCamera, joystickPosition);
					radius *= m_canvas.scaleFactor;
				}
				else
				{
					radius *= m_uiRect.lossyScale.x;
				}

				Vector2 touchToCenter = pointer.position - joystickPosition;
				// Distance in radii. A touch 75 px from center with a 100 px radius gives 0.75.
				m_magnitude = touchToCenter.magnitude / radius;

				if (m_magnitude > m_deadZone)
				{
					if (m_magnitude < m_fullZone)
					{
						// The band between the dead and full zones maps to 0..1. With dead 0.2 and
						// full 0.8, raw 0.65 gives 0.75.
						m_magnitude = (m_magnitude - m_deadZone) / (m_fullZone - m_deadZone);
					}
					else
					{
						m_magnitude = 1.0f;
					}

					// Log curve from 0 to 1 that rises slowly first. An input of 0.5 gives 1 -
					// log10(5.5), about 0.26.
					m_log = 1.0f - Mathf.Log10((1.0f - m_magnitude) * 9.0f + 1.0f);
					m_angle = Mathf.Atan2(touchToCenter.y, touchToCenter.x) * Mathf.Rad2Deg;
				}
				else
				{
					m_magnitude = m_log = m_angle = 0.0f;
				}
			}
		}

		/// <summary>
		/// Tutorial and input listeners are notified only while interactable.
		/// </summary>
		void TriggerDone(AudioClip sound)
		{
			if (interactable)
			{
				AdvanceTutorial();
				InvokeListeners(sound);
			}
		}

		// member variables

		[SerializeField] [Header("InputJoystick")]
		private bool m_interactible = false;	/// Whether this input is currently receiving touches. This is done instead of "interactible" to support pointer events.

		[SerializeField]
		private Canvas m_canvas = null;			/// Canvas this UI object is registered to for screen coordinate transformation.

		[SerializeField]
		private RectTransform m_uiRect = null;	/// UI object used as the touch target to transform input touches to joystick motion.

		[SerializeField]
		private AudioClip m_audioEnter;			/// Optional sound clip to play when this input is entered.
		[SerializeField]
		private AudioClip m_audioDown;			/// Optional sound clip to play when this input is pressed down.
		[SerializeField]
		private AudioClip m_audioMove;			/// Optional sound clip to play when this input is moving pressed.
		[SerializeField]
		private AudioClip m_audioUp;			/// Optional sound clip to play when this input is released.
		[SerializeField]
		private AudioClip m_audioExit;			/// Optional sound clip to play when this input is exited.

		[SerializeField]
		private float m_deadZone;				/// Radial distance from joystick center that does not register in input.

		[SerializeField]
		private float m_fullZone;				/// Radial distance from joystick center where outer input registers as maximum. Distance between dead and full zones calibrates low/high input.

		[SerializeField]
		private float m_maxZone;				/// Radial distance from joystick center where outer input registers as inside input area.

		[SerializeField]
		private bool m_useLog = false;			/// Whether to calculate input magnitude with linear directions or decaying edges.

		// member variables

		private bool m_in;						/// Whether touch has entered the input rectangle.
		private bool m_down;					/// Whether touch is pressed down in the input rectangle.

		private float m_angle;					/// Angle of touch movement, applied only when down
		private float m_magnitude;				/// Distance of touch movement, applied only when down
		private float m_log;					/// Input distance calibrated against an attenuation curve, applied when down
	}
}
