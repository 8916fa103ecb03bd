/*
 * Drives the character-creation screen. Awake fills the vocation, lineage and gender lists and the
 * trait displays. Start sets up the heading, theme, difficulty slider and a disabled Create
 * button, then marks the scene initialized. Choosing a vocation or lineage recomputes the trait
 * previews from that pair plus the player tunes, and editing the name re-checks whether Create may
 * be pressed. Create re-validates every choice, builds a save in the slot set earlier through
 * SetSaveSlot, writes it and replaces this scene with the last map; leaving the scene stops the
 * theme and clears the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using QuareVia;
using FunSound;

namespace Dungeon
{
	public class CharacterScene : MonoBehaviour
	{
		#region CONSTANTS
		
		/// <summary>
		/// True only once Start has finished, because s_instance is assigned as the last step of
		/// Start.
		/// </summary>
		public static bool initialized { get { return s_instance != null; } }
		/// <summary>
		/// Holds one label per difficulty from DIFFICULTY_MIN to DIFFICULTY_MAX, so its five
		/// entries must stay in step with that range.
		/// </summary>
		private static string[] DIFFICULTY_TEXT = new string[] { "Painless", "Relaxed", "Normal", "Brave", "Fearless" };
		
		/// <summary>
		/// Static so the slot can be chosen before this scene loads; ButtonCreate passes it to the
		/// new save and ShutdownHandler resets it to -1.
		/// </summary>
		public static void SetSaveSlot(int saveSlot)
		{
			s_saveSlot = saveSlot;
		}
		
		public const int DIFFICULTY_MIN = -2;
		public const int DIFFICULTY_DEFAULT = 0;
		public const int DIFFICULTY_MAX = 2;
		private const int DEBUG_PLAYER_LEVEL_MIN = 1;
		private const int DEBUG_PLAYER_LEVEL_MAX = 10;
		
		public static string GetDifficultyText(int difficulty)
		{
			// Clamping first keeps the index in range: 5 clamps to 2 and maps to index 4,
			// "Fearless", while -2 maps to index 0, "Painless".
			difficulty = Mathf.Clamp(difficulty, CharacterScene.DIFFICULTY_MIN, CharacterScene.DIFFICULTY_MAX);
			return DIFFICULTY_TEXT[difficulty - DIFFICULTY_MIN];
		}
		
		#endregion
		#region INTERFACE
		
		[SerializeField, Header("UI")] private SceneModel m_sceneModel = null;
		[SerializeField] private InputField m_inputName = null;
		
		// heading
		[SerializeField] private SceneHeadingModel m_headingModel = null;
		
		// vocation.
		[SerializeField] private CharacteristicListModel m_vocationList = null;
		// line
		[SerializeField] private CharacteristicListModel m_lineageList = null;
		// gender
		[SerializeField] private CharacteristicListModel m_genderList = null;
		// difficulty.
		[SerializeField] private SliderValueModel m_difficultySlider = null;
		
		// create
		[SerializeField] InputButton m_buttonCreate = null;
		
		
		#endregion
		#region INSPECTOR
		
		[Header("Traits")]
		[SerializeField] private TraitModel m_combat = null;
		[SerializeField] private TraitModel m_aim = null;
		[SerializeField] private TraitModel m_magic = null;
		[SerializeField] private TraitModel m_defense = null;
		[SerializeField] private TraitModel m_dispel = null;
		[SerializeField] private TraitModel m_speed = null;
		
		[Header("Data")]
		[SerializeField] private VocationData m_vocationDefault = null;
		[SerializeField] private LineageData m_lineageDefault = null;
		[SerializeField] private CharacterGenderData[] m_genders = null;
		
		[Header("Audio")]
		[SerializeField] private SoundClip m_themeSound = null;
		
		#endregion
		#region COMPONENT
		
		void Awake()
		{
			m_sceneModel.Initialize(ShutdownHandler);
			
			// setup the vocation selections
			m_vocations = VocationData.GetVocations();
			// Stays -1 when the default vocation is not in the list, and -1 is then passed as the
			// selection.
			int initialVocation = -1;
			m_vocationList.Initialize("Vocation", RefreshTraits);
			for (int i = 0; i < m_vocations.Count; i++)
			{
				m_vocationList.AddItem(m_vocations[i].characteristic);
				// Matched by reference equality with the inspector default.
				if (m_vocations[i] == m_vocationDefault) { initialVocation = i; }
			}
			m_vocationList.SetSelectedIndex(initialVocation);
			
			// setup the lineage selections
			m_lineages = LineageData.GetLineages(LineageData.Scope.PLAYER);
			int initialLine = -1;
			m_lineageList.Initialize("Lineage", RefreshTraits);
			for (int i = 0; i < m_lineages.Count; i++)
			{
				m_lineageList.AddItem(m_lineages[i].characteristic);
				if (m_lineages[i] == m_lineageDefault) { initialLine = i; }
			}
			m_lineageList.SetSelectedIndex(initialLine);
			
			// setup gender selection.
			m_genderList.Initialize("Gender", null);
			for (int i = 0; i < m_genders.Length; i++)
			{
				m_genderList.AddItem(m_genders[i].data);
			}
			
			// setup the traits
			InitializeTrait(TraitInfo.Kind.COMBAT, m_combat);
			InitializeTrait(TraitInfo.Kind.AIM, m_aim);
			InitializeTrait(TraitInfo.Kind.MAGIC, m_magic);
			InitializeTrait(TraitInfo.Kind.DEFENSE, m_defense);
			InitializeTrait(TraitInfo.Kind.DISPEL, m_dispel);
			InitializeTrait(TraitInfo.Kind.SPEED, m_speed);

			// Runs once with the default selections so the trait displays show values before any
			// choice is made; RefreshTraits does not read the argument.
			RefreshTraits(m_vocationList);
		}
		
		void Start()
		{
			m_headingModel.Initialize("Create Character", null);
			m_playerName = string.Empty;
			// Starts disabled because the name is still empty, and an empty name alone fails
			// ValidChoices.
			m_buttonCreate.targetInteractable = false;
			
			Master.instance.PlayTheme(m_themeSound);
			Master.instance.ClearGameSave();
			
			// The slider starts at 0, which equals DIFFICULTY_DEFAULT, and WHOLE keeps it on
			// integer steps.
			m_difficultySlider.Initialize(0f, CharacterScene.DIFFICULTY_MIN, CharacterScene.DIFFICULTY_MAX, InputSlider.Values.WHOLE, DifficultyHandler);
			m_difficultySlider.SetValueText(CharacterScene.GetDifficultyText(CharacterScene.DIFFICULTY_DEFAULT));
			UpdateCreate();
				
			// Set last so initialized stays false until the slider, button and theme are ready.
			s_instance = this;
		}
		
		void Update()
		{
			if (!initialized || InterfaceStack.inTransition) { return; }
		}
			
		#endregion
		#region INTERFACE
		
		public void OnNameUpdate(string text)
		{
			// Trimming turns a name of only spaces into an empty string, which keeps Create
			// disabled.
			if (!string.IsNullOrEmpty(text)) { m_playerName = text.Trim(); }
			else { m_playerName = string.Empty; }
			
			UpdateCreate();
		}
		
		public void ButtonCreate()
		{
			// Checked again here rather than relying on the button state, so a press with an
			// incomplete selection does nothing.
			if (ValidChoices())
			{
				LineageData lineage; BipedModel.Sex sex; int difficulty;
				VocationData vocation = GetVocation(out lineage, out sex, out difficulty);
				// If the save cannot be created, nothing is written and the scene stays open.
				if (Master.instance.CreateGameSave(s_saveSlot, m_playerName, lineage, vocation, sex, difficulty))
				{
					Master.instance.WriteGameSave();
					Master.instance.NavigateToLastMap(InterfaceStack.StackMode.REPLACE);
				}
			}
		}
		
		private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
		{
			Master.instance.StopTheme();
			// After this reset, a later visit must call SetSaveSlot again before Create.
			s_saveSlot = -1;
		}
		
		#endregion
		#region HANDLERS
		
		private void DifficultyHandler(float value)
		{
			// The cast truncates toward zero, so 1.7 becomes 1. An out-of-range value such as 3 is
			// shown as 2, "Fearless", and a warning is logged.
			int difficulty = Mathf.Clamp((int)value, CharacterScene.DIFFICULTY_MIN, CharacterScene.DIFFICULTY_MAX);
			if ((int)value < CharacterScene.DIFFICULTY_MIN || (int)value > CharacterScene.DIFFICULTY_MAX)
			{
				Debug.LogWarning("Difficulty warning clamped: " + value);
			}
			
			m_difficultySlider.SetValueText(CharacterScene.GetDifficultyText(difficulty));
		}
		
		private bool ValidChoices()
		{
			// Each list's selection must be a valid index into its backing collection, and the
			// trimmed name must be non-empty.
			if (m_vocationList.selection < 0 || m_vocationList.selection >= m_vocations.Count) { return false; }
			if (m_lineageList.selection < 0 || m_lineageList.selection >= m_lineages.Count) { return false; }
			if (m_genderList.selection < 0 || m_genderList.selection >= m_genders.Length) { return false; }
			if (string.IsNullOrEmpty(m_playerName)) { return false; }
			return true;
		}
		
		private void UpdateCreate()
		{
			bool interactable = ValidChoices();
			m_buttonCreate.targetInteractable = interactable;
		}
		
		private void RefreshTraits(CharacteristicListModel model)
		{
			Attributes attributes = new Attributes();
			// Without both selections, only the player tunes are applied to fresh attributes.
			if (m_vocationList.selection >= 0 && m_lineageList.selection >= 0)
			{
				VocationData vocation = m_vocations[m_vocationList.selection];
				LineageData lineage = m_lineages[m_lineageList.selection];
				
				List<Plunder> plunder = new List<Plunder>();
				// Experience 0 gives the vocation's starting attributes; the plunder list it fills
				// is discarded here.
				vocation.GetLevelFromExperience(0, attributes, ref plunder);
				// Order matters: lineage tuning goes on top of the vocation base, then the player
				// tunes go on top of both.
				lineage.TuneTraits(attributes);
			}
			attributes.TuneTraits(Master.instance.playerTunes);

			RefreshTrait(m_combat, attributes);
			RefreshTrait(m_aim, attributes);
			RefreshTrait(m_magic, attributes);
			RefreshTrait(m_defense, attributes);
			RefreshTrait(m_dispel, attributes);
			RefreshTrait(m_speed, attributes);
		}
		
		#endregion
		#region INITIALIZATION
		
		private void InitializeTrait(TraitInfo.Kind kind, TraitModel model)
		{
			model.Initialize(kind);
		}
		
		private void RefreshTrait(TraitModel model, Attributes attributes)
		{
			// Each model reports the trait that InitializeTrait gave it in Awake, so one
			// Attributes value feeds all six displays.
			int value = attributes.GetTrait(model.trait);
			model.Refresh(value);
		}
		
		/// <summary>
		/// Returns the vocation and hands back the other choices through out parameters. When the
		/// choices are invalid it returns null, with a null lineage, MALE and the default
		/// difficulty.
		/// </summary>
		private VocationData GetVocation(out LineageData lineage, out BipedModel.Sex sex, out int difficulty)
		{
			if (ValidChoices() == false)
			{
				lineage = null;
				sex = BipedModel.Sex.MALE;
				difficulty = CharacterScene.DIFFICULTY_DEFAULT;
				return null;
			}

			lineage = m_lineages[m_lineageList.selection];
			sex = m_genders[m_genderList.selection].gender;
			// Clamped the same way as in DifficultyHandler, so the save always gets a value from
			// -2 to 2.
			difficulty = Mathf.Clamp((int)m_difficultySlider.value, CharacterScene.DIFFICULTY_MIN, CharacterScene.DIFFICULTY_MAX);
			return m_vocations[m_vocationList.selection];
		}
		
		//*******************************************************************//
		
		private static CharacterScene s_instance = null;
		/// <summary>
		/// Filled in Awake and indexed by the vocation list selection; m_lineages works the same
		/// way for lineages.
		/// </summary>
		private List<VocationData> m_vocations = null;
		private List<LineageData> m_lineages = null;
		/// <summary>
		/// -1 means no slot has been chosen.
		/// </summary>
		private static int s_saveSlot = -1;
		
		private string m_playerName = string.Empty;
		
		#endregion
	}
}
