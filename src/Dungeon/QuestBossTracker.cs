/*
 * A boss quest tracker that keeps the base QuestTracker behaviour, adding no NPC step when the
 * quest is fulfilled.
 */
using UnityEngine;

using FunTileCore;

namespace Dungeon {
	public class QuestBossTracker : QuestTracker {

		public QuestBossTracker(QuestNode quest) : base(quest) { }

		public override bool UpdateFulfilled() {
			return base.UpdateFulfilled();
		}
	}
}
