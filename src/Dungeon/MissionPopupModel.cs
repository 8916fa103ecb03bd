/*
 * Mission board tab: lists the player's missions for the current region, shows the reward of the
 * selected one, and lets the player drop a mission or draw a new one. TabInitialize caches the
 * player's level, vocation and region, and TabOpen builds the rows. RefreshMissions rebuilds them
 * from MissionList, reusing pooled row objects, and each change is followed by a save and a new
 * selection through OnChooseMission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuareVia;
using FunTileCore;

namespace Dungeon {
  public class MissionPopupModel : TabPopupModel {
    [SerializeField] private string m_title;
    [SerializeField] private AudioClip m_themeClip;

    [Header("Missions")]
    [SerializeField] private RectTransform m_itemContainer;
    [SerializeField] private MissionItemModel m_itemPrefab;
    [SerializeField] private RewardModel m_rewardModel;
    [SerializeField] private InputButton m_dropButton = null;
    [SerializeField] private InputButton m_newButton = null;
    [SerializeField] private PopupOneModel m_warningPopup = null;

    /// <summary>
    /// Pool of row objects. It only grows; rows past the current mission count are hidden, not
    /// destroyed.
    /// </summary>
    private List<MissionItemModel> m_missionModels = new List<MissionItemModel>();

    private int m_level;
    private VocationData m_vocation;
    private RegionData m_region;
    private List<MissionItem> m_missions;
    private float m_nextSlotY;
    private MissionItemModel m_selection;

    /// <summary>
    /// The region is kept only when its encounterPct is above zero. When vocation or region is
    /// missing the tab fails to initialise, and base.TabInitialize is not called because of the
    /// short-circuit.
    /// </summary>
    public override bool TabInitialize(TabBarModel tabBar) {
      PlayerSave t_player = Master.instance.GetPlayerSave();

      m_level = -1;
      m_vocation = null;
      if (t_player != null) {
        m_level = t_player.CalculateLevel();
        m_vocation = VocationData.GetVocation(t_player.vocation);
        if (m_vocation == null) {
          Debug.LogError("Mission popup vocation invalid: " + t_player.vocation);
        }
      } else {
        Debug.LogError("Mission popup player missing");
      }

      m_region = null;
      if (RegionScene.data != null) {
        if (RegionScene.data.encounterPct > 0) {
          m_region = RegionScene.data;
        }
      } else {
        Debug.LogError("Mission popup region missing: " + (t_player != null ? t_player.vocation : "null"));
      }

      return m_vocation != null && m_region != null && base.TabInitialize(tabBar);
    }

    public override bool TabOpen() {
      InitializePopup(m_title);

      RectTransform itemTransform = m_itemPrefab.GetComponent<RectTransform>();
      // Row spacing is the prefab height minus 8: with a 40-unit row the stride is 32, so rows sit
      // at 0, -32, -64.
      m_nextSlotY = itemTransform.rect.height - 8;

      RefreshMissions();
      OnChooseMission(m_missionModels.Count > 0 ? m_missionModels[0] : null);

      Master.instance.PlayTheme(m_themeClip);

      return base.TabOpen();
    }

    public void OnDropButton() {
      if (m_selection == null) {
        Debug.LogError("Mission drop selection empty");
        return;
      }

      int t_index = 0;
      // Finds the position of the selected row before the list is rebuilt, so the same slot can be
      // reselected afterwards.
      for (; t_index < m_missionModels.Count && m_missionModels[t_index] != m_selection; ++t_index) {};

      MissionList.RemoveMission(m_selection.mission);
      RefreshMissions();
      Master.instance.WriteGameSave();

      // The old position is clamped to the new count. With three missions, dropping the third
      // gives index 2, which becomes 1; dropping the only mission gives -1 and clears the
      // selection.
      if (t_index >= m_missions.Count) {
        t_index = m_missions.Count - 1;
      }
      OnChooseMission(t_index >= 0 ? m_missionModels[t_index] : null);
    }

    public void OnNewButton() {
      if (MissionList.AddMission(m_level, m_region)) {
        RefreshMissions();
        Master.instance.WriteGameSave();

        // Selects the last row after sorting, which is the mission with the highest index.
        OnChooseMission(m_missions.Count > 0 ? m_missionModels[m_missions.Count - 1] : null);
      } else {
        m_warningPopup.Open("No New Mission",
                            "No further missions can be found in " + m_region.displayName + " to match your level range.",
                            null, Color.green, "OK", PopupModel.Close.YES, null, PopupModel.Close.YES);
      }
    }

    private void RefreshMissions() {
      m_missions = MissionList.GetMissions(m_region);

      // The New button is turned off once the region holds REGION_MAX missions.
      m_newButton.targetInteractable = (m_missions.Count < MissionList.REGION_MAX);

      // Sorting by mission index keeps the row order stable between refreshes.
      m_missions.Sort(
        delegate(MissionItem itemA, MissionItem itemB) {
          if (itemA.index < itemB.index)      return -1;
          else if (itemA.index > itemB.index) return 1;
          else                                return 0;
        }
      );

      int t_index = 0;
      for (; t_index < m_missions.Count; ++t_index) {
        MissionItemModel t_itemModel;
        if (t_index >= m_missionModels.Count) {
          t_itemModel = Instantiate<MissionItemModel>(m_itemPrefab);
          m_missionModels.Add(t_itemModel);
        } else {
          t_itemModel = m_missionModels[t_index];
        }

        t_itemModel.Initialize(m_vocation, m_itemContainer, t_index * -m_nextSlotY, m_missions[t_index], OnChooseMission);
        t_itemModel.gameObject.SetActive(true);
      }
      // The container height covers every row plus 8: three rows at a stride of 32 give 3 * 32 + 8
      // = 104.
      m_itemContainer.sizeDelta = new Vector2(0f, t_index * m_nextSlotY + 8);

      for (; t_index < m_missionModels.Count; ++t_index) {
        m_missionModels[t_index].gameObject.SetActive(false);
      }

      RegionScene.RefreshMap();
    }

    private void OnChooseMission(MissionItemModel item) {
      m_selection = null;
      if (item != null) {
        // Only the visible rows are scanned, so hidden pooled rows keep whatever outline they had.
        // An item that is not among them leaves the selection null.
        for (int index = 0; index < m_missions.Count; ++index) {
          MissionItemModel t_missionModel = m_missionModels[index];
          if (item == t_missionModel) {
            m_selection = t_missionModel;
            t_missionModel.SetOutline(true);
          } else {
            t_missionModel.SetOutline(false);
          }
        }
      }

      if (m_selection != null) {
        m_rewardModel.Initialize(m_selection.reward);
        m_dropButton.targetInteractable = true;
      } else {
        m_rewardModel.Initialize(null);
        m_dropButton.targetInteractable = false;
      }
    }
  }
}
