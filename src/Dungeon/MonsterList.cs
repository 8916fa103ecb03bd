/*
 * Builds a registry of monster entries, level bands and encounters from the serialized lists of
 * one asset, then answers level-based queries through static methods. InitializeLists must run
 * once before those queries. It checks the level table, turns each template into an entry, assigns
 * levels to regular monsters and bosses, groups encounters by level, and sets s_instance last.
 * GetExperienceBudget, GetMissionReward, PopulateEncounter and GetGoldDrop read the level table
 * through s_instance, logging and then clamping any level outside it. GetMonster reads only the
 * static dictionary. All registry state is static, so every MonsterList asset shares it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	public class MonsterList : ScriptableObject, MonsterListInterface
	{
		public const string DATA_FOLDER = "Monsters";

		public const string RESOURCE_FOLDER = "Dungeon/Monsters";

		/// <summary>
		/// Ordered level bands, where the list index is the level. InitializeLists expects
		/// experienceMax and experienceBudget to rise strictly from one band to the next.
		/// </summary>
		[SerializeField] private List<MonsterLevelList>    m_levels;

		/// <summary>
		/// Typed as ScriptableObject so any asset can be assigned. Slots that are not a
		/// MonsterTemplate, or that yield no entry, are logged by index and skipped.
		/// </summary>
		[SerializeField] private List<ScriptableObject>    m_monsters;
		[SerializeField] private List<ScriptableObject>    m_bosses;
		[SerializeField] private List<ScriptableObject>    m_npcs;

		[SerializeField] private List<EncounterData>       m_encounters;

		[SerializeField] private List<ScriptableObject>    m_missions;

		private static MonsterList							s_instance       = null;
		/// <summary>
		/// Maps each registered template (monster, boss, NPC or mission) to its entry.
		/// Dictionary.Add throws if a template is listed twice, which aborts InitializeLists before
		/// s_instance is set.
		/// </summary>
		private static Dictionary<MonsterTemplate, MonsterEntry> s_allMonsters = new Dictionary<MonsterTemplate, MonsterEntry>();
		/// <summary>
		/// Holds only regular monsters and bosses. NPC and mission entries can be reached only
		/// through GetMonster.
		/// </summary>
		private static List<MonsterEntry>					s_listMonsters   = new List<MonsterEntry>();
		/// <summary>
		/// Encounters grouped by level. A level with no valid encounter has no key at all.
		/// </summary>
		private static Dictionary<int, List<EncounterData>> s_levelEncounters = new Dictionary<int, List<EncounterData>>();

		public void InitializeLists()
		{
			// s_instance is assigned only at the very end, so this guard rejects a second call
			// after a completed run, whichever asset it is called on.
			if (s_instance != null)
			{
				Debug.LogError("Monster lists already initialized");
				return;
			}

			// Both priors start at 0, so the first band also needs positive values. For example,
			// maxima of 100, 250 and 200 log index 2. Failures are only logged, and the loop
			// continues.
			int experiencePrior = 0;
			int budgetPrior = 0;
			for (int i = 0; i < m_levels.Count; i++)
			{
				MonsterLevelList level = m_levels[i];
				if (level.experienceMax <= experiencePrior || level.experienceBudget <= budgetPrior)
				{
					Debug.LogError("Monster level experience decreases: " + i);
				}
				experiencePrior = level.experienceMax;
				budgetPrior = level.experienceBudget;
			}

			for (int i = 0; i < m_monsters.Count; i++)
			{
				MonsterTemplate tuning = m_monsters[i] as MonsterTemplate;
				MonsterEntry entry = null;
				if (tuning != null)
				{
					entry = tuning.GetEntry();
				}
				if (entry != null)
				{
					// SetLevel returns m_levels.Count when the experience exceeds every band.
					// Regular monsters are then pinned to the top level.
					int level = SetLevel(entry);
					if (level >= m_levels.Count)
					{
						Debug.LogError("Monster exceeds highest level experience: " + entry.template.name);
						level = m_levels.Count - 1;
						entry.SetLevel(level);
					}
					s_allMonsters.Add(tuning, entry);
					s_listMonsters.Add(entry);
				}
				else
				{
					Debug.LogError("Monster index missing: " + i);
				}
			}

			for (int i = 0; i < m_bosses.Count; i++)
			{
				MonsterTemplate tuning = m_bosses[i] as MonsterTemplate;
				MonsterEntry entry = null;
				if (tuning != null)
				{
					entry = tuning.GetEntry();
				}
				if (entry != null)
				{
					// Unlike regular monsters, a boss past the top band is only logged, and its
					// level stays as SetLevel assigned it.
					int level = SetLevel(entry);
					if (level >= m_levels.Count)
					{
						Debug.LogError("Monster boss exceeds highest level experience: " + entry.template.name);
					}
					s_allMonsters.Add(tuning, entry);
					s_listMonsters.Add(entry);
				}
				else
				{
					Debug.LogError("Monster boss index missing: " + i);
				}
			}

			for (int i = 0; i < m_npcs.Count; i++)
			{
				MonsterTemplate tuning = m_npcs[i] as MonsterTemplate;
				MonsterEntry entry = null;
				if (tuning != null)
				{
					entry = tuning.GetEntry();
				}
				if (entry != null)
				{
					// NPC entries get no level and are not added to s_listMonsters. Mission
					// entries below are treated the same way.
					s_allMonsters.Add(tuning, entry);
				}
				else
				{
					Debug.LogError("Monster NPC index missing: " + i);
				}
			}

			for (int i = 0; i < m_encounters.Count; i++)
			{
				EncounterData encounter = m_encounters[i];
				// Encounters whose level falls outside the band table are logged and dropped, so
				// PopulateEncounter never picks them.
				if (encounter.level >= 0 && encounter.level < m_levels.Count)
				{
					List<EncounterData> levelEncounters;
					if (!s_levelEncounters.ContainsKey(encounter.level))
					{
						levelEncounters = new List<EncounterData>();
						s_levelEncounters.Add(encounter.level, levelEncounters);
					}
					else
					{
						levelEncounters = s_levelEncounters[encounter.level];
					}
					levelEncounters.Add(encounter);
				}
				else
				{
					Debug.LogError("Encounter level out of range: " + encounter.name);
				}
			}

			for (int i = 0; i < m_missions.Count; i++)
			{
				MonsterTemplate tuning = m_missions[i] as MonsterTemplate;
				MonsterEntry entry = null;
				if (tuning != null)
				{
					entry = tuning.GetEntry();
				}
				if (entry != null)
				{
					s_allMonsters.Add(tuning, entry);
				}
				else
				{
					Debug.LogError("Monster mission index missing: " + i);
				}
			}

			s_instance = this;
		}

		public List<MonsterEntry> GetListItems()
		{
			// Returns a new list each call, so callers may reorder or trim it without altering the
			// shared registry.
			List<MonsterEntry> items = new List<MonsterEntry>();
			for (int i = 0; i < s_listMonsters.Count; i++)
			{
				items.Add(s_listMonsters[i]);
			}

			return items;
		}

		public static int GetExperienceBudget(int level)
		{
			if (s_instance == null)
			{
				Debug.LogError("Monster list not initialized");
				return 0;
			}

			// A level outside the table is logged, then clamped. For example, with 5 bands a
			// request for level 7 reads band 4.
			int maxLevel = s_instance.m_levels.Count - 1;
			if (level < 0 || level > maxLevel)
			{
				Debug.LogError("Experience budget level clamped [0-" + maxLevel + "]: " + level);
			}
			level = Mathf.Clamp(level, 0, maxLevel);
			return s_instance.m_levels[level].experienceBudget;
		}

		public static void GetMissionReward(int level, out int experience, out int gold)
		{
			// Fallback reward, returned as is when the registry has not been initialized.
			experience = 10;
			gold = 1;
			if (s_instance == null)
			{
				Debug.LogError("Monster list not initialized");
				return;
			}

			int maxLevel = s_instance.m_levels.Count - 1;
			if (level < 0 || level > maxLevel)
			{
				Debug.LogError("Mission reward level clamped [0-" + maxLevel + "]: " + level);
			}
			level = Mathf.Clamp(level, 0, maxLevel);
			MonsterLevelList levelList = s_instance.m_levels[level];
			experience = levelList.missionExperience;
			gold = levelList.missionGold;
		}

		public static MonsterEntry GetMonster(ScriptableObject monster)
		{
			// Does not check s_instance. Before InitializeLists the dictionary is empty, so every
			// lookup logs and returns null.
			if (monster is MonsterTemplate)
			{
				MonsterTemplate tuning = monster as MonsterTemplate;
				if (s_allMonsters.ContainsKey(tuning))
				{
					return s_allMonsters[tuning];
				}
				else
				{
					Debug.LogError("MonsterTemplate missing: " + monster.name);
				}
			}
			else
			{
				Debug.LogError("MonsterTemplate invalid: " + (monster != null ? monster.name : "null"));
			}
			return null;
		}

		public static int PopulateEncounter(int level, List<FunTileCore.RoleLocation> locations)
		{
			if (s_instance == null)
			{
				Debug.LogError("Monster list not initialized");
				return 0;
			}

			int maxLevel = s_instance.m_levels.Count - 1;
			if (level < 0 || level > maxLevel)
			{
				Debug.LogError("Encounter level clamped [0-" + maxLevel + "]: " + level);
			}
			level = Mathf.Clamp(level, 0, maxLevel);
			// A level with no key and a level with an empty list both end by logging and returning
			// 0.
			if (s_levelEncounters.ContainsKey(level))
			{
				List<EncounterData> levelEncounters = s_levelEncounters[level];
				if (levelEncounters.Count > 0)
				{
					// Random.Range with int arguments excludes the upper bound, so each encounter
					// of the level is equally likely.
					int encounterIndex = Random.Range(0, levelEncounters.Count);
					EncounterData encounter = levelEncounters[encounterIndex];
					// Passes on PopulateHorde's result unchanged. Every other path returns 0.
					return encounter.PopulateHorde(locations);
				}
				else
				{
					Debug.LogError("Encounters empty for level: " + level);
				}
			}
			else
			{
				Debug.LogError("Encounters missing for level: " + level);
			}

			return 0;
		}

		public static TreasureData GetGoldDrop(int level)
		{
			if (s_instance == null)
			{
				Debug.LogError("Monster list not initialized");
				return null;
			}

			int maxLevel = s_instance.m_levels.Count - 1;
			if (level < 0 || level > maxLevel)
			{
				Debug.LogError("Drop level clamped [0-" + maxLevel + "]: " + level);
			}
			level = Mathf.Clamp(level, 0, maxLevel);
			// The clamped band decides which gold drop comes back. RodentInstance and
			// SlimeInstance treat a null result as no gold.
			return s_instance.m_levels[level].GetGoldDrop();
		}

		private int SetLevel(MonsterEntry entry)
		{
			// Finds the first band whose experienceMax is at least the entry's experience. For
			// example, maxima of 100, 250 and 500 give level 1 for 180, and 3 (one past the end)
			// for 600. The result is also stored on the entry.
			int level = 0;
			for (; level < m_levels.Count; ++level)
			{
				if (entry.experience <= m_levels[level].experienceMax)
				{
					break;
				}
			}
			entry.SetLevel(level);
			return level;
		}

		/// <summary>
		/// Explicit implementation that exposes the Unity asset name through the interface.
		/// </summary>
		string MonsterListInterface.name { get { return name; } }
	}
}
