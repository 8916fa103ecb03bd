/*
 * Shows the player's quests as a list of QuestItemModel rows beside a RewardModel panel.
 * TabInitialize reads the player's vocation from the save and fails without one. TabOpen fetches
 * and sorts the quests, spawns one row per quest with that vocation and OnChooseQuest as the
 * callback, then selects the first row. OnChooseQuest moves the outline to the clicked row and
 * shows its reward.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	public class QuestPopupModel : QuareVia.TabPopupModel
	{
		[SerializeField]
		private string m_title;
		[SerializeField]
		private AudioClip m_themeClip;
		[SerializeField]
		[Header("Quests")]
		private RectTransform m_itemContainer;
		[SerializeField]
		private QuestItemModel m_itemPrefab;
		[SerializeField]
		private RewardModel m_rewardModel;
		private VocationData m_vocation;
		private List<QuestNode> m_quests;
		private List<QuestItemModel> m_questModels = new List<QuestItemModel>();
		/// <summary>
		/// Vertical pitch between rows, recomputed on each TabOpen from the prefab height.
		/// </summary>
		private float m_nextSlotY;
		public override bool TabInitialize(TabBarModel tabBar)
		{
			m_vocation = null;
			PlayerSave playerSave = Master.instance.GetPlayerSave();
			if(playerSave != null)
			{
				m_vocation = VocationData.GetVocation(playerSave.vocation);
				if(m_vocation == null)
				{
					Debug.LogError("Quest popup vocation invalid: " + playerSave.vocation);
				}
			}
			else
			{
				Debug.LogError("Quest popup player missing");
			}
			return (m_vocation != null) && base.TabInitialize(tabBar);
		}
		public override bool TabOpen()
		{
			m_quests = QuestNode.GetQuests();
			// Sorts by state enum order, then by quest index, then by data name.
			m_quests.Sort((QuestNode itemA, QuestNode itemB) => {
				if(itemA.state < itemB.state)
				{
					return -1;
				}
				if(itemA.state > itemB.state)
				{
					return 1;
				}
				if(itemA.index < itemB.index)
				{
					return -1;
				}
				if(itemA.index > itemB.index)
				{
					return 1;
				}
				return itemA.data.name.CompareTo(itemB.data.name);
			});
			InitializePopup(m_title);
			RectTransform prefab = m_itemPrefab.GetComponent<RectTransform>();
			// Rows overlap by 8 units. A 40-high prefab gives a pitch of 32, so the row at index 2
			// sits at y = -64.
			m_nextSlotY = prefab.rect.height - 8;
			for(int index = 0; index < m_quests.Count; index++)
			{
				QuestItemModel itemModel = Instantiate(m_itemPrefab);
				m_questModels.Add(itemModel);
				itemModel.Initialize(m_vocation, m_itemContainer, index * -m_nextSlotY, m_quests[index], OnChooseQuest);
			}
			SetListSize(m_quests.Count);
			// Choosing the first row, or null for an empty list, also fills or clears the reward
			// panel.
			OnChooseQuest(m_questModels.Count > 0 ? m_questModels[0] : null);
			Master.instance.PlayTheme(m_themeClip);
			return base.TabOpen();
		}
		private void SetListSize(int index)
		{
			// The height covers index rows plus 8 units of padding, so 3 rows at pitch 32 give
			// 104. Models past that count are hidden.
			m_itemContainer.sizeDelta = new Vector2(0, (index * m_nextSlotY) + 8);
			for(; index < m_questModels.Count; index++)
			{
				m_questModels[index].gameObject.SetActive(false);
			}
		}
		private void OnChooseQuest(QuestItemModel item)
		{
			QuestItemModel chooseItem = null;
			for(int index = 0; index < m_quests.Count; index++)
			{
				QuestItemModel itemModel = m_questModels[index];
				if(item == itemModel)
				{
					chooseItem = itemModel;
					itemModel.SetOutline(true);
				}
				else
				{
					itemModel.SetOutline(false);
				}
			}
			if(chooseItem != null)
			{
				m_rewardModel.Initialize(chooseItem.reward);
			}
			else
			{
				m_rewardModel.Initialize(null);
			}
		}
	}
}
