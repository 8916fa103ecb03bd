using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	public class QuestList : ScriptableObject {

		[SerializeField]										private List<UnityEngine.ScriptableObject> m_quests;

		/// <summary>
		/// Builds the quest graph once. A second call only logs.
		/// </summary>
		public void BuildGraph() {
			if (QuestNode.graphBuilt) {
				Debug.LogError("Quest graph already built");
			} else {
				// create nodes
				var list = new List<QuestNode>();
				for (int i = 0; i < m_quests.Count; ++i) {
					var quest = m_quests[i] as QuestInterface;															// can be null
					if (quest != null) {
						// The node index is the position in m_quests, counting skipped invalid
						// entries. With a null at 1, the next node gets 2.
						var node = QuestNode.CreateNode(i, quest);
						if (node != null) {
							list.Add(node);
						}
					} else {
						Debug.LogError("Quest invalid at index: " + i);
					}
				}
				// link nodes
				for (int i = 0; i < list.Count; ++i) {
					var iterator = list[i];
					iterator.LinkNode();
				}
				// complete quests that can be completed
				QuestNode.RebuildStates(QuareVia.BoolValidate.YES);														// asserts at least one has no prereq
			}
		}
	}
}
