using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	/// <summary>
	/// Rescue mission tracker. The mission completes when the target piece is destroyed, and other
	/// kills are counted against the number Populate created.
	/// </summary>
	public class MissionRescueTracker : MissionTracker {

		MissionRescueItem m_rescue;
		Piece m_target;
		int m_monsters;
		int m_destroyed;

		public MissionRescueTracker(MissionRescueItem mission) {
			m_rescue = mission;
			m_target = null;
			m_monsters = 0;
			m_destroyed = 0;
			InitialzeTracker(m_rescue);
		}

		public override void Populate(List<FunTileCore.RoleLocation> locations, List<MonsterEntry> overflow) {
			if (m_populated) {
				Debug.LogError("Mission rescue population repeated: " + m_rescue.mission.name);
			} else {
				// The returned count only serves the kill checks below, which log mismatches but
				// never change the outcome.
				m_monsters = m_rescue.mission.Populate(m_rescue.encounter, ref locations, ref overflow, m_rescue.targetName, out m_target);	// return number created
				if (m_target == null) {
					Debug.LogError("Mission rescue NPC missing: " + m_rescue.mission.name);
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
			if (!this.completed) {
				if (destroyed == m_target) {
					var reward = m_rescue.GetReward(player.vocationData, MissionData.View.COMPLETED);
					HandleCompletion(player, reward);
					// Completion is not blocked by monsters still alive; this only logs.
					if (m_destroyed < m_monsters) {
						Debug.LogError("Mission rescue complete before all destroyed: " + m_rescue.mission.name);
					}
				} else {
					++m_destroyed;
					if (m_destroyed > m_monsters) {
						Debug.LogError("Mission rescue destroyed extra: " + m_rescue.mission.name);
					}
				}
			}
			// Once completed, further kills are ignored and true keeps being returned.
			return this.completed;
		}

		/// <summary>
		/// Called only once, after completed and rewarded.
		/// </summary>
		public override bool UpdateFulfilled() {
			if (base.UpdateFulfilled()) {
				// complete mission
				if (m_target != null && m_target is Npc) {
					(m_target as Npc).CompleteUsedAction();
				} else {
					Debug.LogError("Mission rescue fulfilled without target: " + m_rescue.mission.name);
				}
				GameScene.instance.NpcFulfilled(GameScene.Tracked.MISSION);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called only once, after fulfilled.
		/// </summary>
		/// <param name="removed">True when the completed tracker should be removed from the game scene.</param>
		public override bool UpdateSave(out bool removed) {
			removed = false;
			if (HandleSave()) {
				// Only a completed and rewarded mission is removed after saving. Otherwise it
				// stays and false is returned.
				if (this.completed && this.rewarded) {
					Master.instance.RemoveMission(m_rescue);
					removed = true;
					return true;
				} else if (this.completed) {
					Debug.LogError("Mission rescue completed without reward: " + m_rescue.mission.name);
				}
			}
			return false;
		}
	}
}
