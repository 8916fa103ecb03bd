/*
 * Shows a tile minimap in a popup: Initialize builds the map image from a TileStack and sizes it
 * to the map's width and height in pixels, and Open scrolls the view toward a tile position before
 * opening. The miniMapTransform setter moves a cursor to a tile; it reads m_miniMap, so Initialize
 * must run first.
 */
using UnityEngine;
using UnityEngine.UI;

using QuareVia;
using FunTileCore;

namespace Dungeon {
  public class MiniMapModel : PopupModel {
    [Header("MiniMap")]
    [SerializeField] private Image m_mapImage;
    [SerializeField] private ScrollRect m_mapScroll;
    [SerializeField] private Image m_mapCursor;

    private TileMiniMap m_miniMap;

    public TileMiniMap miniMap { get { return m_miniMap; } }
    /// <summary>
    /// Setting this moves the cursor from tile coordinates into a space centred on the map image,
    /// and the +0.5 puts it on the middle of the tile: on a 64-wide map, x = 10 gives 10 - 32 + 0.5
    /// = -21.5.
    /// </summary>
    public Int2 miniMapTransform {
      set {
        m_mapCursor.rectTransform.localPosition = new Vector3(value.x - m_miniMap.width / 2f + 0.5f,
                                                               value.y - m_miniMap.height / 2f + 0.5f,
                                                               0f);
      }
    }

    public void Initialize(string heading, TileStack tileStack) {
      InitializePopup(heading, null, Close.YES);

      m_miniMap = new TileMiniMap(tileStack);
      m_mapImage.sprite = m_miniMap.sprite;
      m_mapImage.rectTransform.sizeDelta = new Vector2(m_miniMap.width, m_miniMap.height);
    }

    public void Open(Int2 position) {
      // A position at the map's centre gives exactly 0.5 on either axis. Each offset from the
      // centre is divided by a fixed difference of two constants, so the result can fall outside 0
      // to 1 near the edges.
      m_mapScroll.horizontalNormalizedPosition = (position.x - m_miniMap.width / 2f) / (512f - 296f) + 0.5f;
      m_mapScroll.verticalNormalizedPosition = (position.y - m_miniMap.height / 2f) / (552f - 276f) + 0.5f;

      DoOpen();
    }
  }
}
