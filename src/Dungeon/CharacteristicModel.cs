/*
 * Shows one characteristic entry. Initialize sets its label and sprites, and Refresh shows the
 * overlay only while the entry is active, which is how the list marks its selected item.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon
{
  public class CharacteristicModel : MonoBehaviour
  {
    [SerializeField]
    private Text m_labelText;

    [SerializeField]
    private Image m_iconImage;

    [SerializeField]
    private Image m_overlayImage;

    public void Initialize(BoolActive active, CharacteristicData data)
    {
      m_labelText.text = data.display;
      m_iconImage.sprite = data.icon;
      m_overlayImage.sprite = data.overlay;
      Refresh(active);
    }

    public void Refresh(BoolActive active)
    {
      m_overlayImage.enabled = active == BoolActive.ACTIVE;
    }
  }
}
