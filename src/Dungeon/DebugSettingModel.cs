/*
 * A debug settings tab with static flags, buttons that edit gold and experience in the current
 * save, and buttons for save and quest debug actions. Each toggle handler writes its flag to
 * PlayerPrefs as 0 or 1. TabInitialize finds the player's treasure entry in the save so the gold
 * buttons can edit it in place, then fills the texts and toggles. RefreshPlayer redraws gold and
 * experience after each edit.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon
{
  public class DebugSettingModel : TabPanelModel
  {
    private const string ENCOUNTER_DISABLE_PREF_KEY = "EncounterDisable";
    private const string MONSTER_SHOW_PREF_KEY = "MonsterShow";
    private const string QUEST_SHOW_PREF_KEY = "QuestShow";
    private const string MISSION_TEST_PREF_KEY = "MissionTest";

    /// <summary>
    /// Toggles store their flags even in a release build, but every getter returns false there
    /// because Debug.isDebugBuild is checked first.
    /// </summary>
    public static bool disableEncounters
    {
      get
      {
        return
          Debug.isDebugBuild &&
          PlayerPrefs.GetInt(DebugSettingModel.ENCOUNTER_DISABLE_PREF_KEY, 0) != 0;
      }
    }

    public static bool showMonsters
    {
      get
      {
        return
          Debug.isDebugBuild &&
          PlayerPrefs.GetInt(DebugSettingModel.MONSTER_SHOW_PREF_KEY, 0) != 0;
      }
    }

    public static bool showQuests
    {
      get
      {
        return
          Debug.isDebugBuild &&
          PlayerPrefs.GetInt(DebugSettingModel.QUEST_SHOW_PREF_KEY, 0) != 0;
      }
    }

    public static bool testMissions
    {
      get
      {
        return
          Debug.isDebugBuild &&
          PlayerPrefs.GetInt(DebugSettingModel.MISSION_TEST_PREF_KEY, 0) != 0;
      }
    }

    [Header("Debug")]
    [SerializeField]
    private Text m_goldText;

    [SerializeField]
    private Text m_experienceText;

    [SerializeField]
    private ToggleModel m_encounterToggle;

    [SerializeField]
    private ToggleModel m_monsterToggle;

    [SerializeField]
    private ToggleModel m_questToggle;

    [SerializeField]
    private ToggleModel m_missionToggle;

    /// <summary>
    /// The save returned by Master when the tab opened. Edits are made on it directly.
    /// </summary>
    private GameSave m_gameSave;
    /// <summary>
    /// The single plunder entry whose type name is Treasure, or null if none was found.
    /// </summary>
    private PlunderSave m_treasureSave;

    public override bool TabInitialize(TabBarModel tabBar)
    {
      m_gameSave = Master.instance.CurrentGameSave();
      m_treasureSave = null;

      if (m_gameSave != null)
      {
        if (m_gameSave.player != null)
        {
          PlayerSave save = m_gameSave.player;

          for (int i = 0; i < save.plunders.Count; ++i)
          {
            PlunderSave data = save.plunders[i];

            // Entries are matched by class name. The first Treasure entry is kept and any further
            // one is logged as a duplicate.
            if (data.type == typeof(Treasure).Name)
            {
              if (m_treasureSave == null)
                m_treasureSave = data;
              else
                Debug.LogError("Debug settings player treasure duplicate");
            }
          }

          if (m_treasureSave == null)
            Debug.LogError("Debug settings player treasure missing");
        }
        else
          Debug.LogError("Debug settings player missing");
      }

      RefreshPlayer();

      // The toggles read the raw preferences rather than the static getters, so they show stored
      // values even outside a debug build.
      bool encounters = PlayerPrefs.GetInt(DebugSettingModel.ENCOUNTER_DISABLE_PREF_KEY, 0) != 0;
      m_encounterToggle.Initialize(encounters, new ToggleModel.Handler(HandleEncounterToggle));

      bool monsters = PlayerPrefs.GetInt(DebugSettingModel.MONSTER_SHOW_PREF_KEY, 0) != 0;
      m_monsterToggle.Initialize(monsters, new ToggleModel.Handler(HandleMonsterToggle));

      bool quests = PlayerPrefs.GetInt(DebugSettingModel.QUEST_SHOW_PREF_KEY, 0) != 0;
      m_questToggle.Initialize(quests, new ToggleModel.Handler(HandleQuestToggle));

      bool missions = PlayerPrefs.GetInt(DebugSettingModel.MISSION_TEST_PREF_KEY, 0) != 0;
      m_missionToggle.Initialize(missions, new ToggleModel.Handler(HandleMissionToggle));

      return base.TabInitialize(tabBar);
    }

    public void ButtonGoldPlus()
    {
      // The gold buttons do nothing when no treasure entry was found.
      if (m_treasureSave != null)
      {
        m_treasureSave.gold += 1000;
        RefreshPlayer();
      }
    }

    public void ButtonGoldMinus()
    {
      if (m_treasureSave != null)
      {
        // Subtraction clamps at zero, so 600 gold becomes 0 rather than -400.
        m_treasureSave.gold -= 1000;

        if (m_treasureSave.gold < 0)
          m_treasureSave.gold = 0;

        RefreshPlayer();
      }
    }

    public void ButtonExperiencePlus()
    {
      if (m_gameSave != null && m_gameSave.player != null)
      {
        PlayerSave save = m_gameSave.player;
        save.experience += 1000;
        RefreshPlayer();
      }
    }

    public void ButtonExperienceMinus()
    {
      if (m_gameSave != null && m_gameSave.player != null)
      {
        PlayerSave save = m_gameSave.player;
        // Clamped at zero, the same way as gold.
        save.experience -= 1000;

        if (save.experience < 0)
          save.experience = 0;

        RefreshPlayer();
      }
    }

    public void ButtonGraduate()
    {
      if (m_gameSave != null)
      {
        m_gameSave.DebugAcademyComplete();
        RefreshPlayer();
      }
    }

    public void ButtonAlmostHero()
    {
      if (m_gameSave != null)
      {
        m_gameSave.DebugAlmostHero();
        // Quest states are rebuilt right after the save is changed.
        QuestNode.RebuildStates(BoolValidate.NO);
        RefreshPlayer();
      }
    }

    public void ButtonResetQuests()
    {
      Master.instance.ResetQuests();
    }

    private void HandleEncounterToggle(bool value)
    {
      PlayerPrefs.SetInt(DebugSettingModel.ENCOUNTER_DISABLE_PREF_KEY, value ? 1 : 0);
    }

    private void HandleMonsterToggle(bool value)
    {
      PlayerPrefs.SetInt(DebugSettingModel.MONSTER_SHOW_PREF_KEY, value ? 1 : 0);
    }

    private void HandleQuestToggle(bool value)
    {
      PlayerPrefs.SetInt(DebugSettingModel.QUEST_SHOW_PREF_KEY, value ? 1 : 0);
    }

    private void HandleMissionToggle(bool value)
    {
      PlayerPrefs.SetInt(DebugSettingModel.MISSION_TEST_PREF_KEY, value ? 1 : 0);
      // Missions are reloaded against the current save right after the flag is written.
      MissionList.ReloadMissions(Master.instance.CurrentGameSave());
    }

    private void RefreshPlayer()
    {
      if (m_gameSave != null && m_gameSave.player != null)
      {
        PlayerSave save = m_gameSave.player;
        // "#,0" prints whole numbers with group separators, so 25000 shows as 25,000. "---" marks
        // a missing save, player or treasure entry.
        m_experienceText.text = save.experience.ToString("#,0");
      }
      else
        m_experienceText.text = "---";

      if (m_treasureSave != null)
        m_goldText.text = m_treasureSave.gold.ToString("#,0");
      else
        m_goldText.text = "---";
    }
  }
}
