/*
 * A popup that lists candidate items for one slot kind, from which the player picks one and
 * accepts or closes. Open reuses or creates one slot model per choice, hides spare ones, and
 * selects the first choice. Clicking a slot calls OnChooseSlot, which outlines the slot, shows its
 * details and sets up the accept button. Accepting or closing calls the handler with the slot
 * kind, a cancelled flag, the chosen item and the caller's parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon
{
  public class ChooserModel : PopupModel
  {
    /// <summary>
    /// On cancel, cancelled is true and choice is null.
    /// </summary>
    public delegate void ChoiceHandler(
      SlotData.Kind slot,
      bool cancelled,
      Plunder choice,
      object parameter);

    [Header("Slots")]
    [SerializeField]
    private RectTransform m_slotContainer;

    [SerializeField]
    private SlotModel m_slotPrefab;

    [SerializeField]
    private SlotDetailModel m_detailModel;

    [Header("Buttons")]
    [SerializeField]
    private InputButton m_acceptInput;

    [SerializeField]
    private Image m_acceptBackground;

    [SerializeField]
    private Text m_acceptText;

    private Player m_player;
    private SlotData.Kind m_slot;
    private SlotData m_slotData;
    private List<Plunder> m_choices;
    private List<SlotModel> m_slotModels = new List<SlotModel>();
    private ChoiceHandler m_handler;
    private object m_parameter;
    private int m_selection;
    /// <summary>
    /// Vertical step between rows, set in Open to the prefab height plus an 8-unit gap.
    /// </summary>
    private float m_nextSlotY;

    public void Open(
      Player player,
      SlotData.Kind slot,
      List<Plunder> choices,
      string emptyText,
      ChoiceHandler handler,
      object parameter)
    {
      m_player = player;
      m_slot = slot;
      m_slotData = SlotData.GetData(slot);

      InitializePopup(m_slotData.display, ExitHandler, PopupModel.Close.YES);

      m_selection = choices.Count > 0 ? 0 : -1;
      m_choices = choices;
      m_handler = handler;
      m_parameter = parameter;

      RectTransform slotTransform = m_slotPrefab.GetComponent<RectTransform>();
      m_nextSlotY = slotTransform.rect.height + 8.0f;

      // Slot models are pooled: models from earlier openings are reused, and only the extra ones
      // needed are instantiated.
      for (int i = 0; i < m_choices.Count; ++i)
      {
        SlotModel model = GetSlot(i);
        model.Initialize(
          m_player,
          BoolActive.ACTIVE,
          slot,
          m_choices[i],
          emptyText,
          new SlotModel.SelectHandler(OnChooseSlot),
          null);
      }

      SetListSize(m_choices.Count);

      // Selects the first slot so the details and accept button match it on opening.
      OnChooseSlot(m_slotModels.Count > 0 ? m_slotModels[0].slotObj : null, null);

      DoOpen();
    }

    public void ButtonChoiceAccepted()
    {
      // The popup closes before the handler runs.
      DoClose(PopupModel.Close.YES);

      // A selection outside the list is logged and reported as a cancel.
      if (m_selection >= 0 && m_selection < m_choices.Count)
      {
        if (m_handler != null)
          m_handler(m_slot, false, m_choices[m_selection], m_parameter);
      }
      else
      {
        Debug.LogError("Chooser selection out of range");
        ExitHandler();
      }
    }

    private SlotModel GetSlot(int index)
    {
      SlotModel model;

      if (index < m_slotModels.Count)
      {
        model = m_slotModels[index];
        model.gameObject.SetActive(true);
      }
      else
      {
        model = GameObject.Instantiate<SlotModel>(m_slotPrefab);
        // New slots are placed one step apart going down. For example, with a 72-unit prefab the
        // step is 80, so index 3 sits at -240.
        model.InitializeInList(m_slotContainer, index * -m_nextSlotY);
        model.button.tutorialExempt = true;
        m_slotModels.Add(model);
      }

      return model;
    }

    /// <summary>
    /// Sizes the container for that many rows plus the gap, then hides every pooled slot from that
    /// count onward.
    /// </summary>
    private void SetListSize(int index)
    {
      m_slotContainer.sizeDelta = new Vector2(
          0.0f,
          (index * m_nextSlotY) + 8.0f);

      while (index < m_slotModels.Count)
      {
        m_slotModels[index].gameObject.SetActive(false);
        ++index;
      }
    }

    private void ExitHandler()
    {
      if (m_handler != null)
        m_handler(m_slot, true, null, m_parameter);
    }

    private void OnChooseSlot(SlotInterface slotObj, object parameter)
    {
      SlotModel slotModel = null;
      m_selection = -1;

      // Only the first m_choices.Count models are checked, since pooled models past that are
      // hidden.
      for (int i = 0; i < m_choices.Count; ++i)
      {
        SlotModel model = m_slotModels[i];

        if (slotObj == model.slotObj)
        {
          slotModel = model;
          m_selection = i;
          model.SetOutline(true);
        }
        else
          model.SetOutline(false);
      }

      if (slotModel != null)
      {
        m_detailModel.Initialize(m_player.level, m_player.GetAttributes(), slotModel.slotObj);

        // A real item, or a slot kind with no clear text, shows the green equip action, enabled
        // only for a non-null item available at the player's level. A null item in a slot kind
        // that has clear text turns the button into a red clear action that is always enabled.
        if (slotModel.slotObj != null || string.IsNullOrEmpty(m_slotData.clearText))
        {
          m_acceptText.text = m_slotData.equipText;
          m_acceptBackground.color = Color.green;
          m_acceptInput.targetInteractable = slotModel.slotObj != null && slotModel.slotObj.IsSlotAvailable(m_player.level);
        }
        else
        {
          m_acceptText.text = m_slotData.clearText;
          m_acceptBackground.color = Color.red;
          m_acceptInput.targetInteractable = true;
        }
      }
      else
      {
        m_detailModel.Initialize((string)null);

        m_acceptText.text = m_slotData.equipText;
        m_acceptBackground.color = Color.green;
        m_acceptInput.targetInteractable = false;

        if (slotObj != null)
          Debug.LogError("Choose slot not found");
        else
          Debug.LogWarning("Choose slot object null");
      }
    }
  }
}
