/*
 * One rescue mission in play, holding its template together with a generated target name and
 * species. The base item's level slot stores the encounter index: encounter reads that raw value,
 * while level is overridden to report the real level of that encounter. SubstituteTokens fills
 * captor, name and plunder tokens into the title and reward text.
 */
using UnityEngine;

using FunTileCore;

namespace Dungeon {
	public class MissionRescueItem : MissionItem {

		MissionRescue m_mission;
		MonsterName m_npcName;
		SpeciesInterface m_npcSpecies;

		public MissionRescueItem(int index, MissionRescue template, int encounter, ArenaInterface arena) {
			m_mission = template;
			m_mission.GenerateTargetName(out m_npcName, out m_npcSpecies);
			InitializeItem(index, SubstituteTokens(m_mission.title, null, MissionItem.Color.NO), encounter, arena); // leave color code intact
		}

		public MissionRescueItem(int index, MissionRescue template, MissionSave save) {
			m_mission = template;
			m_mission.GenerateTargetName(out m_npcName, out m_npcSpecies);
			// Species still comes from GenerateTargetName; only the name is replaced with the
			// saved one, so the restored target keeps its earlier name.
			m_npcName = save.targetName;								// overwrite name from save
			// save.level fills the slot the other constructor fills with the encounter index, so
			// it is read back through encounter.
			InitializeItem(index, SubstituteTokens(m_mission.title, null, MissionItem.Color.NO), save.level, save.arena); // leave color code intact
		}

		public override int level {
			get {
				// The lookup goes through the clamped GetEncounter; a null encounter reports level
				// 0.
				EncounterData encounter = m_mission.GetEncounter(this.encounter);
				return (encounter != null ? encounter.level : 0);
			}
		}

		public int encounter {
			get { return base.level; }
		}
		
		public MissionRescue mission {
			get { return m_mission; }
		}

		public MonsterName targetName {
			get { return m_npcName; }
		}

		public override MissionTemplate template {
			get { return m_mission; }
		}

		public override Reward GetReward(VocationData vocation, MissionData.View view) {
			// The item's own SubstituteTokens is passed as the delegate, so reward text receives
			// the same token replacements as the title, now with plunder.
			return m_mission.GetReward(this.level, vocation, view, SubstituteTokens);
		}

		public override MissionTracker GetTracker() {
			return new MissionRescueTracker(this);
		}

		/// <summary>
		/// Save dialog state to a file for loading.
		/// </summary>
		public override MissionSave GetSave() {
			return new MissionSave(this);
		}

		private string SubstituteTokens(string text, Plunder plunder, MissionItem.Color color) {
			text = SubstituteSpeciesAndRegion(text, "captor", color);
			text = SubstituteName(text, m_npcName, m_npcSpecies, color);
			text = SubstitutePlunder(text, plunder, color);
			return text;
		}
	}
}
