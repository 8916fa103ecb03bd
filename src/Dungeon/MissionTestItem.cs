/*
 * A test mission instance whose title and level are copied from the template when it is
 * constructed. It creates a MissionTestTracker and supplies no save.
 */
using UnityEngine;

using FunTileCore;

namespace Dungeon {
	public class MissionTestItem : MissionItem {

		MissionTest m_mission;

		public MissionTestItem(int index, MissionTest template, ArenaInterface arena) {
			m_mission = template;
			InitializeItem(index, m_mission.title, m_mission.level, arena);
		}

		public MissionTest mission {
			get { return m_mission; }
		}

		public override MissionTemplate template {
			get { return m_mission; }
		}

		public override Reward GetReward(VocationData vocation, MissionData.View view) {
			return m_mission.GetReward(this.level, vocation, view);
		}

		public override MissionTracker GetTracker() {
			return new MissionTestTracker(this);
		}

		/// <summary>
		/// Save dialog state to a file for loading.
		/// </summary>
		public override MissionSave GetSave() {
			// No save is produced, which matches MissionTest.Load rejecting every save.
			return null;
		}
	}
}
