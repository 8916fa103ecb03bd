/*
 * Base tracker for one quest in the loaded arena, which moves through populate, completion,
 * reward, fulfilment and save. Each step checks flags set by earlier steps and logs instead of
 * acting when it is called out of order or repeated. Populate records the quest's primary piece as
 * the target, and destroying that piece marks the quest completed (a non-null reward) and grants
 * experience at once. Plunder follows in UpdateReward, and UpdateSave reports the completed quest
 * to Master.
 */
using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	public abstract class QuestTracker {

		QuestNode m_quest;
		bool m_populated;
		Piece m_target;
		Reward m_reward;
		bool m_rewarded;
		bool m_fulfilled;
		bool m_saved;

		public QuestTracker(QuestNode quest) {
			m_quest = quest;
			m_populated = false;
			m_target = null;
			m_reward = null;
			m_rewarded = false;
			m_fulfilled = false;
			m_saved = false;
		}

		/// <summary>
		/// Completion is derived from the reward, so a null reward from GetReward leaves the quest
		/// incomplete and a later kill of the target tries again.
		/// </summary>
		public bool completed { get { return (m_reward != null); } }
		public Reward reward { get { return m_reward; } }
		public bool rewarded { get { return m_rewarded; } }
		public bool saved { get { return m_saved; } }

		protected QuestNode quest { get { return m_quest; } }
		protected Piece target { get { return m_target; } }

		public void Populate(List<FunTileCore.RoleLocation> locations, List<MonsterEntry> overflow) {
			if (m_populated) {
				Debug.LogError("Quest population repeated: " + m_quest.data.name);
			} else {
				// m_target is filled through the out parameter; m_populated is set even when no
				// target came back, so population is never retried.
				m_quest.data.Populate(locations, overflow, out m_target);
				if (m_target == null) {
					Debug.LogError("Quest target piece missing: " + m_quest.data.name);
				}
				m_populated = true;
			}
		}

		/// <summary>
		/// Returns true when quest is ready to achieve (Quest completed, but reward not yet given).
		/// Only called when player has already killed a monster.
		/// </summary>
		/// <param name="destroyed">Monster that was killed.</param>
		public bool UpdateCompletion(Player player, Piece destroyed) {
			if (!this.completed) {
				if (destroyed == m_target) {
					m_reward = m_quest.data.GetReward(player.vocationData, QuestData.View.COMPLETION);
					if (m_reward != null) {
						// Experience is granted at completion, before UpdateReward, which handles
						// only plunder.
						player.AddExperience(m_reward.experience);
					} else {
						Debug.LogError("Quest reward missing: " + m_quest.data.name);
					}
				}
			}
			return this.completed;
		}

		/// <summary>
		/// Called only once, after completed.
		/// </summary>
		public void UpdateReward(Player player) {
			if (!this.completed) {
				Debug.LogError("Quest reward before completion: " + m_quest.data.name);
			} else if (this.rewarded) {
				Debug.LogError("Quest reward repeated: " + m_quest.data.name);
			} else {
				// A missing plunder is logged, but rewarded is still set, so fulfilment and saving
				// can proceed.
				if (m_reward.plunder != null) {
					player.inventory.AddDrop(Inventory.AutoSell.DISABLED, m_reward.plunder, null);
					GameScene.instance.RefreshPlunder(m_reward.plunder);
				} else {
					Debug.LogError("Quest reward plunder missing: " + m_quest.data.name);
				}
				m_rewarded = true;
			}
		}

		/// <summary>
		/// Called only once, after rewarded.
		/// </summary>
		public virtual bool UpdateFulfilled() {
			// Requires completed and rewarded and not yet fulfilled; true is returned only on the
			// first valid call, and subclasses act only on true.
			if (!this.completed) {
				Debug.LogError("Quest fulfill before completion: " + m_quest.data.name);
			} else if (!this.rewarded) {
				Debug.LogError("Quest fulfill before reward: " + m_quest.data.name);
			} else if (m_fulfilled) {
				Debug.LogError("Quest fulfill repeated: " + m_quest.data.name);
			} else {
				m_fulfilled = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called only once, after rewarded.
		/// </summary>
		public void UpdateSave() {
			// Calls made before completion return silently without a log, and fulfilment is not
			// checked here.
			if (this.completed) {
				if (!this.rewarded) {
					Debug.LogError("Quest save before reward: " + m_quest.data.name);
				} else if (this.saved) {
					Debug.LogError("Quest save repeated: " + m_quest.data.name);
				} else {
					// Master records the quest as completed, and saved then blocks a repeat.
					Master.instance.CompleteQuest(m_quest.data);
					m_saved = true;
				}
			}
		}
	}
}
