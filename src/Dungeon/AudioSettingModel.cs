/*
 * A settings tab with one volume slider per audio mixer: moving a slider applies the volume at
 * once and, after a short pause, plays a test sound on that mixer. Each slider handler sets the
 * volume and calls SetPlayback, which restarts a short countdown. When that countdown ends, Update
 * plays the test clip for the mixer touched last. Ambient, combat and theme previews then start a
 * longer countdown, after which StopMusic silences them. Closing the tab stops the previews and
 * clears both countdowns.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;
using FunSound;

namespace Dungeon
{
  public class AudioSettingModel : TabPanelModel
  {
    /// <summary>
    /// The pause after the last slider change before the preview plays, so a drag plays one sound
    /// once it settles.
    /// </summary>
    private const float PLAYBACK_DELAY_SECONDS = 0.2f;
    /// <summary>
    /// How long an ambient, combat or theme preview runs before it is stopped.
    /// </summary>
    private const float MUSIC_DELAY_SECONDS = 10.0f;

    [SerializeField, Header("Volumes")]
    private SliderModel m_uiSlider;

    [SerializeField]
    private SliderModel m_soundSlider;

    [SerializeField]
    private SliderModel m_ambientSlider;

    [SerializeField]
    private SliderModel m_combatSlider;

    [SerializeField]
    private SliderModel m_musicSlider;

    [SerializeField, Header("Audio")]
    private SoundSource m_weaponSource;

    [SerializeField]
    private SoundSource m_ambientSource;

    [SerializeField]
    private SoundSource m_combatSource;

    [SerializeField]
    private AudioClip m_uiTest;

    [SerializeField]
    private SoundClip m_weaponTest;

    [SerializeField]
    private SoundClip m_ambientTest;

    [SerializeField]
    private SoundClip m_combatTest;

    [SerializeField]
    private SoundClip m_themeTest;

    /// <summary>
    /// Seconds left until the pending preview plays. Zero or less means nothing is pending.
    /// </summary>
    private float m_playbackDelay;
    private Master.Mixer m_playbackMixer;
    /// <summary>
    /// Seconds left until a running ambient, combat or theme preview is stopped. Zero or less means
    /// no such timer is running.
    /// </summary>
    private float m_musicDelay;

    public override bool TabInitialize(TabBarModel tabBar)
    {
      // Initialize sliders
      m_uiSlider.Initialize(
        SettingScene.GetVolume(Master.Mixer.UI),
        0.0f,
        1.0f,
        InputSlider.Values.FLOAT,
        new SliderModel.Handler(HandleUiSlider));

      m_soundSlider.Initialize(
        SettingScene.GetVolume(Master.Mixer.SOUND),
        0.0f,
        1.0f,
        InputSlider.Values.FLOAT,
        new SliderModel.Handler(HandleSoundSlider));

      m_ambientSlider.Initialize(
        SettingScene.GetVolume(Master.Mixer.AMBIENT),
        0.0f,
        1.0f,
        InputSlider.Values.FLOAT,
        new SliderModel.Handler(HandleAmbientSlider));

      m_combatSlider.Initialize(
        SettingScene.GetVolume(Master.Mixer.COMBAT),
        0.0f,
        1.0f,
        InputSlider.Values.FLOAT,
        new SliderModel.Handler(HandleCombatSlider));

      m_musicSlider.Initialize(
        SettingScene.GetVolume(Master.Mixer.THEME),
        0.0f,
        1.0f,
        InputSlider.Values.FLOAT,
        new SliderModel.Handler(HandleMusicSlider));

      // Both countdowns start cleared, so no preview fires when the tab first opens.
      m_playbackDelay = 0.0f;
      m_musicDelay = 0.0f;

      return base.TabInitialize(tabBar);
    }

    protected override void DoClose()
    {
      StopMusic();
      Master.instance.StopUi();
      m_weaponSource.Stop();

      m_playbackDelay = 0.0f;
      m_musicDelay = 0.0f;

      base.DoClose();
    }

    private void Update()
    {
      if (m_musicDelay > 0.0f)
      {
        m_musicDelay -= Time.deltaTime;

        if (m_musicDelay <= 0.0f)
          StopMusic();
      }

      if (m_playbackDelay > 0.0f)
      {
        m_playbackDelay -= Time.deltaTime;

        if (m_playbackDelay <= 0.0f)
        {
          // Plays the preview for whichever mixer was set last by SetPlayback. Changes made
          // earlier within the delay are overwritten and never previewed.
          switch (m_playbackMixer)
          {
            case Master.Mixer.UI:
              Master.instance.PlayUi(m_uiTest);
              break;

            case Master.Mixer.SOUND:
              m_weaponSource.Play(m_weaponTest);
              break;

            case Master.Mixer.AMBIENT:
              m_ambientSource.Play(m_ambientTest);
              m_musicDelay = AudioSettingModel.MUSIC_DELAY_SECONDS;
              break;

            case Master.Mixer.COMBAT:
              m_combatSource.Play(m_combatTest);
              m_musicDelay = AudioSettingModel.MUSIC_DELAY_SECONDS;
              break;

            case Master.Mixer.THEME:
              Master.instance.PlayTheme(m_themeTest);
              m_musicDelay = AudioSettingModel.MUSIC_DELAY_SECONDS;
              break;
          }

          m_playbackDelay = 0.0f;
        }
      }
    }

    private void HandleUiSlider(float value)
    {
      SettingScene.SetVolumeAndFade(Master.Mixer.UI, value, 0.0f);
      SetPlayback(Master.Mixer.UI);
    }

    private void HandleSoundSlider(float value)
    {
      SettingScene.SetVolumeAndFade(Master.Mixer.SOUND, value, 0.0f);
      SetPlayback(Master.Mixer.SOUND);
    }

    private void HandleAmbientSlider(float value)
    {
      SettingScene.SetVolumeAndFade(Master.Mixer.AMBIENT, value, 0.0f);
      SetPlayback(Master.Mixer.AMBIENT);
    }

    private void HandleCombatSlider(float value)
    {
      SettingScene.SetVolumeAndFade(Master.Mixer.COMBAT, value, 0.0f);
      SetPlayback(Master.Mixer.COMBAT);
    }

    private void HandleMusicSlider(float value)
    {
      SettingScene.SetVolumeAndFade(Master.Mixer.THEME, value, 0.0f);
      SetPlayback(Master.Mixer.THEME);
    }

    private void SetPlayback(Master.Mixer playback)
    {
      // A running music preview is stopped on the first slider change that finds no preview
      // pending, so the old preview does not overlap the next one.
      if (m_playbackDelay <= 0.0f && m_musicDelay > 0.0f)
        StopMusic();

      m_playbackDelay = AudioSettingModel.PLAYBACK_DELAY_SECONDS;
      m_playbackMixer = playback;
    }

    /// <summary>
    /// Stops all three looping previews together, whichever one was played, and clears the stop
    /// countdown.
    /// </summary>
    private void StopMusic()
    {
      m_ambientSource.Stop();
      m_combatSource.Stop();
      Master.instance.StopTheme();
      m_musicDelay = 0.0f;
    }
  }
}
