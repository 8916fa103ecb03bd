/*
 * Junction that leads to another region. It keeps its icon, colour, target region and junction
 * name as serialized fields, and Initialize creates a NavigateView from a prefab, passes these
 * values and the travel callback to it, and registers it as the junction's view.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;
using FunTileCore;

namespace Dungeon {
  public class NavigateModel : JunctionModel {
    public delegate void NavigateHandler(RegionData regionData, string junctionName);

    [SerializeField] [Header("Navigate")]
    private Sprite m_icon;
    [SerializeField]
    private Color m_color;
    [SerializeField]
    private RegionData m_region;
    [SerializeField]
    private string m_junction;

    private NavigateView m_view;

    public RegionData region { get { return m_region; } }
    public string junction { get { return m_junction; } }

    public void Initialize(BoolActive active, NavigateView viewPrefab, NavigateHandler navigateHandler) {
      m_view = Instantiate<NavigateView>(viewPrefab);
      m_view.Initialize(this.transform, active, m_icon, m_color, m_region, m_junction, navigateHandler);

      InitializeJunction(m_view);
    }

    /// <summary>
    /// In edit mode only, labels the editor view with the target region's name, or "no region".
    /// </summary>
    protected override void ShowEditorView(bool show) {
      base.ShowEditorView(show);
      if (!Application.isPlaying && m_editorView != null) {
        m_editorView.SetLabel(m_region != null ? m_region.name : "no region");
      }
    }
  }
}
