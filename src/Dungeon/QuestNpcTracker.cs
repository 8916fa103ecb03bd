/*
 * A quest tracker for NPC targets. Once the base class accepts fulfilment, it completes the target
 * Npc's used action and tells the scene that a quest NPC was fulfilled.
 */
using UnityEngine;

using FunTileCore;

namespace Dungeon {
	public class QuestNpcTracker : QuestTracker {

		public QuestNpcTracker(QuestNode quest) : base(quest) { }

		public override bool UpdateFulfilled() {
			if (base.UpdateFulfilled()) {
				// complete quest
				if (target != null && target is Npc) {
					(target as Npc).CompleteUsedAction();
				} else {
					Debug.LogError("Quest NPC fulfilled without target: " + quest.data.name);
				}
				// The scene is notified even when the target is missing or is not an Npc; only the
				// NPC step is skipped.
				GameScene.instance.NpcFulfilled(GameScene.Tracked.QUEST);
				return true;
			}
			return false;
		}
	}
}
