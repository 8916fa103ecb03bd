/*
 * Settings tab for low-potion and repair warnings and for four auto-sell options, all stored as
 * integer game settings on Master. TabInitialize reads the current values into the sliders and
 * toggles, and each handler writes its change straight back. Without a loaded save the sliders
 * show "---", are not interactable, and the tab reports failure. The static properties let other
 * code read the sell options as booleans, where any nonzero value means on.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon {
  public class PlayerSettingModel : TabPanelModel {
    public const int WARNING_POTION_MIN = 0;

    public const int WARNING_REPAIR_MIN = 0;
    public const int WARNING_REPAIR_MAX = 50;
    /// <summary>
    /// The repair slider works in steps of this size, so a stored percentage is divided by 5 for
    /// the slider and multiplied back when saved.
    /// </summary>
    private const int WARNING_REPAIR_STEP = 5;

    public const int SELL_DEFAULT = 0;

    [Header("Warnings")]
    [SerializeField] private SliderValueModel m_potionSlider = null;
    [SerializeField] private SliderValueModel m_repairSlider = null;

    [Header("AutoSell")]
    [SerializeField] private ToggleModel m_sellCommonToggle = null;
    [SerializeField] private ToggleModel m_sellSpellsToggle = null;
    [SerializeField] private ToggleModel m_sellPlus1Toggle = null;
    [SerializeField] private ToggleModel m_sellPlus2Toggle = null;

    public static bool sellCommon { get { return Master.instance.GetGameSetting(GameSave.Setting.SELL_COMMON) != 0; } }
    public static bool sellSpells { get { return Master.instance.GetGameSetting(GameSave.Setting.SELL_SPELLS) != 0; } }
    public static bool sellPlus1 { get { return Master.instance.GetGameSetting(GameSave.Setting.SELL_PLUS1) != 0; } }
    public static bool sellPlus2 { get { return Master.instance.GetGameSetting(GameSave.Setting.SELL_PLUS2) != 0; } }


    public override bool TabInitialize(TabBarModel tabBar) {
      int t_potions = 0;
      string t_potionText = "---";
      int t_repairs = 0;
      string t_repairText = "---";
      int t_sellCommon = 0;
      int t_sellSpells = 0;
      int t_sellPlus1 = 0;
      int t_sellPlus2 = 0;

      GameSave t_save = Master.instance.CurrentGameSave();
      if (t_save != null) {
        t_potions = Master.instance.GetGameSetting(GameSave.Setting.WARN_POTIONS);
        t_potionText = (t_potions > 0) ? t_potions.ToString() : "OFF";
        t_repairs = Master.instance.GetGameSetting(GameSave.Setting.WARN_REPAIR);
        t_repairText = (t_repairs > 0) ? t_repairs.ToString() + "%" : "OFF";

        t_sellCommon = Master.instance.GetGameSetting(GameSave.Setting.SELL_COMMON);
        t_sellSpells = Master.instance.GetGameSetting(GameSave.Setting.SELL_SPELLS);
        t_sellPlus1 = Master.instance.GetGameSetting(GameSave.Setting.SELL_PLUS1);
        t_sellPlus2 = Master.instance.GetGameSetting(GameSave.Setting.SELL_PLUS2);
      }

      m_potionSlider.Initialize(t_potions, WARNING_POTION_MIN, Master.instance.warningPotions, InputSlider.Values.WHOLE, HandlePotionSlider);
      m_potionSlider.SetInteractable(t_save != null);
      m_potionSlider.SetValueText(t_potionText);

      // Slider range is 0 to 50 / 5 = 10 steps. A stored 25 gives step 5, and a stored 23 also
      // gives 4 steps through integer division.
      m_repairSlider.Initialize(t_repairs/WARNING_REPAIR_STEP, WARNING_REPAIR_MIN, WARNING_REPAIR_MAX/WARNING_REPAIR_STEP, InputSlider.Values.WHOLE, HandleRepairSlider);
      m_repairSlider.SetInteractable(t_save != null);
      m_repairSlider.SetValueText(t_repairText);

      m_sellCommonToggle.Initialize(t_sellCommon != 0, HandleSellCommonToggle);
      m_sellSpellsToggle.Initialize(t_sellSpells != 0, HandleSellSpellsToggle);
      m_sellPlus1Toggle.Initialize(t_sellPlus1 != 0, HandleSellPlus1Toggle);
      m_sellPlus2Toggle.Initialize(t_sellPlus2 != 0, HandleSellPlus2Toggle);

      return t_save != null && base.TabInitialize(tabBar);
    }

    private void HandlePotionSlider(float value) {
      // The value is clamped to 0 through Master.instance.warningPotions before saving, and 0 is
      // shown as "OFF".
      int t_value = Mathf.Clamp((int)value, WARNING_POTION_MIN, Master.instance.warningPotions);

      if ((int)value < WARNING_POTION_MIN || (int)value > Master.instance.warningPotions) {
        Debug.LogWarning("Potion warning clamped: " + value);
      }

      Master.instance.SetGameSetting(GameSave.Setting.WARN_POTIONS, t_value);
      m_potionSlider.SetValueText((t_value > 0) ? t_value.ToString() : "OFF");
    }

    private void HandleRepairSlider(float value) {
      // Slider step 7 is saved as 35 and shown as "35%", and step 0 shows "OFF". The result is
      // clamped to 0 through 50.
      int t_value = Mathf.Clamp((int)(value*WARNING_REPAIR_STEP), WARNING_REPAIR_MIN, WARNING_REPAIR_MAX);

      if ((int)value < WARNING_REPAIR_MIN || (int)value > WARNING_REPAIR_MAX) {
        Debug.LogWarning("Repair warning clamped: " + value*WARNING_REPAIR_STEP);
      }

      Master.instance.SetGameSetting(GameSave.Setting.WARN_REPAIR, t_value);
      m_repairSlider.SetValueText((t_value > 0) ? t_value.ToString() + "%" : "OFF");
    }

    private void HandleSellCommonToggle(bool value) {
      // Toggles are stored as 1 or 0 so that the static properties can read them back with a
      // nonzero test.
      Master.instance.SetGameSetting(GameSave.Setting.SELL_COMMON, value ? 1 : 0);
    }

    private void HandleSellSpellsToggle(bool value) {
      Master.instance.SetGameSetting(GameSave.Setting.SELL_SPELLS, value ? 1 : 0);
    }

    private void HandleSellPlus1Toggle(bool value) {
      Master.instance.SetGameSetting(GameSave.Setting.SELL_PLUS1, value ? 1 : 0);
    }

    private void HandleSellPlus2Toggle(bool value) {
      Master.instance.SetGameSetting(GameSave.Setting.SELL_PLUS2, value ? 1 : 0);
    }
  }
}
