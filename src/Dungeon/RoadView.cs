/*
 * Map marker for a road junction. It shows badges for an available quest and an active mission on
 * that road, and forwards clicks, with the junction name and road data, to the RoadModel callback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
	public class RoadView : JunctionView
	{
		[SerializeField]
		private Image m_questIcon;
		[SerializeField]
		private Text m_questIndex;
		[SerializeField]
		private Image m_missionIcon;
		[SerializeField]
		private Text m_missionIndex;
		private string m_selectName;
		private RoadData m_selectData;
		private RoadModel.SelectHandler m_selectHandler;
		public void Initialize(Transform parent, string selectName, RoadData selectData, RoadModel.SelectHandler selectHandler)
		{
			InitializeJunction(parent);
			m_selectName = selectName;
			m_selectData = selectData;
			m_selectHandler = selectHandler;
			Refresh();
		}
		/// <summary>
		/// Both lookups run again on each call, so the badges reflect the current quest and mission
		/// lists.
		/// </summary>
		public override void Refresh()
		{
			QuestNode quest = QuestNode.GetAvailableQuest(m_selectData);
			MissionItem mission = MissionList.GetActiveMission(m_selectData);
			if(quest != null)
			{
				m_questIcon.enabled = true;
				// Indexes are shown one-based.
				m_questIndex.text = (quest.index + 1).ToString();
				m_questIndex.enabled = true;
				// When both badges show, the quest sits 24 units left and the mission 24 units
				// right. A lone badge is centred at 0.
				if(mission != null)
				{
					VectorSetX(m_questIcon.transform, -24);
					VectorSetX(m_questIndex.transform, -24);
				}
				else
				{
					VectorSetX(m_questIcon.transform, 0);
					VectorSetX(m_questIndex.transform, 0);
				}
			}
			else
			{
				m_questIcon.enabled = false;
				m_questIndex.enabled = false;
			}
			if(mission != null)
			{
				m_missionIcon.enabled = true;
				m_missionIndex.text = (mission.index + 1).ToString();
				m_missionIndex.enabled = true;
				if(quest != null)
				{
					VectorSetX(m_missionIcon.transform, 24);
					VectorSetX(m_missionIndex.transform, 24);
				}
				else
				{
					VectorSetX(m_missionIcon.transform, 0);
					VectorSetX(m_missionIndex.transform, 0);
				}
			}
			else
			{
				m_missionIcon.enabled = false;
				m_missionIndex.enabled = false;
			}
			base.Refresh();
		}
		public void OnButton()
		{
			// Without a handler, the click is logged and dropped.
			if(m_selectHandler == null)
			{
				Debug.LogError("RoadView has no delegate");
				return;
			}
			m_selectHandler(m_selectName, m_selectData);
		}
	}
}
