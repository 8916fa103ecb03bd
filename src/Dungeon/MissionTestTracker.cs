using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	/// <summary>
	/// Test mission tracker. It never completes and never saves, so it is never removed.
	/// </summary>
	public class MissionTestTracker : MissionTracker {

		MissionTestItem m_test;

		public MissionTestTracker(MissionTestItem mission) {
			m_test = mission;
			InitialzeTracker(m_test);
		}

		public override void Populate(List<FunTileCore.RoleLocation> locations, List<MonsterEntry> overflow) {
			if (m_populated) {
				Debug.LogError("Mission test population repeated: " + m_test.mission.name);
			} else {
				// The returned count is discarded. The shown template always leaves primary null,
				// so the check only logs if that changes.
				m_test.mission.Populate(locations, overflow, out Piece primary);
				if (primary != null) {
					Debug.LogError("Mission test target piece unexpected: " + m_test.mission.name);
				}
				m_populated = true;
			}
		}

		/// <summary>
		/// Returns true when mission is ready to achieve (Mission completed, but reward not yet given).
		/// Only called when player has already killed a monster.
		/// </summary>
		/// <param name="destroyed">Monster that was killed.</param>
		public override bool UpdateCompletion(Player player, Piece destroyed) {
			// Kills never complete a test mission.
			return false;
		}

		/// <summary>
		/// Called only once, after fulfilled.
		/// </summary>
		/// <param name="removed">True when the completed tracker should be removed from the game scene.</param>
		public override bool UpdateSave(out bool removed) {
			removed = false;
			return false;
		}
	}
}
