/*
 * Shows an incomplete or complete sprite, with an extra image covering it when the entry is
 * unavailable. Initialize always starts it incomplete, and Complete switches the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
  public class CompletionModel : MonoBehaviour
  {
    [SerializeField]
    private Image m_image;

    [SerializeField]
    private Sprite m_incomplete;

    [SerializeField]
    private Sprite m_complete;

    [SerializeField]
    private Image m_unavailable;

    public void Initialize(bool available)
    {
      m_image.sprite = m_incomplete;
      m_unavailable.enabled = !available;
    }

    public void Complete()
    {
      m_image.sprite = m_complete;
    }
  }
}
