/*
 * Serves as the authored asset for mission templates, boss templates and debug test templates.
 * BuildTemplates copies them once into static registries, and all later work uses those statics.
 * The active missions live in a list whose positions match each item's index, plus a dictionary by
 * arena key so that each arena holds at most one mission. ReloadMissions rebuilds both from a
 * GameSave, and AddMission picks an unused arena and then a boss or a normal template. Draws come
 * from next and prev lists, so templates rotate before repeating, and every change is forwarded to
 * Master.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class MissionList : ScriptableObject
    {
        public const string DATA_FOLDER = "Missions";
        /// <summary>
        /// Cap on the number of active missions per region, enforced in AddMission.
        /// </summary>
        public const int REGION_MAX = 4;

        // DATA

        [SerializeField] private List<ScriptableObject> m_templates;
        /// <summary>
        /// Percent chance, compared against Random.Range(0, 100), that AddMission tries a boss
        /// first.
        /// </summary>
        [SerializeField] private int m_bossPercent;
        [SerializeField] private List<ScriptableObject> m_bosses;

        [SerializeField] private List<ScriptableObject> m_tests;

        // RUNTIME

        private static Dictionary<string, MissionTemplate> s_templatesByName = new Dictionary<string, MissionTemplate>();

        /// <summary>
        /// s_templates holds every template, s_nextTemplates those not yet drawn this cycle and
        /// s_prevTemplates those already drawn; the two boss lists below work the same way.
        /// </summary>
        private static List<MissionTemplate> s_templates = new List<MissionTemplate>();
        private static List<MissionTemplate> s_nextTemplates = new List<MissionTemplate>();
        private static List<MissionTemplate> s_prevTemplates = new List<MissionTemplate>();

        private static List<MissionBoss> s_bosses = new List<MissionBoss>();
        /// <summary>
        /// Stays at 10 until BuildTemplates copies the asset value.
        /// </summary>
        private static int s_bossPercent = 10;
        private static List<MissionBoss> s_nextBosses = new List<MissionBoss>();
        private static List<MissionBoss> s_prevBosses = new List<MissionBoss>();

        private static List<MissionTemplate> s_tests = new List<MissionTemplate>();
        /// <summary>
        /// Round-robin cursor into s_tests, reset by ReloadMissions.
        /// </summary>
        private static int s_nextTest = 0;

        private static List<MissionItem> s_missions = new List<MissionItem>();
        private static Dictionary<string, MissionItem> s_missionsByArena = new Dictionary<string, MissionItem>();

        //-----
        // INTERFACE
        //-----

        public MissionList() {}

        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool isComplete { get { return false; } }

        /// <summary>
        /// Must run before GetTemplate or MissionSave.ParseXml can resolve names. Templates and
        /// bosses share one name dictionary, so a repeated name in either list makes Dictionary.Add
        /// throw. Tests are not registered by name.
        /// </summary>
        public void BuildTemplates()
        {
            if (s_templatesByName.Count > 0) {
                Debug.LogError("Mission templates already built");
                return;
            }

            for (int i = 0; i < m_templates.Count; i++) {
                MissionTemplate mission = m_templates[i] as MissionTemplate;
                if (mission != null) {
                    s_templatesByName.Add(mission.name, mission);
                    s_templates.Add(mission);
                } else {
                    Debug.LogError("Mission template invalid at index: " + i);
                }
            }
            s_nextTemplates.AddRange(s_templates);
            s_prevTemplates.Clear();

            for (int i = 0; i < m_bosses.Count; i++) {
                MissionBoss mission = m_bosses[i] as MissionBoss;
                if (mission != null) {
                    s_templatesByName.Add(mission.name, mission);
                    s_bosses.Add(mission);
                } else {
                    Debug.LogError("Mission boss invalid at index: " + i);
                }
            }
            s_bossPercent = m_bossPercent;
            s_nextBosses.AddRange(s_bosses);
            s_prevBosses.Clear();

            // Test templates are loaded only in debug builds.
            if (Debug.isDebugBuild) {
                for (int i = 0; i < m_tests.Count; i++) {
                    MissionTemplate mission = m_tests[i] as MissionTemplate;
                    if (mission != null) {
                        s_tests.Add(mission);
                    } else {
                        Debug.LogError("Mission test invalid at index: " + i);
                    }
                }
            }

            if (s_templatesByName.Count < 1) {
                Debug.LogError("Mission templates empty");
            }
        }

        /// <summary>
        /// Clears all active state first. A null save, or debug test mode, leaves the list empty.
        /// </summary>
        public static void ReloadMissions(GameSave gameSave)
        {
            s_missionsByArena.Clear();
            s_missions.Clear();
            s_nextTest = 0;

            if (gameSave == null || (Debug.isDebugBuild && DebugSettingModel.testMissions)) {
                return;
            }

            if (gameSave.missions == null) {
                gameSave.missions = new List<MissionSave>();
                Debug.LogWarning("GameSave missions missing: " + gameSave.player.playerName);
            }

            // i advances only when an entry loads. A failed or duplicate-arena entry is removed
            // from the save list in place, so the next entry slides into slot i. Passing
            // s_missions.Count as the index keeps each item's index equal to its list position.
            int i = 0;
            while (i < gameSave.missions.Count) {
                MissionSave save = gameSave.missions[i];
                MissionItem mission = save.template.Load(s_missions.Count, save);
                if (mission != null && !s_missionsByArena.ContainsKey(mission.arena.key)) {
                    s_missionsByArena.Add(mission.arena.key, mission);
                    s_missions.Add(mission);
                    save.LinkItem(mission);
                    ++i;
                } else {
                    gameSave.missions.RemoveAt(i);
                    if (mission != null) {
                        Debug.LogError("Mission save arena duplicate: " + mission.arena.key + "[" + mission.title + "]");
                    }
                }
            }
        }

        /// <summary>
        /// Returns false, logging in most cases, on a missing region, missing tests in test mode, a
        /// full region or no free arena. Otherwise it returns whether a mission was created.
        /// </summary>
        public static bool AddMission(int level, RegionData region)
        {
            if (region == null) {
                Debug.LogError("Add mission region missing");
                return false;
            }

            if (Debug.isDebugBuild && DebugSettingModel.testMissions && s_tests.Count < 1) {
                Debug.LogWarning("Add test missions missing");
                return false;
            }

            int regionCount = 0;
            for (int i = 0; i < s_missions.Count; i++) {
                MissionItem mission = s_missions[i];
                if (mission != null && mission.arena.region == region) {
                    ++regionCount;
                }
            }
            if (regionCount >= REGION_MAX) {
                Debug.LogError("Add mission maximum reached");
                return false;
            }

            List<ArenaInterface> arenas = UnusedArenas(level, region);
            if (arenas.Count < 1) {
                return false;
            }

            if (Debug.isDebugBuild && DebugSettingModel.testMissions) {
                return AddTestMission(region, arenas);
            }

            // Random.Range(0, 100) returns 0..99, so with s_bossPercent 10 the values 0..9 pass, a
            // 10% chance. A failed boss attempt falls through to a normal template.
            if (Random.Range(0, 100) < s_bossPercent && AddBossMission(level, region, arenas)) {
                return true;
            }

            return AddTemplateMission(level, region, arenas);
        }

        /// <summary>
        /// Tests are never registered by name, so names starting with "Test" fail quietly without
        /// an error log.
        /// </summary>
        public static MissionTemplate GetTemplate(string name)
        {
            if (s_templatesByName.ContainsKey(name)) {
                return s_templatesByName[name];
            }
            if (!name.StartsWith("Test")) {
                Debug.LogError("Mission template name invalid: " + name);
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call, and arenas are matched by region reference.
        /// </summary>
        public static List<MissionItem> GetMissions(RegionData region)
        {
            List<MissionItem> missions = new List<MissionItem>();
            for (int i = 0; i < s_missions.Count; i++) {
                MissionItem mission = s_missions[i];
                if (mission != null && mission.arena.region == region) {
                    missions.Add(mission);
                }
            }
            return missions;
        }

        public static MissionItem GetActiveMission(ArenaInterface arena) {
            if (arena != null && s_missionsByArena.ContainsKey(arena.key)) {
                return s_missionsByArena[arena.key];
            }
            return null;
        }

        public static MissionTracker GetMissionTracker(ArenaInterface arena)
        {
            MissionItem mission = GetActiveMission(arena);
            if (mission != null) {
                return mission.GetTracker();
            }
            return null;
        }

        /// <summary>
        /// Forwards only items whose index still points at themselves in s_missions.
        /// </summary>
        public static void UpdateMission(MissionItem mission)
        {
            if (ValidateMission(mission)) {
                Master.instance.UpdateMission(mission);
            }
        }

        /// <summary>
        /// RemoveAt shifts later items down, so the loop rewrites their indexes. Removing index 1
        /// of four items turns the former 2 and 3 into 1 and 2.
        /// </summary>
        public static void RemoveMission(MissionItem mission)
        {
            if (!ValidateMission(mission)) {
                return;
            }

            int index = mission.index;
            s_missions.RemoveAt(index);
            s_missionsByArena.Remove(mission.arena.key);
            Master.instance.RemoveMission(mission);

            while (index < s_missions.Count) {
                MissionItem item = s_missions[index];
                item.FixIndex(index);
                ++index;
            }
        }

        /// <summary>
        /// Keeps an arena when its span overlaps the level window. For level 5 the window is 3..7:
        /// an arena spanning 1..3 passes, while one spanning 8..10 fails because its levelMin of 8
        /// exceeds 7. The dictionary drops repeated keys and then removes every arena that already
        /// holds an active mission.
        /// </summary>
        private static List<ArenaInterface> UnusedArenas(int level, RegionData region)
        {
            Dictionary<string, ArenaInterface> arenas = new Dictionary<string, ArenaInterface>();

            int levelMin = level - MissionData.LEVEL_RANGE;
            int levelMax = level + MissionData.LEVEL_RANGE;
            List<ArenaInterface> arenaList = RegionData.GetArenas();
            for (int i = 0; i < arenaList.Count; i++) {
                ArenaInterface arena = arenaList[i];
                if (arena != null && !arenas.ContainsKey(arena.key) && arena.region == region && arena.levelMax >= levelMin && arena.levelMin <= levelMax) {
                    arenas.Add(arena.key, arena);
                }
            }

            for (int i = 0; i < s_missions.Count; i++) {
                MissionItem mission = s_missions[i];
                if (mission != null && arenas.ContainsKey(mission.arena.key)) {
                    arenas.Remove(mission.arena.key);
                }
            }

            if (arenas.Count < 1) {
                Debug.LogError("Mission arenas list empty");
            }
            return new List<ArenaInterface>(arenas.Values);
        }

        /// <summary>
        /// The cursor wraps to zero and advances even when Create fails. AddMission has already
        /// ensured that s_tests is not empty.
        /// </summary>
        private static bool AddTestMission(RegionData region, List<ArenaInterface> arenas)
        {
            if (s_nextTest >= s_tests.Count) {
                s_nextTest = 0;
            }

            MissionItem mission = s_tests[s_nextTest].Create(s_missions.Count, 0, region, arenas);
            ++s_nextTest;
            if (mission != null) {
                s_missionsByArena.Add(mission.arena.key, mission);
                s_missions.Add(mission);
                UpdateMission(mission);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives up when the region already has a boss mission. Boss templates active elsewhere are
        /// collected so the same boss is not offered twice.
        /// </summary>
        private static bool AddBossMission(int level, RegionData region, List<ArenaInterface> arenas)
        {
            List<MissionBoss> bosses = new List<MissionBoss>();
            foreach (MissionItem item in s_missions) {
                MissionBoss boss = item.template as MissionBoss;
                if (boss != null) {
                    if (item.arena.region == region) {
                        return false;
                    }
                    bosses.Add(boss);
                }
            }

            // Bosses are slightly more difficult than other missions.
            int bossMax = Mathf.Min(level + 2, 10);

            // Only templates drawn before this call are recycled once the next list runs dry. Each
            // template is therefore tried at most once per call and the loop ends. Templates
            // skipped for their level or for repetition still move to prev.
            List<MissionBoss> defeated = new List<MissionBoss>(s_prevBosses);
            while (s_nextBosses.Count > 0 || defeated.Count > 0) {
                if (s_nextBosses.Count < 1) {
                    foreach (MissionBoss boss in defeated) {
                        s_prevBosses.Remove(boss);
                        s_nextBosses.Add(boss);
                    }
                    defeated.Clear();
                }
                if (s_nextBosses.Count < 1) {
                    break;
                }

                int index = Random.Range(0, s_nextBosses.Count);
                MissionBoss template = s_nextBosses[index];
                s_nextBosses.RemoveAt(index);
                s_prevBosses.Add(template);

                if (template.level > bossMax) {
                    continue;
                }

                bool repeated = false;
                foreach (MissionBoss boss in bosses) {
                    if (boss == template) {
                        repeated = true;
                        break;
                    }
                }
                if (repeated) {
                    continue;
                }

                // A null result counts as a failed draw and the loop tries another boss.
                MissionItem mission = template.Create(s_missions.Count, level, region, arenas);
                if (mission != null) {
                    s_missionsByArena.Add(mission.arena.key, mission);
                    s_missions.Add(mission);
                    UpdateMission(mission);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same draw-and-recycle scheme as AddBossMission, but takes the first template
        /// whose Create succeeds, without level or repeat checks.
        /// </summary>
        private static bool AddTemplateMission(int level, RegionData region, List<ArenaInterface> arenas)
        {
            List<MissionTemplate> defeated = new List<MissionTemplate>(s_prevTemplates);
            while (s_nextTemplates.Count > 0 || defeated.Count > 0) {
                if (s_nextTemplates.Count < 1) {
                    foreach (MissionTemplate prior in defeated) {
                        s_prevTemplates.Remove(prior);
                        s_nextTemplates.Add(prior);
                    }
                    defeated.Clear();
                }
                if (s_nextTemplates.Count < 1) {
                    break;
                }

                int index = Random.Range(0, s_nextTemplates.Count);
                MissionTemplate template = s_nextTemplates[index];
                s_nextTemplates.RemoveAt(index);
                s_prevTemplates.Add(template);

                MissionItem mission = template.Create(s_missions.Count, level, region, arenas);
                if (mission != null) {
                    s_missionsByArena.Add(mission.arena.key, mission);
                    s_missions.Add(mission);
                    UpdateMission(mission);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts a mission only when its index is in range and that slot holds this very object.
        /// </summary>
        private static bool ValidateMission(MissionItem mission)
        {
            if (mission == null) {
                Debug.LogError("Mission list item missing");
            } else if (mission.index < 0 || mission.index >= s_missions.Count) {
                Debug.LogError("Mission list item index invalid");
            } else if (s_missions[mission.index] != mission) {
                Debug.LogError("Mission list item mismatch");
            } else {
                return true;
            }
            return false;
        }
    }
}
