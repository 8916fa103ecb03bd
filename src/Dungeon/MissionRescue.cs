/*
 * A template for a rescue mission on a road arena: one NPC is placed together with a horde from
 * one of the template's encounters. Create picks a random road arena, then a random encounter
 * whose level fits both the requested level and that arena's range, and gives the item the
 * encounter's position in m_encounters. Populate places the NPC first, then gathers monster
 * locations and the remaining NPC locations and passes them to the chosen encounter to fill.
 * GetEncounter clamps the stored index, so an index past the end maps to the last encounter.
 */
using System.Collections.Generic;
using UnityEngine;

using QuareVia;
using FunTileCore;

namespace Dungeon {

	public class MissionRescue : ScriptableObject, MissionTemplate {

		public const string DATA_FOLDER = "Missions/Rescues";

		[SerializeField]									private MissionData m_data;
		[SerializeField]																	[Header("Rescue")]
		private UnityEngine.ScriptableObject m_npc;
		[SerializeField]									private Sprite m_useIcon;
		[SerializeField]									private List<EncounterData> m_encounters;

		string MissionTemplate.name => this.name;
		public string title => m_data.title;

		public MissionItem Create(int index, int level, RegionData region, List<ArenaInterface> arenas) {
			// The ROAD filter is what separates rescue arenas from the dungeon arenas that
			// MissionNpc uses.
			var filteredArenas = m_data.FilterArenas(arenas, region, MissionData.ArenaFilter.ROAD, this.name);
			if (filteredArenas.Count < 1) return null;
			int select = UnityEngine.Random.Range(0, filteredArenas.Count);
			var arena = filteredArenas[select];
			
			// Encounters are filtered against the chosen arena, so an arena with no fitting
			// encounter makes Create return null even though an arena was found.
			var filteredEncounters = GetEncounters(level, arena);
			if (filteredEncounters.Count < 1) return null;
			select = UnityEngine.Random.Range(0, filteredEncounters.Count);
			// IndexOf maps the filtered choice back to its position in the full m_encounters list,
			// because the item keeps that index and resolves it later through GetEncounter.
			return new MissionRescueItem(index, this, m_encounters.IndexOf(filteredEncounters[select]), arena);
		}

		/// <summary>
		/// Load previous dialog state.
		/// </summary>
		public MissionItem Load(int index, MissionSave save) {
			if (save == null) {
				Debug.LogError("Mission rescue load save missing");
				return null;
			}
			if (save.arena == null) {
				Debug.LogError("Mission rescue load arena missing");
				return null;
			}
			return new MissionRescueItem(index, this, save);
		}

		/// <summary>
		/// Generate name and species for target.
		/// Moved to external method because save might need the value.
		/// </summary>
		public  void GenerateTargetName(out MonsterName npcName, out SpeciesInterface npcSpecies) {
			var entry = MonsterList.GetMonster(m_npc);
			if (entry != null) {
				npcName = entry.template.GenerateName();
				npcSpecies = entry.template.species;
			} else {
				Debug.LogError("Mission rescue target naming failed: " + this.name);
				npcName = null;
				npcSpecies = null;
			}
		}

		public EncounterData GetEncounter(int encounter) {
			// Clamping bounds the index to the list: with three encounters, a stored 7 resolves to
			// entry 2 and a stored -1 to entry 0.
			encounter = Mathf.Clamp(encounter, 0, m_encounters.Count - 1);
			return m_encounters[encounter];
		}

		/// <summary>
		/// The returned count covers only the horde from PopulateHorde; the NPC itself is never
		/// counted. The rescue tracker compares this count with its kill tally.
		/// </summary>
		public int Populate(int encounter, ref List<FunTileCore.RoleLocation> locations, ref List<MonsterEntry> overflow, MonsterName primaryName, out Piece primary) {
			primary = null;
			var entry = MonsterList.GetMonster(m_npc);
			if (entry != null) {
				var primaryLoc = new FunTileCore.RoleLocation();
				if (RoleNpc.GetRandomLocation(ref primaryLoc)) {								// Location
					primary = Npc.AddNpc(ref primaryLoc, entry, primaryName, m_useIcon);		// Location, Monster Template
					if (primary != null) {
						// These lists are gathered only after the NPC has been placed, so they are
						// built with the NPC already on the board.
						RoleMonster.GetLocations(Monster.Role.MONSTER, locations);
						RoleNpc.GetRemainingLocations(locations);
						var myEncounter = GetEncounter(encounter);
						if (myEncounter == null) return 0;
						return myEncounter.PopulateHorde(locations);							// allow more than one monster
					} else {
						Debug.LogError("Mission rescue add failed: " + this.name);													// Debug
					}
				} else {
					Debug.LogError("Mission rescue location missing: " + this.name);												// Debug
				}
			} else {
				Debug.LogError("Mission rescue invalid: " + this.name);														// Debug
			}
			return 0;
		}

		public Reward GetReward(int level, VocationData vocation, MissionData.View view, MissionData.SubstituteDelegate substitue) {
			return m_data.GetReward(level, vocation, view, substitue);
		}

		public List<EncounterData> GetEncounters(int level, ArenaInterface arena) {
			// The window is the overlap of level ± LEVEL_RANGE with the arena's own range; for a
			// range of 2, level 5 and an arena spanning 4 to 10 give 4 to 7.
			int levelMin = Mathf.Max(level - MissionData.LEVEL_RANGE, arena.levelMin);
			int levelMax = Mathf.Min(level + MissionData.LEVEL_RANGE, arena.levelMax);
			var filteredEncounters = new List<EncounterData>();
			for (int i = 0; i < m_encounters.Count; ++i) {
				var encounter = m_encounters[i];
				// Both bounds are inclusive. When the overlap is empty (levelMin above levelMax),
				// nothing matches and the empty list makes Create return null.
				if (encounter.level >= levelMin && encounter.level <= levelMax) {
					filteredEncounters.Add(encounter);
				}
			}
			return filteredEncounters;
		}
	}
}
