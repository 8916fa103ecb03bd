using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	/// <summary>
	/// Node in a process-wide quest graph held in static lists; names must be unique.
	/// </summary>
	public class QuestNode {

		public enum State {
			AVAILABLE,
			PENDING,
			COMPLETE,
			NONE,
			REBUILD,
		}

		private static List<QuestNode> s_nodes = new List<QuestNode>();
		private static Dictionary<string, QuestNode> s_nodesByName = new Dictionary<string, QuestNode>();

		private int m_index;
		private QuestInterface m_quest;
		private List<QuestNode> m_prerequities = new List<QuestNode>();
		private State m_state = State.NONE;

		/// <summary>
		/// True once any node has been created, even before LinkNode or RebuildStates.
		/// </summary>
		public static bool graphBuilt { get { return s_nodes.Count > 0; } }

		public int index { get { return m_index; } }
		public QuestInterface data { get { return m_quest; } }
		public State state { get { return m_state; } }

		public static QuestNode CreateNode(int index, QuestInterface quest) {
			if (quest == null) {
				Debug.LogError("Quest data missing");
				return null;
			}
			// Duplicate names are rejected with null, because lookups in LinkNode go by name.
			if (s_nodesByName.ContainsKey(quest.name)) {
				Debug.LogError("Quest node duplicated: " + quest.name);
				return null;
			}
			var node = new QuestNode();
			node.m_index = index;
			node.m_quest = quest;
			s_nodes.Add(node);
			s_nodesByName.Add(node.data.name, node);
			return node;
		}

		/// <summary>
		/// Called after graph built, and every time a quest is completed.
		/// </summary>
		public static void RebuildStates(QuareVia.BoolValidate validate) {
			// All states are reset to NONE, then each unvisited node is resolved; prerequisites
			// resolve recursively first, so list order does not matter.
			if (s_nodes.Count > 0) {
				for (int i = 0; i < s_nodes.Count; ++i) {													// clear state
					s_nodes[i].m_state = State.NONE;
				}
				var searched = new List<QuestNode>();
				for (int i = 0; i < s_nodes.Count; ++i) {													// search forward from nodes without prerequisites
					var iterator = s_nodes[i];
					if (iterator.state == State.NONE) {
						// Cleared per root node; a node already resolved is not NONE and is
						// skipped, so searched only holds the current search.
						searched.Clear();																	// debug
						iterator.RebuildState(searched, validate);
					}
				}
			} else {
				Debug.LogError("Quest nodes empty");
			}
		}

		/// <summary>
		/// Called once by quest UI in pause menu.
		/// Although menu is a singleton, UI re-created every time menu opens.
		/// </summary>
		public static List<QuestNode> GetQuests() {
			// Returns a copy, so callers cannot change the registry.
			var quests = new List<QuestNode>();
			for (int i = 0; i < s_nodes.Count; ++i) {
				quests.Add(s_nodes[i]);
			}
			return quests;
		}

		/// <summary>
		/// Check for the stealth quest.
		/// </summary>
		public static bool AllQuestsComplete() {
			// True when there are no nodes.
			for (int i = 0; i < s_nodes.Count; ++i) {
				var quest = s_nodes[i];
				if (quest.state != State.COMPLETE) return false;
			}
			return true;
		}

		/// <summary>
		/// Called by arena loader to check if there are any unfulfilled quests.
		/// </summary>
		public static QuestNode GetAvailableQuest(ArenaInterface arena) {
			for (int i = 0; i < s_nodes.Count; ++i) {
				var quest = s_nodes[i];
				if (quest.m_quest.arena == arena) {
					// With showQuests set, the first quest for the arena is returned whatever its
					// state.
					if (quest.state == State.AVAILABLE || DebugSettingModel.showQuests) {
						return quest;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Called by arena loader to get tracker for quest.
		/// </summary>
		public static QuestTracker GetQuestTracker(ArenaInterface arena) {
			var node = GetAvailableQuest(arena);
			if (node != null) {
				return node.data.GetTracker(node);
			}
			return null;
		}

		/// <summary>
		/// Must run after every node is created, because prerequisites are looked up by name.
		/// Unknown names are logged and skipped.
		/// </summary>
		public void LinkNode() {
			List<QuestInterface> list = m_quest.GetPrerequisites();														// data.GetPrerequisites
			for (int i = 0; i < list.Count; ++i) {
				var prereqData = list[i];
				if (s_nodesByName.ContainsKey(prereqData.name)) {
					var node = s_nodesByName[prereqData.name];
					m_prerequities.Add(node);
				} else {
					Debug.LogError("Quest node prerequitite not found: " + m_quest.name + "->" + prereqData.name);
				}
			}
		}

		private void RebuildState(List<QuestNode> searched, QuareVia.BoolValidate validate) {
			if (searched.Contains(this)) {
				Debug.LogError("Quest circular prerequisite: " + searched[searched.Count - 1].data.name + "->" + m_quest.name);
				return;
			}
			searched.Add(this);
			// Marks the node as in progress. A prerequisite reached while still REBUILD falls to
			// the default case and is logged.
			m_state = State.REBUILD;
			var newState = State.AVAILABLE;
			if (validate == QuareVia.BoolValidate.NO) {														// CompleteQuest adds this test on first test
				if (Master.instance.IsQuestCompleted(m_quest)) {
					newState = State.COMPLETE;
				}
			}
			for (int i = 0; i < m_prerequities.Count; ++i) {
				var iterator = m_prerequities[i];
				if (iterator.m_state == State.NONE) {														// unvisited node
					iterator.RebuildState(searched, validate);
				}
				switch (iterator.m_state) {
				// Examples: prerequisites COMPLETE and AVAILABLE make this node PENDING; all
				// COMPLETE leaves it AVAILABLE, or COMPLETE if already completed.
				case State.COMPLETE:																		// ignore, leave self unmodified
					break;
				case State.AVAILABLE:																		// make self quest pending
				case State.PENDING:
					if (newState == State.COMPLETE) {														// expect all prerequities to be completed only after state
						Debug.LogError("Quest cannot be complete: " + m_quest.name);						// unlikely to happen, but recoverable
					}
					// A completed quest with an unfinished prerequisite is downgraded to PENDING
					// after the log.
					newState = State.PENDING;
					break;
				default:																					// debug
					Debug.LogError("Quest unexpected prerequisite: " + m_quest.name + "->" + iterator.data.name);
					break;
				}
			}
			m_state = newState;
		}
	}
}
