using UnityEngine;
using UnityEngine.Events;

namespace QuareVia
{
	/// <summary>
	/// Reports one single-finger swipe: the finger must lift within m_maxSwipeTime seconds and
	/// travel more than m_minSwipeLength pixels. The result stays readable until Reset.
	/// </summary>
	public class InputSwipe : InputBase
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

		public bool swiped
		{
			get { return m_swiped; }
		}

		public float angle
		{
			get { return m_swipeAngle; }
		}

		public Direction direction
		{
			get
			{
				if (!m_swiped)
				{
					return Direction.NONE;
				}

				// Four 90° sectors centred on the axes. Atan2 gives (-180, 180], so angles above
				// 135 and those at or below -135 both map to L.
				if (m_fourDirection)
				{
					if (angle > 135.0f)
					{
						return Direction.L;
					}
					else if (angle > 45.0f)
					{
						return Direction.U;
					}
					else if (angle > -45.0f)
					{
						return Direction.R;
					}
					else if (angle > -135.0f)
					{
						return Direction.D;
					}
					else
					{
						return Direction.L;
					}
				}
				else
				{
					// Eight 45° sectors, each centred on a multiple of 45. For example, 30° gives
					// UR and 20° gives R.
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
		}

		// protected functions

		protected override bool targetValid
		{
			get { return true; }
		}

		protected override bool initialInteractable
		{
			get { return m_interactible; }
		}

		protected override void SetInteractable()
		{
			m_interactible = interactable;
		}

		// public member functions

		public void Reset()
		{
			// m_swiped stays true after a swipe, so direction keeps reporting that swipe until
			// Reset.
			m_swiped = false;
			m_swipeAngle = 0.0f;
		}

		void Update()
		{
			// No changes if no touch
			if (Input.touchCount <= 0)
			{
				return;
			}

			// Only the most recent Began finger is tracked. A later finger overwrites m_fingerId,
			// so the earlier finger's release is ignored.
			foreach (Touch touch in Input.touches)
			{
				// Start tracking finger
				if (touch.phase == TouchPhase.Began)
				{
					m_fingerId = touch.fingerId;
					m_fingerStartTime = Time.time;
					m_fingerStartPos = touch.position;
				}
				// Stop tracking finger
				else if (touch.phase == TouchPhase.Canceled)
				{
					m_fingerId = -1;
				}
				// Check for swipe
				else if (touch.phase == TouchPhase.Ended)
				{
					if (touch.fingerId == m_fingerId)
					{
						float swipeTime = Time.time - m_fingerStartTime;
						Vector2 swipe = touch.position - m_fingerStartPos;
						float swipeLength = swipe.magnitude;

						// Both limits are strict: a swipe of exactly the minimum length or the
						// maximum time does not count.
						if (swipeTime < m_maxSwipeTime && swipeLength > m_minSwipeLength)
						{
							if (interactable)
							{
								m_swiped = true;
								// 0° is right and 90° is up, because touch y grows upward on
								// screen.
								m_swipeAngle = Mathf.Atan2(swipe.y, swipe.x) * Mathf.Rad2Deg;
								TriggerDone(m_audioSwipe);
							}
							else if (!clicksDisabled) // THIS IS FINE - but highlight on debug builds
							{
								InputIgnored();
							}
						}

						// The finger is dropped whether or not it counted, so one touch gives at
						// most one swipe.
						m_fingerId = -1;
					}
				}
			}
		}

		void TriggerDone(AudioClip sound)
		{
			if (interactable)
			{
				AdvanceTutorial();
				InvokeListeners(sound);
			}
		}

		// member variables

		[SerializeField] [Header("InputSwipePad")]
		private bool m_interactible = false;	/// Whether this input is currently receiving touches. This is done instead of "interactible" to support pointer events.

		[SerializeField]
		private AudioClip m_audioSwipe;			/// Optional sound clip to play when this input is swiped.

		[SerializeField]
		private float m_minSwipeLength = 50.0f;	// Minimum distance the finger has to travel on the screen.

		[SerializeField]
		private float m_maxSwipeTime = 0.5f;	/// Maximum amount of time taken to travel the minimum distance.

		[SerializeField]
		private bool m_fourDirection = false;

		// member variables

		private bool m_swiped;					/// Whether a swipe has happened.
		private float m_swipeAngle;				/// Angle of the swipe in degrees.

		private int m_fingerId = -1;			/// Finger index to check for swipes.
		private Vector2 m_fingerStartPos = Vector2.zero;
		private float m_fingerStartTime = 0.0f;
	}
}
