/*
 * Records which cells of a grid sized from a TileStack have been visited, in two ways: a coloured
 * pixel in a point-filtered texture, shown through a sprite at one pixel per unit anchored
 * bottom-left, and one bit per cell in a packed uint array. SetVisitedCell writes both, but
 * texture changes appear only after ApplyVisitedCells.
 */
using UnityEngine;

namespace FunTileCore
{
    public class TileMiniMap
    {
        int m_width;
        int m_height;
        int m_uintWidth;
        uint[] m_visited;
        Texture2D m_texture;
        Sprite m_sprite;

        public TileMiniMap(TileStack stack)
        {
            m_width = stack.cellWidth;
            m_height = stack.cellHeight;
            // Number of uints per row, one bit per column: a width of 40 needs 2.
            m_uintWidth = (m_width + 31) >> 5;
            m_visited = new uint[m_uintWidth * m_height];

            //setup texture
            m_texture = new Texture2D(m_width, m_height, TextureFormat.ARGB32, false);
            m_texture.filterMode = FilterMode.Point;
            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width; x++)
                {
                    m_texture.SetPixel(x, y, new Color(0.0f, 0.0f, 0.0f, 0.01f));
                }
            }
            m_sprite = Sprite.Create(m_texture, new Rect(0.0f, 0.0f, m_width, m_height), new Vector2(0.0f, 0.0f), 1.0f);
        }

        public Sprite sprite { get { return m_sprite; } }
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }

        public void SetVisitedCell(int x, int y, Color color)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                m_texture.SetPixel(x, y, color);
                int idx = x >> 5;
                // Column x uses bit x % 32 of uint x / 32 in its row; x = 37 sets bit 5 of the
                // second uint.
                uint bit = (uint)(1 << (x % 32));
                m_visited[idx + (y * m_uintWidth)] |= bit;
            }
        }

        public void ApplyVisitedCells()
        {
            m_texture.Apply();
        }

        public bool GetVisitedCell(int x, int y)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                int idx = x >> 5;
                uint bit = (uint)(1 << (x % 32));
                return (m_visited[idx + (y * m_uintWidth)] & bit) != 0;
            }
            return false;
        }
    }
}
