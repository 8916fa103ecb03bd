/*
 * Keeps per-mixer volumes in PlayerPrefs and applies them through Master.FadeVolume. Each of the
 * five mixers maps to its own pref key. A missing value reads as 0.7, and every read and write is
 * clamped to 0..1. InitializeSettings applies all stored volumes, while SetVolumeAndFade stores a
 * new value and then applies it. The scene object sets up the tab bar, and its shutdown writes
 * prefs to disk.
 */
using UnityEngine;
using QuareVia;

namespace Dungeon
{
    public class SettingScene : MonoBehaviour
    {
        /// <summary>
        /// Used when no volume has been saved yet for a mixer.
        /// </summary>
        private const float VOLUME_DEFAULT = 0.7f;

        private const string VOLUME_UI_PREF_KEY      = "VolumeUi";
        private const string VOLUME_SOUND_PREF_KEY   = "VolumeSound";
        private const string VOLUME_AMBIENT_PREF_KEY = "VolumeAmbient";
        private const string VOLUME_COMBAT_PREF_KEY  = "VolumeCombat";        
        private const string VOLUME_MUSIC_PREF_KEY   = "VolumeMusic";

        [SerializeField]
        [Header("UI")]
        private SceneModel m_sceneModel;

        [SerializeField]
        private TabBarModel m_tabBar;

        [SerializeField]
        private PopupTwoModel m_confirmPopup;

        private static SettingScene s_instance;


        /// <summary>
        /// True once a scene object has run Start.
        /// </summary>
        public static bool initialized
        {
            get { return (s_instance != null); }
        }

        private void Awake()
        {
            m_sceneModel.Initialize(ShutdownHandler);
        }

        private void Start()
        {
            // Clicks are disabled while the tab bar is set up, so no click is handled in the
            // middle of initialization.
            InputBase.DisableClicks();

            m_tabBar.Initialize();

            InputBase.EnableClicks();

            s_instance = this;
        }

        /// <summary>
        /// Applies each stored volume, or the default, passing 0 as the delay.
        /// </summary>
        public static void InitializeSettings()
        {
            FadeVolume(Master.Mixer.UI, GetVolume(Master.Mixer.UI), 0f);
            FadeVolume(Master.Mixer.SOUND, GetVolume(Master.Mixer.SOUND), 0f);
            FadeVolume(Master.Mixer.AMBIENT, GetVolume(Master.Mixer.AMBIENT), 0f);
            FadeVolume(Master.Mixer.COMBAT, GetVolume(Master.Mixer.COMBAT), 0f);
            FadeVolume(Master.Mixer.THEME, GetVolume(Master.Mixer.THEME), 0f);
        }

        public static float GetVolume(Master.Mixer key)
        {
            string prefKey = GetVolumeKey(key);
            if (!string.IsNullOrEmpty(prefKey))
            {
                // Stored values are clamped on read too, so an out-of-range pref such as 1.4 is
                // returned as 1.
                return Mathf.Clamp(PlayerPrefs.GetFloat(prefKey, VOLUME_DEFAULT), 0f, 1f);
            }
            // Only reached for an unknown mixer, which GetVolumeKey has already logged.
            return 0f;
        }

        public static bool SetVolume(Master.Mixer key, float volume, float delay)
        {
            string prefKey = GetVolumeKey(key);
            if (!string.IsNullOrEmpty(prefKey))
            {
                // Out-of-range input is logged, then clamped and stored, so 1.2 is saved as 1.
                if ((volume < 0f) || (volume > 1f))
                {
                    Debug.LogWarning("Volume clamped: " + key + "=" + volume);
                }

                volume = Mathf.Clamp(volume, 0f, 1f);

                // This only updates the in-memory prefs; ShutdownHandler writes them to disk.
                PlayerPrefs.SetFloat(prefKey, volume);

                return true;
            }
            // False only for an unknown mixer, which stops SetVolumeAndFade from applying
            // anything.
            return false;
        }

        public static void FadeVolume(Master.Mixer key, float volume, float delay)
        {
            Master.instance.FadeVolume(key, volume, delay);
        }

        public static void SetVolumeAndFade(Master.Mixer key, float volume, float delay)
        {
            if (SetVolume(key, volume, delay))
            {
                Master.instance.FadeVolume(key, volume, delay);
            }
        }

        private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
        {
            // Writes volume changes to disk when the scene is left, whatever the stack mode.
            PlayerPrefs.Save();

            m_tabBar.Uninitialize();
        }

        private static string GetVolumeKey(Master.Mixer key)
        {
            switch(key)
            {                 
                case Master.Mixer.UI: return VOLUME_UI_PREF_KEY;
                case Master.Mixer.SOUND: return VOLUME_SOUND_PREF_KEY;
                case Master.Mixer.AMBIENT: return VOLUME_AMBIENT_PREF_KEY;
                case Master.Mixer.COMBAT: return VOLUME_COMBAT_PREF_KEY;
                // The THEME mixer is stored under the music key.
                case Master.Mixer.THEME: return VOLUME_MUSIC_PREF_KEY;
            }
            Debug.LogError("Invalid volume key: " + key);
            return null;
        }
    }
}
