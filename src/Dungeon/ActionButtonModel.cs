/*
 * Tracks pointer state for an on-screen action button and turns it into a press flag that other
 * code polls with GetAndResetPressed. The four pointer event methods set the inside and down
 * flags, and UpdateState raises a press whenever both hold. With a positive repeat interval,
 * Update raises the press again each interval while the pointer stays held inside. SetIcon must
 * run before Refresh, because it supplies the two materials that Refresh swaps between.
 * UpdateColor sets the backing alpha from the active state and whether the button is held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using QuareVia;

namespace Dungeon
{
  public class ActionButtonModel : MonoBehaviour
  {
    [SerializeField]
    private InputPointer m_pointer;

    [SerializeField]
    private Image m_backing;

    [SerializeField]
    private float m_activeAlpha;

    [SerializeField]
    private float m_inactiveAlpha;

    [SerializeField]
    private float m_pressAlpha;

    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private Image m_aspect;

    [SerializeField]
    private Text m_text;

    [SerializeField]
    private float m_repeat;

    [SerializeField]
    private bool m_cachePress;

    private BoolActive m_active;
    private Material m_activeMaterial;
    private Material m_inactiveMaterial;
    private Color m_backColor;

    private bool m_in;
    private bool m_down;
    private bool m_pressed;
    private float m_repeatTime;

    public bool within
    {
      get { return m_in; }
    }

    public bool down
    {
      get { return m_down; }
    }

    public bool pressed
    {
      get { return m_pressed; }
    }

    public void SetIcon(
      Sprite icon,
      Material activeMaterial,
      Material inactiveMaterial,
      Sprite aspect,
      float fill)
    {
      // Resetting to INACTIVE matches the inactive material applied below, so the next Refresh
      // with ACTIVE swaps the material.
      m_active = BoolActive.INACTIVE;
      m_activeMaterial = activeMaterial;
      m_inactiveMaterial = inactiveMaterial;

      if (icon != null)
      {
        m_icon.sprite = icon;
        m_icon.material = m_inactiveMaterial;
        m_icon.fillAmount = Mathf.Clamp(fill, 0.0f, 1.0f);
        m_icon.enabled = true;
      }
      else
        m_icon.enabled = false;

      if (aspect != null)
      {
        m_aspect.sprite = aspect;
        m_aspect.enabled = true;
      }
      else
        m_aspect.enabled = false;
    }

    public void Refresh(
      BoolActive active,
      Color backColor,
      Color iconColor,
      string text)
    {
      // The material is swapped only when the state changes. Colours and text are applied on every
      // call.
      if (m_active != active)
      {
        m_active = active;
        m_icon.material =
          m_active == BoolActive.ACTIVE ?
            m_activeMaterial : m_inactiveMaterial;
      }

      m_backColor = backColor;
      m_icon.color = iconColor;

      if (!string.IsNullOrEmpty(text))
      {
        m_text.text = text;
        m_text.enabled = true;
      }
      else
        m_text.enabled = false;

      UpdateColor();
    }

    /// <summary>
    /// Reading a press also pushes the next auto-repeat out by a full interval. For example, with
    /// m_repeat 0.25 read at Time.time 10, Update cannot raise another press before 10.25.
    /// </summary>
    public bool GetAndResetPressed()
    {
      if (m_pressed)
      {
        m_pressed = false;
        m_repeatTime = Time.time + m_repeat;
        return true;
      }

      return false;
    }

    public void ButtonEnter(BaseEventData data)
    {
      m_in = true;
      UpdateState();
    }

    public void ButtonDown(BaseEventData data)
    {
      m_down = true;
      UpdateState();
    }

    public void ButtonUp(BaseEventData data)
    {
      m_down = false;
      UpdateState();
    }

    public void ButtonExit(BaseEventData data)
    {
      m_in = false;
      UpdateState();
    }

    public void ButtonReset()
    {
      m_in = m_down = m_pressed = false;
      m_repeatTime = Time.time;
      UpdateState();
    }

    private void Update()
    {
      // Auto-repeat is off when m_repeat is zero or less. Otherwise a button held inside raises a
      // press each interval.
      if (m_repeat > 0.0f && m_in && m_down && Time.time >= m_repeatTime)
      {
        m_pressed = true;
        m_repeatTime = Time.time + m_repeat;
      }
    }

    private void UpdateState()
    {
      // A press is raised whenever the pointer is both inside and down, which also covers
      // re-entering while still held. When either flag drops, an unread press is kept only if
      // m_cachePress is set.
      if (m_in && m_down)
      {
        m_pressed = true;
        m_repeatTime = Time.time + m_repeat;
      }
      else if (!m_cachePress)
        m_pressed = false;

      UpdateColor();
    }

    private void UpdateColor()
    {
      Color backColor = m_backColor;

      // An inactive button always uses the inactive alpha. An active one switches to the press
      // alpha while it is held inside.
      if (m_active == BoolActive.ACTIVE)
        backColor.a = m_in && m_down ? m_pressAlpha : m_activeAlpha;
      else
        backColor.a = m_inactiveAlpha;

      m_backing.color = backColor;
    }
  }
}
