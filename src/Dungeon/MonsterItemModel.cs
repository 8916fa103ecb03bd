/*
 * Draws one row of a monster list. Initialize places it under a list container and clears its
 * callback, and RefreshLabel, which passes straight to the private Refresh, binds a monster entry,
 * a select callback and a label text. A click hands the monster entry, not the row, to the
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon {
  public class MonsterItemModel : MonoBehaviour {
    public delegate void SelectHandler(MonsterEntry monster);

    [SerializeField] [Header("UI")]      private RectTransform m_rectTransform = null;
    [SerializeField] [Header("Actions")] private InputButton   m_itemButton    = null;
    [SerializeField] [Header("Display")] private Text          m_displayName  = null;
    [SerializeField]                     private Text          m_itemLabel    = null;
    [SerializeField]                     private Text          m_level        = null;
    [SerializeField]                     private Text          m_experience   = null;
    [SerializeField]                     private Outline       m_outline      = null;

    private MonsterEntry m_monster;

    private SelectHandler m_onSelect;

    public MonsterEntry monster { get { return m_monster; } }
    public bool outlined { get { return m_outline.enabled; } }

    /// <summary>
    /// Clears the handler so that a click before RefreshLabel logs an error and does not call a
    /// stale callback.
    /// </summary>
    public void Initialize(RectTransform list, float offset) {
      m_rectTransform.SetParent(list, false);
      m_rectTransform.localPosition = new Vector2(0f, offset);
      Vector2 t_delta = m_rectTransform.sizeDelta;
      t_delta.x = 0;
      m_rectTransform.sizeDelta = t_delta;
      m_rectTransform.localScale = new Vector3(1f, 1f, 1f);

      m_onSelect = null;
    }

    public void RefreshLabel(BoolVisible blackout, MonsterEntry monster, SelectHandler onSelect, string label) {
      Refresh(blackout, monster, onSelect, label);
    }

    public void SetOutline(bool outlined) {
      m_outline.enabled = outlined;
    }

    public void OnItemButton() {
      if (m_onSelect != null) {
        m_onSelect(m_monster);
      } else {
        Debug.LogError("Monster selection delegate missing: " + (m_monster != null ? m_monster.template.name : "<null>"));
      }
    }

    /// <summary>
    /// The name is shown only when blackout is SHOW and a monster is present; otherwise it reads
    /// "UNKNOWN NAME". The outline is reset on each refresh. A level of 5 shows "Lvl:5", and level
    /// and experience stay blank without a monster.
    /// </summary>
    private void Refresh(BoolVisible blackout, MonsterEntry monster, SelectHandler onSelect, string label) {
      m_monster = monster;
      m_onSelect = onSelect;

      if (m_monster != null) {
        m_itemButton.targetInteractable = true;

        if (blackout == BoolVisible.SHOW) {
          m_displayName.text = m_monster.template.displayName.Full(m_monster.template.species);
        } else {
          m_displayName.text = "UNKNOWN NAME";
        }
      } else {
        m_itemButton.targetInteractable = false;

        m_displayName.text = "UNKNOWN NAME";
      }

      m_outline.enabled = false;

      m_itemLabel.text = label;
      m_level.text = m_monster != null ? "Lvl:" + m_monster.level : "";
      m_experience.text = m_monster != null ? "xp" + m_monster.experience : "";
    }
  }
}
