/*
 * Per-species flags and overlays that shape how equipment is applied to a biped. Each template
 * flag must be true before BipedTemplateSlots.ApplySlots may put template gear into that slot,
 * even when the slot is not fixed. The helmet, armor and boot overlays are passed to the model by
 * BipedSlots.SkinModel. The primary and off-hand slots have flags but no overlays. Values come
 * only from serialized data and are read through getters.
 */
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Biped slot gear overrides.
  /// </summary>
  [System.Serializable]
  public struct BipedSlotOverrides
  {
    [SerializeField]
    private bool m_helmetTemplate;

    [SerializeField]
    private BipedHelmetOverlay m_helmetOverlay;

    [SerializeField]
    private bool m_armorTemplate;

    [SerializeField]
    private BipedArmorOverlay m_armorOverlay;

    [SerializeField]
    private bool m_bootTemplate;

    [SerializeField]
    private BipedBootOverlay m_bootOverlay;

    [SerializeField]
    private bool m_primaryTemplate;

    [SerializeField]
    private bool m_offHandTemplate;

    public bool helmetTemplate
    {
      get
      {
        return m_helmetTemplate;
      }
    }

    public BipedHelmetOverlay helmetOverlay
    {
      get
      {
        return m_helmetOverlay;
      }
    }

    public bool armorTemplate
    {
      get
      {
        return m_armorTemplate;
      }
    }

    public BipedArmorOverlay armorOverlay
    {
      get
      {
        return m_armorOverlay;
      }
    }

    public bool bootTemplate
    {
      get
      {
        return m_bootTemplate;
      }
    }

    public BipedBootOverlay bootOverlay
    {
      get
      {
        return m_bootOverlay;
      }
    }

    public bool primaryTemplate
    {
      get
      {
        return m_primaryTemplate;
      }
    }

    public bool offHandTemplate
    {
      get
      {
        return m_offHandTemplate;
      }
    }
  }
}
