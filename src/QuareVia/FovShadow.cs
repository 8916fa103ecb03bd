/*
 * Computes the field of view around a collider cell by recursive shadowcasting. SetVisibleMap
 * stores the center, range, wall mode, mask and callback, reports the center, then casts eight
 * octants. Each CastOctant scans rows outward inside an arc bounded by a start and an end slope,
 * reporting cells through the callback. When it meets a blocking cell, it recurses for the open
 * arc beyond, then narrows its own arc past the wall.
 */
using UnityEngine;

namespace QuareVia
{
    public class FovShadow
    {
        /// <summary>
        /// The boolean is true for the center, and for blocking cells when walls are shown. It is
        /// false for open cells.
        /// </summary>
        public delegate void VisibleDelegate(SpriteTile.ColliderCell collider, bool visible);
        public struct VisibleState
        {
            public float brightness;
            public bool collider;
            public VisibleState(float brightness, bool collider) { this.brightness = brightness; this.collider = collider; }
        }
        public enum Walls { HIDE, SHOW }

        private Int2 m_centerPos;
        private int m_visibleRange;
        private double m_rangeSquare;
        private Walls m_walls;
        private SpriteTile.ColliderCell m_colliderCell;
        private uint m_colliderMask;

        private VisibleDelegate m_SetVisible;

        public void SetVisibleMap(SpriteTile.ColliderCell colliderCell, int range, Walls walls, uint colliderMask, VisibleDelegate SetVisible)
        {
            m_centerPos = colliderCell.pos;
            m_visibleRange = range;
            // Adding half a cell rounds the circle outward. Range 3 gives 12.25, so row offset 2
            // at distance 3 (13) is cut, while offset 1 (10) is kept.
            m_rangeSquare = (m_visibleRange + 0.5) * (m_visibleRange + 0.5);
            m_walls = walls;
            m_colliderCell = colliderCell;
            m_colliderMask = colliderMask;
            m_SetVisible = SetVisible;

            // center
            m_SetVisible(colliderCell, true);

            // rays
            CastOctant(1, 1.0f, 0.0f, 0, Int2.DOWN_LEFT.x, Int2.DOWN_LEFT.y, 0);
            // Each pair covers the two octants beside one diagonal. The second call swaps which
            // axis advances per row and which runs along it.
            CastOctant(1, 1.0f, 0.0f, Int2.DOWN_LEFT.x, 0, 0, Int2.DOWN_LEFT.y);

            CastOctant(1, 1.0f, 0.0f, 0, Int2.DOWN_RIGHT.x, Int2.DOWN_RIGHT.y, 0);
            CastOctant(1, 1.0f, 0.0f, Int2.DOWN_RIGHT.x, 0, 0, Int2.DOWN_RIGHT.y);

            CastOctant(1, 1.0f, 0.0f, 0, Int2.UP_RIGHT.x, Int2.UP_RIGHT.y, 0);
            CastOctant(1, 1.0f, 0.0f, Int2.UP_RIGHT.x, 0, 0, Int2.UP_RIGHT.y);

            CastOctant(1, 1.0f, 0.0f, 0, Int2.UP_LEFT.x, Int2.UP_LEFT.y, 0);
            CastOctant(1, 1.0f, 0.0f, Int2.UP_LEFT.x, 0, 0, Int2.UP_LEFT.y);
        }

        /// <summary>
        /// start and end are arc slopes, 1 at the diagonal and 0 at the axis. distance is the first
        /// row to scan. xx, xy, yx and yy map the row offset and the distance onto map x and y.
        /// </summary>
        private void CastOctant(int distance, float start, float end, int xx, int xy, int yx, int yy)
        {
            float current = 0.0f;
            if (start < end)
            {
                return;
            }
            // Rows stop once the range is passed or a row ends inside a wall, since the recursive
            // calls then own every remaining open arc.
            for (bool prevCollider = false; distance <= m_visibleRange && !prevCollider; distance++)
            {
                Int2 position;
                for (int dx = -distance; dx <= 0; dx++)
                {
                    position.x = m_centerPos.x + dx * xx + -distance * xy;
                    position.y = m_centerPos.y + dx * yx + -distance * yy;

                    float leftSlope = (dx - 0.5f) / (-distance + 0.5f);
                    float rightSlope = (dx + 0.5f) / (-distance - 0.5f);

                    // Cells wholly before the arc are skipped. Once a cell lies wholly after it,
                    // the rest of the row does too.
                    if (start < rightSlope)
                    {
                        continue;
                    }
                    if (end > leftSlope)
                    {
                        break;
                    }

                    double squareDist = (dx * dx) + (distance * distance);

                    uint collider = m_colliderCell.GetCollider(position);

                    // Inside a run of blocking cells, current tracks the right slope of the latest
                    // one, so the open arc resumes just past the wall.
                    if (prevCollider)
                    {
                        // in collider run
                        if ((collider & m_colliderMask) != 0u)
                        {
                            // still collider
                            if (m_walls == Walls.SHOW)
                            {
                                m_SetVisible(m_colliderCell, true);
                            }
                            current = rightSlope;
                        }
                        else
                        {
                            m_SetVisible(m_colliderCell, false);

                            // not a collider
                            prevCollider = false;
                            // start a new vision
                            start = current;
                        }
                    }
                    else if (squareDist <= m_rangeSquare)
                    {
                        // A new wall spawns a cast one row further out, over the arc from start to
                        // the wall's left edge.
                        if ((collider & m_colliderMask) != 0u)
                        {
                            // new collider
                            if (m_walls == Walls.SHOW)
                            {
                                m_SetVisible(m_colliderCell, true);
                            }

                            // new wall
                            prevCollider = true;
                            // recurse start
                            CastOctant(distance + 1, start, leftSlope, xx, xy, yx, yy);
                            // next start
                            current = rightSlope;
                        }
                        else
                        {
                            // visible not collider, nothing new
                            m_SetVisible(m_colliderCell, false);
                        }
                    }
                }
                // bright ran out; or a collider
            }
        }
    }
}
