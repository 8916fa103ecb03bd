/*
 * Drives the title screen. On start it plays the theme, clears Master's current save and labels
 * each slot from its stored save. A slot tap loads an existing save and goes to its last map, or
 * passes the slot to the character scene for a new game. The other buttons push a configured scene
 * or ask Master to show the service screens. The theme stops when the scene model reports a
 * shutdown.
 */
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
	// The title screen: the four save slots, and the ways to settings, credits and the folios
	public class TitleScene : MonoBehaviour
	{
		#region Members
		
		[SerializeField, Header("UI")] private SceneModel m_sceneModel = null;
		[SerializeField] private Text[] m_slotTexts = null;
		[SerializeField, Header("Scenes")] private string m_characterScene = null;
		[SerializeField] private string m_creditScene = null;
		[SerializeField] private string m_monsterScene = null;
		[SerializeField] private string m_plunderScene = null;
		[SerializeField, Header("Audio")] private FunSound.SoundClip m_themeSound = null;
		
		#endregion
		#region COMPONENT
		
		void Awake()
		{
			// The handler is registered here so the theme stops on any shutdown of this scene.
			m_sceneModel.Initialize(ShutdownHandler);
		}
		
		void Start()
		{
			Master.instance.PlayTheme(m_themeSound);
			Master.instance.ClearGameSave();
			RefreshSlots();
		}
		
		#endregion
		#region INTERFACE
		
		public void OnSlotButton(int slot)
		{
			if (Master.instance.GetGameSave(slot) != null)
			{
				// Navigation happens only when the save is made current, so a failed load leaves
				// the title screen in place.
				if (Master.instance.SetGameSave(slot))
				{
					Master.instance.NavigateToLastMap(InterfaceStack.StackMode.PUSH);
				}
			}
			else
			{
				// The slot is set before the push so the character scene has it when it opens.
				CharacterScene.SetSaveSlot(slot);
				InterfaceStack.PushScene(m_characterScene);
			}
		}
		
		public void OnDeleteButton(int slot)
		{
			Master.instance.DeleteGameSave(slot);
			// Relabels the slots so the deleted one reads "Empty".
			RefreshSlots();
		}
		
		public void ButtonSettings()
		{
			InterfaceStack.PushScene(Master.instance.settingScene);
		}
		
		public void ButtonCredits()
		{
			InterfaceStack.PushScene(m_creditScene);
		}
		
		public void ButtonMonsters()
		{
			InterfaceStack.PushScene(m_monsterScene);
		}
		
		public void ButtonPlunders()
		{
			InterfaceStack.PushScene(m_plunderScene);
		}
		
		public void ButtonLeaderboards()
		{
			Master.instance.ShowLeaderboards();
		}
		
		public void ButtonAchievements()
		{
			Master.instance.ShowAchievements();
		}
		
		private void RefreshSlots()
		{
			// Both bounds apply, so having fewer texts than save slots never indexes past the
			// array.
			for (int i = 0; i < m_slotTexts.Length && i < Master.SAVE_SLOT_COUNT; i++)
			{
				GameSave gameSave = Master.instance.GetGameSave(i);
				// A save without a player is labelled the same as no save.
				if (gameSave == null || gameSave.player == null)
				{
					m_slotTexts[i].text = "Empty";
				}
				else
				{
					PlayerSave playerSave = gameSave.player;
					m_slotTexts[i].text = playerSave.playerName + " Lvl:" + playerSave.CalculateLevel();
				}
			}
		}
		
		/// <summary>
		/// The mode and the next scene are ignored, so the theme stops whichever way the screen is
		/// left.
		/// </summary>
		private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
		{
			Master.instance.StopTheme();
		}
		
		#endregion
	}
}
