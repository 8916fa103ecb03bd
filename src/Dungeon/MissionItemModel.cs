/*
 * Draws one row of the mission list and reports clicks on it. Initialize places the row under a
 * list container at a vertical offset and keeps the mission and a select callback. Refresh then
 * fills the texts and the reward summary from the mission and a vocation. A null mission gives a
 * greyed "Unknown mission" row with its button turned off and no reward.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;
using FunTileCore;

namespace Dungeon {
  public class MissionItemModel : MonoBehaviour {
    public delegate void SelectHandler(MissionItemModel item);

    [Header("UI")]
    [SerializeField] private RectTransform m_rectTransform;

    [Header("Actions")]
    [SerializeField] private InputButton m_itemButton = null;

    [Header("Display")]
    [SerializeField] private Text m_index = null;
    [SerializeField] private Text m_name  = null;
    [SerializeField] private Text m_levelLabel = null;
    [SerializeField] private Text m_levelText  = null;
    [SerializeField] private Text m_state = null;
    [SerializeField] private Outline m_outline = null;

    private MissionItem m_mission;
    private Reward m_reward;

    private SelectHandler m_onSelect;

    public MissionItem mission { get { return m_mission; } }
    public Reward reward { get { return m_reward; } }
    public bool outlined { get { return m_outline.enabled; } }

    /// <summary>
    /// Zeroes only the width part of sizeDelta, keeps the height, and resets the scale to 1. The
    /// outline starts off every time, so a reused row never keeps an old selection mark.
    /// </summary>
    public void Initialize(VocationData vocation, RectTransform list, float offset, MissionItem mission, SelectHandler onSelect) {
      m_rectTransform.SetParent(list, false);
      m_rectTransform.localPosition = new Vector2(0f, offset);
      Vector2 t_delta = m_rectTransform.sizeDelta;
      t_delta.x = 0;
      m_rectTransform.sizeDelta = t_delta;
      m_rectTransform.localScale = new Vector3(1f, 1f, 1f);

      m_mission = mission;
      m_onSelect = onSelect;

      m_outline.enabled = false;

      Refresh(vocation);
    }

    public void Refresh(VocationData vocation) {
      if (m_mission != null) {
        m_itemButton.targetInteractable = true;

        // Mission indices start at zero, so index 0 is shown as "1".
        m_index.text = (m_mission.index + 1).ToString();

        m_index.color = Color.white;

        m_name.text = m_mission.title;

        m_levelText.text = m_mission.level.ToString();

        // The reward is worked out again for the given vocation on every refresh and cached, so
        // the reward property is null until Refresh runs with a mission.
        m_reward = m_mission.GetReward(vocation, MissionData.View.ACTIVE);

        m_name.color = Color.yellow;
        m_levelLabel.color = Color.white;
        m_levelText.color = Color.white;

        // Precedence: treasure plunder shows its converted gold with group separators (12345
        // becomes "12,345 Gold" in an English culture), any other plunder shows its slot name, and
        // no plunder shows the experience.
        if (m_reward.plunder is Treasure) {
          m_state.text = (m_reward.plunder as Treasure).convertedGold.ToString("N0") + " Gold";
        }
        else if (m_reward.plunder != null) {
          m_state.text = m_reward.plunder.slotInterface.slotDisplayName;
        }
        else {
          m_state.text = "Exp: " + m_reward.experience;
        }

        m_state.color = Color.white;
        m_state.enabled = true;
      } else {
        m_reward = null;

        m_itemButton.targetInteractable = false;

        m_index.text = "0";

        m_index.color = Color.gray;

        m_name.text = "Unknown mission";

        m_name.color = Color.gray;

        m_levelText.text = "0";

        m_levelLabel.color = Color.gray;
        m_levelText.color = Color.gray;

        m_state.enabled = false;
      }
    }

    public void SetOutline(bool outlined) {
      m_outline.enabled = outlined;
    }

    /// <summary>
    /// Passes the row itself, not the mission, so the handler can outline the row and read its
    /// cached reward.
    /// </summary>
    public void OnItemButton() {
      if (m_onSelect != null) {
        m_onSelect(this);
      } else {
        Debug.LogError("Mission selection delegate missing: " + (m_mission != null ? m_mission.template.name : "<null>"));
      }
    }
  }
}
