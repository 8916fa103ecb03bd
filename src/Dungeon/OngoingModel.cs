/*
 * Shows an ongoing effect as its icon and a coloured list of its trait tunes, and hides both parts
 * when given null.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon {
  public class OngoingModel : MonoBehaviour {
    [SerializeField] private Image m_image;
    [SerializeField] private Text m_text;

    private AspectOngoing m_ongoing;

    public void Initialize(AspectOngoing ongoing) {
      m_ongoing = ongoing;
      Refresh();
    }

    public void Refresh() {
      if (m_ongoing != null) {
        m_image.sprite = m_ongoing.info.iconSprite;
        m_image.enabled = true;

        string t_text = "";
        foreach (AspectOngoing.Data t_data in m_ongoing.traits) {
          // Positive tunes get a "+" and the entries are joined without a separator: tunes 2 and
          // -1 give "+2" and "-1" side by side. Zero shows "0".
          t_text += UnityExt.ColorText((t_data.m_tune > 0 ? "+" : "") + t_data.m_tune.ToString(), t_data.traitColor);
        }
        m_text.text = t_text;
        m_text.enabled = true;
      } else {
          m_image.enabled = false;
          m_text.enabled = false;
      }
    }
  }
}
