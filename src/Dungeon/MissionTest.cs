/*
 * A test mission template that spawns one chosen monster in the arena of a configured road. Create
 * succeeds only when the given arenas include that road's arena, matched by key. Title and level
 * are derived from the monster asset and its MonsterList entry. Load always refuses, because test
 * items produce no save. Populate places the monster in the ordinary monster role and leaves
 * primary null, so there is no target piece.
 */
using System.Collections.Generic;
using UnityEngine;

using QuareVia;
using FunTileCore;

namespace Dungeon {

	public class MissionTest : ScriptableObject, MissionTemplate {

		public const string DATA_FOLDER = "Missions/Tests";

		[SerializeField]									private RoadData m_road;
		[SerializeField]									private UnityEngine.ScriptableObject m_monster;

		string MissionTemplate.name => this.name;
		public string title {
			get {
				// Falls back to "Test UNKNOWN" when m_monster is not a MonsterTemplate.
				var name = "UNKNOWN";
				if (m_monster is MonsterTemplate) {
					var template = m_monster as MonsterTemplate;
					name = template.displayName.Full(template.species);
				}
				return "Test " + name;
			}
		}
		public int level {
			get {
				var entry = MonsterList.GetMonster(m_monster);															// same as contains
				if (entry != null) {
					return entry.level;
				}
				// A monster absent from MonsterList reports level 0.
				return 0;
			}
		}

		/// <summary>
		/// Accepts every level and region.
		/// </summary>
		public bool HasArena(int level, RegionData region) {
			return true;
		}

		public MissionItem Create(int index, int level, RegionData region, List<ArenaInterface> arenas) {
			if (m_road != null) {
				for (int i = 0; i < arenas.Count; ++i) {
					var arena = arenas[i];
					// The first arena whose key matches the road's arena is used; null arenas are
					// skipped, and a missing road returns null.
					if (arena != null && arena.key == m_road.arena.key) {
						return new MissionTestItem(index, this, arena);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Load previous dialog state.
		/// </summary>
		public MissionItem Load(int index, MissionSave save) {
			Debug.LogError("Mission test save unexpected");
			return null;
		}

		/// <remarks>
		/// Monster will always be first entry in locations List.
		/// </remarks>
		public int Populate(List<FunTileCore.RoleLocation> locations, List<MonsterEntry> overflow, out Piece primary) {
			// primary is never assigned here; MissionTestTracker logs if a piece comes back.
			primary = null;
			var entry = MonsterList.GetMonster(m_monster);
			if (entry != null) {
				RoleMonster.GetLocations(Monster.Role.MONSTER, locations);													// expect pieces to be added in order
				RoleNpc.GetRemainingLocations(locations);
				// The whole locations list is passed, and per the remarks the monster takes its
				// first entry. A successful add returns 1.
				var monster = Monster.AddMonster(locations, entry, Monster.Role.MONSTER, null);								// role, encounter
				if (monster != null) return 1;																				// Debug
				else Debug.LogError("Mission test add failed: " + this.name);												// Debug
			} else Debug.LogError("Mission test monster invalid: " + this.name);											// Debug
			return 0;
		}

		public Reward GetReward(int level, VocationData vocation, MissionData.View view) {
			// A fixed reward that ignores level, vocation and view, with the title as its text.
			return Reward.CreateReward(1, 1, null, title);
		}
	}
}
