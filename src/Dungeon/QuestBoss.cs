/*
 * A quest asset built around a boss. QuestData supplies the title, level, arena, prerequisites and
 * reward, and m_denizens spawns the pieces. Populate places the leader first and returns it as
 * primary, which the quest tracker treats as its target, then adds brutes and a horde that share
 * one experience budget.
 */
using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	public class QuestBoss : ScriptableObject, QuestInterface {

		[SerializeField]					private QuestData m_data;
		[SerializeField]					private HordeData m_denizens;

		string QuestInterface.name { get { return this.name; } }
		public string title { get { return m_data.title; } }
		public int level { get { return m_data.level; } }
		public ArenaInterface arena { get { return m_data.arena; } }

		public List<QuestInterface> GetPrerequisites() {
			return m_data.GetPrerequisites(this);
		}

		public QuestTracker GetTracker(QuestNode node) {
			return new QuestBossTracker(node);
		}

		/// <remarks>
		/// Denizen will always be first entry in locations List.
		/// </remarks>
		public int Populate(List<FunTileCore.RoleLocation> locations, List<MonsterEntry> overflow, out Piece primary) {
			int populated = 0;
			primary = m_denizens.PopulateLeader(locations, null, ref populated);															// asserts encounter unexpected
			if (primary != null) {
				// The leader counts as one placed piece when it exists.
				populated++;
			} else {
				Debug.LogError("Quest has no boss: " + this.name);
			}
			// A single budget variable is passed by ref to both calls, so the horde sees whatever
			// value the brute call leaves behind.
			int experienceBudget = -1;
			// Monster locations are gathered after the leader has been placed.
			RoleMonster.GetLocations(Monster.Role.MONSTER, locations);
			populated += m_denizens.PopulateBrutes(locations, ref experienceBudget, overflow);
			populated += m_denizens.PopulateHorde(locations, ref experienceBudget, overflow);
			return populated;
		}

		public Reward GetReward(VocationData vocation, QuestData.View view) {
			return m_data.GetReward(vocation, view);
		}
	}
}
