/*
 * A mission template asset that places a single NPC in a dungeon arena. Create asks MissionData
 * for arenas that pass the DUNGEON filter, picks one at random and wraps it in a MissionNpcItem,
 * while Load rebuilds an item from a save that has an arena. GenerateTargetName and Populate both
 * look up the same m_npc entry in MonsterList, so an entry missing from the list gives null names
 * and a population count of 0. Rewards come from m_data unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

using QuareVia;
using FunTileCore;

namespace Dungeon {

	public class MissionNpc : ScriptableObject, MissionTemplate {

		public const string DATA_FOLDER = "Missions/Npcs";

		[SerializeField]															private MissionData m_data;
		[Header("NPC")]																
		[SerializeField]															private UnityEngine.ScriptableObject m_npc;
		[SerializeField]															private Sprite m_useIcon;

		string MissionTemplate.name => this.name;
		public string title => m_data.title;

		public MissionItem Create(int index, int level, RegionData region, List<ArenaInterface> arenas) {
			var filteredArenas = m_data.FilterArenas(arenas, region, MissionData.ArenaFilter.DUNGEON, this.name);
			// No arena passed the filter, so no mission item is offered; the caller receives null.
			if (filteredArenas.Count < 1) return null;
			// The integer overload of Random.Range excludes its upper bound, so with three arenas
			// select is 0, 1 or 2.
			int select = UnityEngine.Random.Range(0, filteredArenas.Count);
			return new MissionNpcItem(index, this, filteredArenas[select]);
		}

		/// <summary>
		/// Load previous dialog state.
		/// </summary>
		public MissionItem Load(int index, MissionSave save) {
			// Both the save and its arena must exist before an item can be rebuilt; each missing
			// part logs and yields null.
			if (save == null) {
				Debug.LogError("Mission NPC load save missing");
				return null;
			}
			if (save.arena == null) {
				Debug.LogError("Mission NPC load arena missing");
				return null;
			}
			return new MissionNpcItem(index, this, save);
		}

		/// <summary>
		/// Generate name and species for target.
		/// Moved to external method because save might need the value.
		/// </summary>
		public void GenerateTargetName(out MonsterName npcName, out SpeciesInterface npcSpecies) {
			var entry = MonsterList.GetMonster(m_npc);
			if (entry != null) {
				npcName = entry.template.GenerateName();
				npcSpecies = entry.template.species;
			} else {
				Debug.LogError("Mission NPC target naming failed: " + this.name);
				// Out parameters must be assigned on every path, so a failed lookup hands the
				// caller nulls for both name and species.
				npcName = null;
				npcSpecies = null;
			}
		}

		/// <summary>
		/// Returns how many pieces were placed: 1 once the NPC is on the board, otherwise 0 after
		/// logging which step failed. locations and overflow are not read here, and primary stays
		/// null on any failure.
		/// </summary>
		public int Populate(List<FunTileCore.RoleLocation> locations, List<MonsterEntry> overflow, MonsterName primaryName, out Piece primary) {
			primary = null;
			var entry = MonsterList.GetMonster(m_npc);
			if (entry != null) {
				var primaryLoc = new FunTileCore.RoleLocation();								// Location
				// GetRandomLocation fills primaryLoc through ref and reports whether a spot was
				// found.
				if (RoleNpc.GetRandomLocation(ref primaryLoc)) {								// Location
					primary = Npc.AddNpc(ref primaryLoc, entry, primaryName, m_useIcon);		// Location, Monster Template
					if (primary != null) return 1;												// Debug
					else Debug.LogError("Mission NPC add failed: " + this.name);												// Debug
				} else Debug.LogError("Mission NPC location missing: " + this.name);								// Debug
			} else Debug.LogError("Mission NPC invalid: " + this.name);									// Debug
			return 0;
		}

		public Reward GetReward(int level, VocationData vocation, MissionData.View view, MissionData.SubstituteDelegate substitue) {
			return m_data.GetReward(level, vocation, view, substitue);
		}
	}
}
