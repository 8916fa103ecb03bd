/*
 * Runs the in-game settings popup. Open keeps the map model, the menu model and the combat mode,
 * then loads the sliders. The zoom slider gets the map's current, minimum and maximum distances,
 * and the three volume sliders get saved mixer levels from 0 to 1. It then opens the popup, and
 * each slider callback below applies its change at once.
 */
using UnityEngine;
using QuareVia;
using FunSound;

namespace Dungeon {
	public class GameSettingsModel : PopupModel {
		[SerializeField, Header ("Game Settings")]
		InputSlider					m_zoomSlider;
		[SerializeField]
		InputSlider					m_soundSlider;
		[SerializeField]
		InputSlider					m_ambientSlider;
		[SerializeField]
		InputSlider					m_combatSlider;
		[SerializeField, Header ("Audio")]
		SoundSource					m_weaponSource;
		[SerializeField]		SoundClip					m_weaponTest;

		MapModel					m_mapModel;
		MenuModel					m_menuModel;
		GameScene.Combat			m_combatMode;

		public void Open (string heading, MapModel mapModel, MenuModel menuModel, GameScene.Combat combatMode)
		{
			InitializePopup (heading, ExitHandler, PopupModel.Close.YES);

			// assign from arguments
			m_mapModel = mapModel;
			m_menuModel = menuModel;
			m_combatMode = combatMode;

			InputBase.DisableClicks ();
			m_zoomSlider.SetSlider (mapModel.zoomDistance, mapModel.zoomDistanceMin, mapModel.zoomDistanceMax, InputSlider.Values.WHOLE);
			m_soundSlider.SetSlider (SettingScene.GetVolume (Master.Mixer.SOUND), 0, 1, InputSlider.Values.FLOAT);
			m_ambientSlider.SetSlider (SettingScene.GetVolume (Master.Mixer.AMBIENT), 0, 1, InputSlider.Values.FLOAT);
			m_combatSlider.SetSlider (SettingScene.GetVolume (Master.Mixer.COMBAT), 0, 1, InputSlider.Values.FLOAT);
			InputBase.EnableClicks ();

			DoOpen ();
		}

		public void ButtonZoom (float value)
		{
			// The slider value is truncated to an int zoom step.
			m_mapModel.SetZoom ((int)value);
		}
		public void ButtonSound (float value)
		{
			SettingScene.SetVolumeAndFade (Master.Mixer.SOUND, value, 0);
			// A test clip plays on each change, so the new sound level is heard right away.
			m_weaponSource.Play (m_weaponTest);
		}
		public void ButtonAmbient (float value)
		{
			// During combat the ambient level is set without the fade call; outside combat it goes
			// through SetVolumeAndFade.
			if (m_combatMode != GameScene.Combat.NONE) {
				SettingScene.SetVolume (Master.Mixer.AMBIENT, value, 0);
			} else {
				SettingScene.SetVolumeAndFade (Master.Mixer.AMBIENT, value, 0);
			}
		}
		public void ButtonCombat (float value)
		{
			SettingScene.SetVolumeAndFade (Master.Mixer.COMBAT, value, 0);
		}
		public void ButtonMenuSwap ()
		{
			m_menuModel.SwapMenu ();
		}
		/// <summary>
		/// Passed to InitializePopup as the popup handler; it writes PlayerPrefs to storage.
		/// </summary>
		void ExitHandler ()
		{
			PlayerPrefs.Save ();
		}
	}
}
