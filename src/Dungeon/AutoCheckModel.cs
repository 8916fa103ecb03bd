/*
 * Wraps a toggle for one ready slot and reports changes through a handler together with that slot
 * index. A negative slot shows the toggle off and non-interactive, whatever values are passed.
 */
using UnityEngine;

using QuareVia;

namespace Dungeon
{
  public class AutoCheckModel : MonoBehaviour
  {
    public delegate void ToggleHandler(int readySlot, bool toggle);

    [SerializeField]
    private InputToggle m_toggle;

    private int m_readySlot;
    private ToggleHandler m_onToggle;
    private bool m_initialized;

    public void Initialize(
      BoolActive active,
      int readySlot,
      bool isOn,
      ToggleHandler onToggle)
    {
      m_readySlot = readySlot;
      m_onToggle = onToggle;

      if (m_readySlot >= 0)
        Refresh(active, isOn);
      else
        Refresh(BoolActive.INACTIVE, false);

      // Set last, so a value change raised while Initialize sets the toggle is not passed to the
      // handler.
      m_initialized = true;
    }

    public void Refresh(BoolActive active, bool isOn)
    {
      m_toggle.SetToggle(isOn);
      m_toggle.targetInteractable = active == BoolActive.ACTIVE;
    }

    public void OnValueChanged(bool value)
    {
      if (m_initialized == true)
      {
        if (m_onToggle != null)
          m_onToggle(m_readySlot, value);
        else
          Debug.LogError("Auto toggle delegate missing: " + m_readySlot);
      }
    }
  }
}
