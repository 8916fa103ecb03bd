/*
 * Button view for a navigation junction. Initialize attaches it to its junction, sets the icon and
 * colour, and stores the target region, junction name and callback. OnButton passes the region and
 * junction name to the callback and logs an error instead if either the region or the callback is
 * missing.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon {
  public class NavigateView : JunctionView {
    [SerializeField]
    [Header("Navigate")]
    private Image m_icon;

    [SerializeField]
    private InputButton m_input;

    private NavigateModel.NavigateHandler m_navigateHandler;

    private RegionData m_regionData;
    private string m_junctionName;

    public void Initialize(Transform parent, BoolActive active, Sprite icon, Color color, RegionData regionData, string junctionName, NavigateModel.NavigateHandler navigateHandler) {
      InitializeJunction(parent);

      RectTransform t_rectTransform = GetComponent<RectTransform>();
      t_rectTransform.sizeDelta = Vector2.zero;

      m_navigateHandler = navigateHandler;

      m_regionData = regionData;
      m_junctionName = junctionName;

      m_icon.sprite = icon;
      m_icon.color = color;

      // Clicks are allowed only when the junction is active and a region is set.
      m_input.targetInteractable = (active == BoolActive.ACTIVE && m_regionData != null);
    }

    public void OnButton() {
      if (m_regionData == null) {
        Debug.LogError("NavigateView region missing");
        return;
      }

      if (m_navigateHandler == null) {
        Debug.LogError("NavigateView handler missing");
        return;
      }

      m_navigateHandler(m_regionData, m_junctionName);
    }
  }
}
