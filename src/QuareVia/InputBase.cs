/*
 * Base class for UI inputs that combines each input's target interactable flag with two global
 * overrides: a nesting click-disable counter and a tutorial mode. Initialize runs on Awake or on
 * first property access. It registers each valid input in a static list, which OnDestroy leaves
 * again. The static toggles walk that list and call the subclass SetInteractable, which pushes the
 * effective state to its widget. Subclasses report accepted input through AdvanceTutorial and
 * InvokeListeners, which raise the static events and route sounds through the delegate given to
 * SetSoundPlayback. Rejected input plays the disabled sound through InputIgnored.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

namespace QuareVia
{
	public abstract class InputBase : MonoBehaviour
	{
		// delegates

		public delegate void InputPlaySound(AudioClip sound);
		public delegate void InputReceived(InputBase input);

		// events

		public static event InputReceived s_tutorialListeners;
		public static event InputReceived s_inputListeners;

		// static member variables

		private static InputPlaySound s_playSound			= null;						/// Delegate for playing UI input sounds.
		private static List<InputBase> s_inputs				= new List<InputBase>();	/// All UI inputs registered with the system.
		private static bool s_tutorialActive				= false;					/// Whether UI is running a tutorial or not.

		/// <summary>
		/// Nesting counter: two DisableClicks calls need two EnableClicks calls, and inputs are
		/// refreshed only on the 0→1 and 1→0 transitions.
		/// </summary>
		public static int s_disableClicks					= 0;						/// Global toggle to disable UI inputs.

		// properties

		public bool interactable
		{
			// Precedence: any click-disable wins, then tutorial mode requires both no tutorial
			// disable and the target flag, else the target flag alone.
			get
			{
				Initialize();

				if (clicksDisabled)
				{
					return false;
				}
				else if (s_tutorialActive)
				{
					return !m_tutorialDisable && m_targetInteractable;
				}

				return m_targetInteractable;
			}
		}

		public bool targetInteractable
		{
			get
			{
				Initialize();
				return m_targetInteractable;
			}

			set
			{
				Initialize();

				// Ignored for inputs without a valid target, and SetInteractable runs only on an
				// actual change.
				if (targetValid && m_targetInteractable != value)
				{
					m_targetInteractable = value;
					SetInteractable();
				}
			}
		}

		public bool tutorialExempt
		{
			get { return m_tutorialExempt; }

			set
			{
				// Outside a tutorial the new value is only stored and takes effect at the next
				// ActivateTutorial; during one it is applied at once.
				if (value != m_tutorialExempt)
				{
					m_tutorialExempt = value;

					if (s_tutorialActive)
					{
						Initialize();
						m_tutorialDisable = !m_tutorialExempt;
						SetInteractable();
					}
				}
			}
		}

		protected static bool clicksDisabled
		{
			get { return s_disableClicks > 0; }
		}

		protected bool tutorialDisable
		{
			get { return m_tutorialDisable; }
		}

		protected abstract bool targetValid { get; }

		protected abstract bool initialInteractable { get; }

		protected AudioClip audioClick
		{
			get { return m_audioClick; }
		}

		// serialized member variables

		[SerializeField] [Header("InputBase")]
		private AudioClip m_audioClick = null;

		[SerializeField]
		private AudioClip m_audioDisabled = null;

		[SerializeField]
		private bool m_tutorialExempt = false;	/// Whether this input can be interacted with during a tutorial or not.

		// member variables

		private bool m_initialized;				/// Whether Awake has been called or not.
		private bool m_targetInteractable;		/// Whether the UI object should (planned) be interactable or not.
		private bool m_tutorialDisable;			/// Whether the UI object is disabled by tutorial mode or not.

		// member functions

		protected virtual void Awake()
		{
			Initialize();
		}

		protected abstract void SetInteractable();

		void OnDestroy()
		{
			// Logs an error when a valid-target input is missing from s_inputs.
			if (targetValid || s_inputs.Contains(this))
			{
				int index = s_inputs.IndexOf(this);

				if (index >= 0)
				{
					s_inputs.RemoveAt(index);
				}
				else
				{
					Debug.LogError("Input never registered: " + gameObject.name);
				}
			}
		}

		public static void SetSoundPlayback(InputPlaySound playSound)
		{
			s_playSound = playSound;
		}

		public static void PlaySound(AudioClip click)
		{
			// A null clip is silently skipped; a missing delegate is reported only when there was
			// a clip to play.
			if (s_playSound != null && click != null)
			{
				s_playSound(click);
			}
			else if (click != null)
			{
				Debug.LogError("Input sound method missing");
			}
		}

		public static void DisableClicks()
		{
			if (++s_disableClicks == 1)
			{
				foreach (InputBase input in s_inputs)
				{
					input.SetInteractable();
				}
			}
		}

		public static void EnableClicks()
		{
			// Extra EnableClicks calls clamp the counter at zero and warn instead of going
			// negative.
			if (s_disableClicks <= 0)
			{
				s_disableClicks = 0;
				Debug.LogWarning("Input disable underflow");
			}
			else if (--s_disableClicks == 0)
			{
				foreach (InputBase input in s_inputs)
				{
					input.SetInteractable();
				}
			}
		}

		public static void ActivateTutorial()
		{
			if (!s_tutorialActive)
			{
				s_tutorialActive = true;

				foreach (InputBase input in s_inputs)
				{
					input.Initialize();

					// Inputs that are exempt or lack a target keep their state.
					if (input.targetValid && !input.m_tutorialExempt)
					{
						input.m_tutorialDisable = true;
						input.SetInteractable();
					}
				}
			}
			else
			{
				Debug.LogError("Input tutorial already active");
			}
		}

		public static void EnableTutorialInput(InputBase input)
		{
			if (s_tutorialActive)
			{
				if (input != null)
				{
					// Re-enables a single non-exempt input during a tutorial, so it can be clicked
					// while the others stay blocked.
					if (input.targetValid && !input.m_tutorialExempt)
					{
						input.m_tutorialDisable = false;
						input.SetInteractable();
					}
				}
				else
				{
					Debug.LogError("Input tutorial enable empty");
				}
			}
			else
			{
				Debug.LogError("Input tutorial enable not active");
			}
		}

		public static RectTransform GetTutorialTransform(InputBase input)
		{
			if (s_tutorialActive)
			{
				if (input != null)
				{
					// Returns the input's RectTransform, or null with an error when there is no
					// tutorial, no input or no RectTransform.
					RectTransform transform = input.gameObject.GetComponent<RectTransform>();

					if (transform == null)
					{
						Debug.LogError("Input tutorial transform null: " + input.name);
					}

					return transform;
				}
				else
				{
					Debug.LogError("Input tutorial transform empty");
				}
			}
			else
			{
				Debug.LogError("Input tutorial transform not active");
			}

			return null;
		}

		public static void DeactivateTutorial()
		{
			if (s_tutorialActive)
			{
				foreach (InputBase input in s_inputs)
				{
					if (input.targetValid && !input.m_tutorialExempt)
					{
						input.m_tutorialDisable = false;
						input.SetInteractable();
					}
				}

				// The flag is cleared only after the loop. While the loop runs, interactable still
				// takes the tutorial branch, which now reduces to the target flag.
				s_tutorialActive = false;
			}
			else
			{
				Debug.LogError("Input tutorial already inactive");
			}
		}

		protected void AdvanceTutorial()
		{
			// Tutorial listeners are skipped while clicks are disabled; the general input
			// listeners below fire regardless.
			if (!clicksDisabled && s_tutorialListeners != null)
			{
				s_tutorialListeners(this);
			}
		}

		protected void InvokeListeners(AudioClip click)
		{
			if (s_inputListeners != null)
			{
				s_inputListeners(this);
			}

			PlaySound(click);
		}

		protected void InputIgnored()
		{
			PlaySound(m_audioDisabled);
		}

		void Initialize()
		{
			if (!m_initialized)
			{
				// An input created while a tutorial is already active starts tutorial-disabled
				// unless it is exempt.
				m_tutorialDisable = s_tutorialActive && !m_tutorialExempt;

				if (targetValid)
				{
					if (!s_inputs.Contains(this))
					{
						// The target flag is seeded once from the widget's own state; an invalid
						// target is forced to false.
						m_targetInteractable = initialInteractable;
						s_inputs.Add(this);
					}
					else
					{
						Debug.LogError("Input already registered: " + gameObject.name);
					}
				}
				else
				{
					m_targetInteractable = false;
				}

				m_initialized = true;
				// m_initialized is set first because SetInteractable reads interactable, which
				// calls Initialize again; the flag makes that nested call return at once.
				SetInteractable();
			}
		}
	}
}
