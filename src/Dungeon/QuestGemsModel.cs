/*
 * Shows which of a region's four quest gems the player holds by turning on each gem image only
 * when its QuestItemData appears in the list passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon {
  public class QuestGemsModel : MonoBehaviour {
    public const int QUEST_GEMS_PER_REGION = 4;

    [SerializeField]         [Header("UI")]
    private Image m_imageTop;
    [SerializeField]
    private Image m_imageLeft;
    [SerializeField]
    private Image m_imageRight;
    [SerializeField]
    private Image m_imageBottom;

    [SerializeField]         [Header("Quest Items")]
    private QuestItemData m_gemTop;
    [SerializeField]
    private QuestItemData m_gemLeft;
    [SerializeField]
    private QuestItemData m_gemRight;
    [SerializeField]
    private QuestItemData m_gemBottom;

    /// <summary>
    /// Each image is set on or off on every call, so calling again with a new list updates all
    /// four.
    /// </summary>
    public void Initialize(List<QuestItem> questItems) {
      m_imageTop.enabled = HaveQuestItem(m_gemTop, questItems);
      m_imageLeft.enabled = HaveQuestItem(m_gemLeft, questItems);
      m_imageRight.enabled = HaveQuestItem(m_gemRight, questItems);
      m_imageBottom.enabled = HaveQuestItem(m_gemBottom, questItems);
    }

    /// <summary>
    /// Compares each item's data with the wanted data using == and stops at the first match. A null
    /// or empty list gives false, so every gem is hidden.
    /// </summary>
    private bool HaveQuestItem(QuestItemData data, List<QuestItem> questItems) {
      if (questItems != null) {
        for (int index = 0; index < questItems.Count; ++index) {
          if (questItems[index].data == data) {
            return true;
          }
        }
      }

      return false;
    }
  }
}
