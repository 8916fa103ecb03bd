/*
 * Fills one row of the quest list from a QuestNode and reports clicks back to whoever built the
 * row. Initialize places the row in the list, caches the quest, its reward and the select
 * callback, and colours the texts by quest state. A null quest gives a greyed placeholder that
 * cannot be clicked. OnItemButton hands the row itself to that callback, and the owner then moves
 * the highlight with SetOutline.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
	public class QuestItemModel : MonoBehaviour
	{
		[SerializeField]
		[Header("UI")]
		private RectTransform m_rectTransform;
		[SerializeField]
		[Header("Actions")]
		private QuareVia.InputButton m_itemButton;
		[SerializeField]
		[Header("Display")]
		private Text m_index;
		[SerializeField]
		private Text m_name;
		[SerializeField]
		private Text m_levelLabel;
		[SerializeField]
		private Text m_levelText;
		[SerializeField]
		private Text m_state;
		[SerializeField]
		private Outline m_outline;
		private QuestNode m_quest;
		private Reward m_reward;
		/// <summary>
		/// Set only by Initialize. If it is null, a click is logged instead of forwarded.
		/// </summary>
		private SelectHandler m_onSelect;
		public delegate void SelectHandler(QuestItemModel item);
		public QuestNode quest
		{
			get { return m_quest; }
		}
		public Reward reward
		{
			get { return m_reward; }
		}
		public bool outlined
		{
			get { return m_outline.enabled; }
		}
		/// <summary>
		/// offset is the row's local Y inside list. The popup passes zero or negative values so
		/// that rows stack downward.
		/// </summary>
		public void Initialize(VocationData vocation, RectTransform list, float offset, QuestNode quest, SelectHandler onSelect)
		{
			m_rectTransform.SetParent(list, false);
			m_rectTransform.localPosition = new Vector2(0, offset);
			// A zero X size delta makes the row exactly as wide as the span between its horizontal
			// anchors.
			Vector2 dimensions = m_rectTransform.sizeDelta;
			dimensions.x = 0;
			m_rectTransform.sizeDelta = dimensions;
			m_rectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			m_quest = quest;
			m_onSelect = onSelect;
			if(m_quest != null)
			{
				// Completed quests show the completion reward, and every other state shows the
				// description reward.
				m_reward = m_quest.data.GetReward(vocation, (m_quest.state == QuestNode.State.COMPLETE) ? QuestData.View.COMPLETION : QuestData.View.DESCRIPTION);
				m_itemButton.targetInteractable = true;
				// Quest indexes are zero-based, so index 0 is shown as 1.
				m_index.text = (m_quest.index + 1).ToString();
				m_index.color = Color.white;
				m_name.text = m_quest.data.title;
				m_levelText.text = m_quest.data.level.ToString();
				m_state.text = m_quest.state.ToString();
				if(m_quest.state == QuestNode.State.AVAILABLE)
				{
					m_name.color = Color.yellow;
					m_levelLabel.color = Color.white;
					m_levelText.color = Color.white;
					m_state.color = Color.green;
				}
				else if(m_quest.state == QuestNode.State.COMPLETE)
				{
					m_name.color = Color.yellow;
					m_levelLabel.color = Color.white;
					m_levelText.color = Color.white;
					m_state.color = Color.cyan;
				}
				else
				{
					// Any state other than AVAILABLE or COMPLETE greys out the whole row.
					m_name.color = Color.gray;
					m_levelLabel.color = Color.gray;
					m_levelText.color = Color.gray;
					m_state.color = Color.gray;
				}
			}
			else
			{
				m_reward = null;
				m_itemButton.targetInteractable = false;
				m_index.text = "0";
				m_index.color = Color.gray;
				m_name.text = "Unknown quest";
				m_name.color = Color.gray;
				m_levelLabel.color = Color.gray;
				m_levelText.text = "0";
				m_levelText.color = Color.gray;
				m_state.text = "UNKNOWN";
				m_state.color = Color.gray;
			}
			// Each row starts without a highlight, and the owning list turns the outline on for
			// the selected row.
			m_outline.enabled = false;
		}
		public void SetOutline(bool outlined)
		{
			m_outline.enabled = outlined;
		}
		public void OnItemButton()
		{
			if(m_onSelect != null)
			{
				m_onSelect(this);
			}
			else
			{
				Debug.LogError("Quest selection delegate missing: " + (m_quest != null ? m_quest.data.name : "<null>"));
			}
		}
	}
}
