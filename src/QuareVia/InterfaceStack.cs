/*
 * Keeps one persistent manager for two stacks: scene names and overlay popups. A scene request
 * (push, replace or pop) sets a mode and then runs a state machine in Update. The screen fades to
 * opaque and the stack is adjusted. The old scene model is shut down and the next scene loads
 * asynchronously. The machine then waits until the new scene calls SceneLoaded, and fades back in.
 * Clicks are disabled from StartTransition until EndTransition, and new scene requests are
 * rejected while a mode is set. Overlays push and pop synchronously: only the top one is shown,
 * and each change is reported to an optional handler.
 */
namespace QuareVia
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using UnityEngine.UI;

	// Single stack of interface scenes and popups
	public class InterfaceStack : MonoBehaviour
	{
		// External callbacks
		public delegate void AppQuitHandler();
		/// <summary>
		/// Depth is the overlay stack count at the moment of the report, so it depends on whether
		/// the push or pop has happened yet.
		/// </summary>
		public delegate void OverlayHandler(OverlayInterface overlay, OverlayState state, int depth);

		// Overlay interaction
		public enum OverlayState
		{
			PUSH,
			POP,
			HIDE,
			SHOW
		}

		// Primary data
		private static InterfaceStack s_instance;
		/// <summary>
		/// Holds scene names with the current scene on top. PUSH and REPLACE add names in
		/// SceneLoaded, while REPLACE and POP remove names at LOAD_START.
		/// </summary>
		private Stack<string> m_sceneStack = new Stack<string>();
		private Stack<OverlayInterface> m_overlayStack = new Stack<OverlayInterface>();
		private AppQuitHandler m_appQuitHandler;
		private OverlayHandler m_overlayHandler;

		// Scene operation
		public enum StackMode
		{
			NONE,
			PUSH,
			POP,
			REPLACE
		}

		// Loading process
		private enum Transition
		{
			NONE,
			FADE_OUT,
			LOAD_START,
			LOADING,
			FADE_IN
		}

		// Overlays
		[Header("Overlays")]
		[SerializeField] private LoadingModel m_loadingModel = null;

		// Transition system
		[Header ("Transitions")]
		[SerializeField] private Image m_transitionImage = null;
		/// <summary>
		/// Measured in seconds. A zero value makes each step infinite for a positive frame time, so
		/// the fade finishes on its first frame.
		/// </summary>
		[SerializeField] private float m_fadeDuration = 0f;
		private SceneModel m_sceneModel;
		/// <summary>
		/// NONE means idle. Any other value marks a transition in progress and blocks further scene
		/// requests and DisableFade.
		/// </summary>
		private StackMode m_mode;
		/// <summary>
		/// Unlike m_mode, this is not reset by EndTransition. It still reports the last kind of
		/// scene change after the transition ends.
		/// </summary>
		private StackMode m_lastMode;
		private Transition m_transition;
		private string m_nextScene;
		/// <summary>
		/// When set, the fade steps finish immediately and the transition image is kept inactive.
		/// </summary>
		private bool m_fadeDisable;

		// Local
		private float m_fadeTime;

		public static bool initialized
		{
			get
			{
				return s_instance != null;
			}
		}

		public static InterfaceStack instance
		{
			get
			{
				return s_instance;
			}
		}

		public static bool inTransition
		{
			get
			{
				return s_instance != null && s_instance.m_mode != StackMode.NONE;
			}
		}

		public static StackMode lastSceneMode
		{
			get
			{
				return s_instance != null ? s_instance.m_lastMode : StackMode.NONE;
			}
		}

		public static int overlayCount
		{
			get
			{
				return s_instance != null ? s_instance.m_overlayStack.Count : 0;
			}
		}

		public static bool loadingInProgress
		{
			get
			{
				// The ternary binds looser than &&, so the result is false unless the instance
				// exists and a loading model is assigned.
				return initialized && s_instance.m_loadingModel != null ? s_instance.m_loadingModel.gameObject.activeSelf : false;
			}
		}

		private void Awake()
		{
			// Keeps this object alive across the single-scene loads started in Update. Without it,
			// the stacks and transition state would be destroyed mid-transition.
			DontDestroyOnLoad(this);
			s_instance = this;
		}

		private void Update()
		{
			if (!initialized)
			{
				return;
			}

			if (m_mode != StackMode.NONE)
			{
				// Animations too
				Color imageColor = m_transitionImage.color;

				// Check operation
				switch (m_transition)
				{
					case Transition.FADE_OUT:
						// The fade advances by frame time over duration. For example, with a 0.5
						// second duration at 60 frames per second, each frame adds about 0.033,
						// and the fade ends after roughly 30 frames.
						m_fadeTime += Time.deltaTime / m_fadeDuration;
						if (m_fadeDisable || m_fadeTime >= 1f)
						{
							imageColor.a = 1f;
							m_fadeTime = 0f;
							m_transition = Transition.LOAD_START;
						}
						else
						{
							imageColor.a = m_fadeTime;
						}
						
						m_transitionImage.color = imageColor;
						m_transitionImage.gameObject.SetActive(!m_fadeDisable);
						break;

					case Transition.LOAD_START:
						// Ensure loading disabled
						HideLoading();

						// Update stack for consistency (ugly internal edits)
						if (m_mode == StackMode.REPLACE || m_mode == StackMode.POP)
						{
							// Remove old scene
							if (m_sceneStack.Count > 0)
							{
								// For example, with the stack [A, B] and B on top, POP removes B
								// and the peek below picks A, giving [A]. REPLACE with C removes
								// B, and SceneLoaded later pushes C, giving [A, C].
								m_sceneStack.Pop();
							}

							// Replace scene only used to reset current scene, pop scene is dynamically stacked transient scene
							if (m_mode == StackMode.POP && !string.IsNullOrEmpty(m_nextScene))
							{
								Debug.LogError("Interface scene pop next scene unexpected: " + m_nextScene);
							}

							// Check if any previous scenes on the stack exist
							if (m_mode == StackMode.POP && m_sceneStack.Count > 0)
							{
								// The previous scene is only peeked, not popped, because
								// SceneLoaded skips pushing on POP. The stack therefore stays
								// consistent.
								m_nextScene = m_sceneStack.Peek();
							}
						}

						// Shutdown old scene
						if (m_sceneModel != null)
						{
							// The shutdown receives the mode and the target scene, which is null
							// when the stack has emptied and the app is about to quit.
							m_sceneModel.Shutdown(m_mode, m_nextScene);
							m_sceneModel = null;
						}

						// Check for non-empty as safety
						if (!string.IsNullOrEmpty(m_nextScene))
						{
							// Load new scene
							m_transition = Transition.LOADING;
							// The state stays at LOADING, which Update ignores, until the loaded
							// scene's model calls SceneLoaded.
							SceneManager.LoadSceneAsync(m_nextScene);
						}
						else
						{
							// Nothing on stack, quit app
							Debug.Log("Interface app quit");

							// Do not hook this up to main app; save game is called by main app not interface (integrity)
							if (m_appQuitHandler != null)
							{
								m_appQuitHandler();
							}

							// Clearing the instance makes initialized false, so Update and all the
							// static entry points stop acting.
							s_instance = null;
							Application.Quit();
						}
						break;

					case Transition.LOADING:
						// Waiting for new scene model to control...
						break;

					case Transition.FADE_IN:
						// Fading in takes the same number of frames as fading out, with alpha
						// falling from 1 to 0.
						m_fadeTime += Time.deltaTime / m_fadeDuration;
						if (m_fadeDisable || m_fadeTime >= 1f)
						{
							imageColor.a = 0f;
							m_transitionImage.color = imageColor;

							// Ensure off before end transition
							m_transitionImage.gameObject.SetActive(false);

							// The image is turned off before clicks are re-enabled, so no new
							// transition can start while it still covers the screen.
							EndTransition();
						}
						else
						{
							imageColor.a = 1f - m_fadeTime;
							m_transitionImage.color = imageColor;
						}
						break;

					default:
						Debug.LogError("Interface operation transition unexpected: " + m_transition);
						EndTransition();
						break;
				}
			}
		}

		public static void SetAppQuitHandler(AppQuitHandler handler)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			s_instance.m_appQuitHandler = handler;
		}

		public static void SetOverlayHandler(OverlayHandler handler)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			s_instance.m_overlayHandler = handler;
		}

		public static void DisableFade(bool disable)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			// The fade setting is read during every transition step, so it cannot change
			// mid-transition.
			if (s_instance.m_mode != StackMode.NONE)
			{
				Debug.LogError("InterfaceStack already transitioning");
				return;
			}

			s_instance.m_fadeDisable = disable;
		}

		public static void PushScene(string sceneName)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			if (s_instance.m_mode != StackMode.NONE)
			{
				Debug.LogError("InterfaceStack already transitioning");
				return;
			}

			if (string.IsNullOrEmpty(sceneName))
			{
				Debug.LogError("InterfaceStack push scene name empty");
				return;
			}

			s_instance.StartTransition(StackMode.PUSH, sceneName);
		}

		public static void ReplaceScene(string sceneName)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			if (s_instance.m_mode != StackMode.NONE)
			{
				Debug.LogError("InterfaceStack already transitioning");
				return;
			}

			if (string.IsNullOrEmpty(sceneName))
			{
				Debug.LogError("InterfaceStack replace scene name empty");
				return;
			}

			s_instance.StartTransition(StackMode.REPLACE, sceneName);
		}

		public static void PopScene()
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			if (s_instance.m_mode != StackMode.NONE)
			{
				Debug.LogError("InterfaceStack already transitioning");
				return;
			}

			// No name is passed, because the target is taken from the stack at LOAD_START. Popping
			// the last scene quits the app.
			s_instance.StartTransition(StackMode.POP, null);
		}

		public static void SceneLoaded(SceneModel sceneModel)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			if (s_instance.m_mode == StackMode.NONE)
			{
				Debug.LogError("InterfaceStack not transitioning");
				return;
			}

			// Only a transition waiting in LOADING accepts a scene model. This keeps a stray call
			// from skipping the fade-out or the stack edits.
			if (s_instance.m_transition != Transition.LOADING)
			{
				Debug.LogError("InterfaceStack not loading: " + s_instance.m_transition);
				return;
			}

			if (sceneModel == null)
			{
				Debug.LogError("InterfaceStack scene model missing");
				return;
			}

			// Update stack (except on pop for consistency)
			if (s_instance.m_mode != StackMode.POP)
			{
				// The name comes from the active scene at this moment, which after a single-scene
				// load is the newly loaded one.
				s_instance.m_sceneStack.Push(SceneManager.GetActiveScene().name);
			}
	
			s_instance.m_sceneModel = sceneModel;
			s_instance.m_transition = Transition.FADE_IN;
			s_instance.m_nextScene = null;
		}

		public static void PushOverlay(OverlayInterface overlay)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			if (overlay == null)
			{
				Debug.LogError("InterfaceStack popup missing");
				return;
			}

			// Check level
			if (s_instance.m_overlayStack.Count > 0)
			{
				// The previous top overlay is hidden and reported with the old count. The new
				// overlay is then reported with the count after the push; for example, a second
				// popup hides the first at depth 1 and is pushed at depth 2.
				OverlayInterface previousOverlay = s_instance.m_overlayStack.Peek();
				previousOverlay.Hide();
				if (s_instance.m_overlayHandler != null)
				{
					s_instance.m_overlayHandler(previousOverlay, OverlayState.HIDE, s_instance.m_overlayStack.Count);
				}
			}

			// Add overlay and start
			s_instance.m_overlayStack.Push(overlay);
			overlay.Show();
			if (s_instance.m_overlayHandler != null)
			{
				s_instance.m_overlayHandler(overlay, OverlayState.PUSH, s_instance.m_overlayStack.Count);
			}
		}

		public static void PopOverlay(OverlayInterface overlay)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack uninitialized");
				return;
			}

			if (s_instance.m_overlayStack.Count < 1)
			{
				Debug.LogError("InterfaceStack popup stack empty");
				return;
			}

			// Check popup
			OverlayInterface removedOverlay = s_instance.m_overlayStack.Peek();
			// A null argument skips the identity check and pops whatever overlay is on top.
			if (overlay != null && removedOverlay != overlay)
			{
				Debug.LogError("InterfaceStack pop popup mismatch: " + removedOverlay.name + "!=" + overlay.name);
				return;
			}

			// End current and remove
			removedOverlay.Hide();
			if (s_instance.m_overlayHandler != null)
			{
				// The removed overlay is reported with its own depth, before the pop. For example,
				// closing the second of two popups reports POP at depth 2 and then SHOW at depth 1
				// for the one revealed.
				s_instance.m_overlayHandler(removedOverlay, OverlayState.POP, s_instance.m_overlayStack.Count);
			}
			s_instance.m_overlayStack.Pop();

			// Check for remaining popup
			if (s_instance.m_overlayStack.Count > 0)
			{
				OverlayInterface revealOverlay = s_instance.m_overlayStack.Peek();
				revealOverlay.Show();
				if (s_instance.m_overlayHandler != null)
				{
					s_instance.m_overlayHandler(revealOverlay, OverlayState.SHOW, s_instance.m_overlayStack.Count);
				}
			}
		}

		public static void ShowLoading(string loadingText, Color loadingColor)
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack empty");
				return;
			}

			if (s_instance.m_loadingModel == null)
			{
				Debug.LogError("InterfaceStack loading empty");
				return;
			}

			if (string.IsNullOrEmpty(loadingText))
			{
				Debug.LogError("InterfaceStack loading text empty");
				return;
			}

			// An already visible loading display is left untouched rather than re-initialized.
			if (s_instance.m_loadingModel.gameObject.activeSelf)
			{
				Debug.LogError("InterfaceStack loading already showing");
				return;
			}

			s_instance.m_loadingModel.Initialize(loadingText, loadingColor);
			s_instance.m_loadingModel.gameObject.SetActive(true);
		}

		public static void HideLoading()
		{
			if (s_instance == null)
			{
				Debug.LogError("InterfaceStack empty");
				return;
			}

			if (s_instance.m_loadingModel == null)
			{
				Debug.LogError("InterfaceStack loading empty");
				return;
			}

			s_instance.m_loadingModel.gameObject.SetActive(false);
		}

		// Private
		private void StartTransition(StackMode mode, string sceneName)
		{
			// Input stays disabled for the whole fade-load-fade sequence, until EndTransition
			// re-enables it.
			InputBase.DisableClicks();

			// Recording the mode in both fields lets lastSceneMode survive the reset of m_mode at
			// the end.
			m_lastMode = m_mode = mode;
			m_transition = Transition.FADE_OUT;
			m_nextScene = sceneName;
			m_fadeTime = 0f;
		}

		private void EndTransition()
		{
			m_mode = StackMode.NONE;
			m_transition = Transition.NONE;
			m_nextScene = null;
			m_fadeTime = 0f;

			InputBase.EnableClicks();
		}
	}
}
