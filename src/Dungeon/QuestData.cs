/*
 * Serializable quest settings edited in the inspector: title, level, arena, prerequisite quest
 * assets, description and completion text, and reward data. The arena and prerequisites are stored
 * as ScriptableObjects and cast to their interfaces only when read. GetReward builds a Reward from
 * the reward data, the vocation's plunder and the text that matches the view.
 */
using System.Collections.Generic;
using UnityEngine;

using FunTileCore;

namespace Dungeon {

	[System.Serializable]
	public class QuestData {

		public enum View {
			DESCRIPTION,
			COMPLETION,
		}

		[SerializeField]						private string m_title;
		[SerializeField]						private int m_level;
		[SerializeField]						private UnityEngine.ScriptableObject m_arena;
		[SerializeField]						private List<UnityEngine.ScriptableObject> m_prerequisites;
		[SerializeField, TextArea(1, 5)]		private string m_description;
		[SerializeField, TextArea(1, 5)]		private string m_completion;
		[SerializeField]						private RewardData m_reward;

		public string title { get { return m_title; } }
		public int level { get { return m_level; } }
		/// <summary>
		/// The as cast yields null when the asset does not implement ArenaInterface.
		/// </summary>
		public ArenaInterface arena { get { return m_arena as ArenaInterface; } }

		public List<QuestInterface> GetPrerequisites(QuestInterface data) {
			var list = new List<QuestInterface>();
			for (int i = 0; i < m_prerequisites.Count; ++i) {										// asserts pre != null
				// Only assets that implement QuestInterface enter the list; any other asset is
				// logged by name and a null slot is logged by index, and neither stops the loop.
				var template = m_prerequisites[i] as QuestInterface;
				if (template != null) {
					list.Add(template);
				} else if (m_prerequisites[i] != null) {
					Debug.LogError("Quest prerequisite invalid: " + data.name + "[" + m_prerequisites[i].name + "]");
				} else {
					Debug.LogError("Quest prerequisite empty: " + data.name + "[" + i + "]");
				}
			}
			return list;
		}

		public Reward GetReward(VocationData vocation, View view) {
			int experience = m_reward.experience;
			var plunder = m_reward.GetPlunder(vocation);
			// DESCRIPTION selects the description text, and any other view, such as COMPLETION,
			// selects the completion text.
			var extract = (view == View.DESCRIPTION ? m_description : m_completion);
			// Commission is fixed at 100 for every quest.
			int commission = 100;
			return Reward.CreateReward(experience, commission, plunder, extract);
		}
	}
}
