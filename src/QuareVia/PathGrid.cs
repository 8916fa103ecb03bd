/*
 * Computes shortest path lengths from the center of a square grid, of the given radius around a
 * map position, to the cells reachable from it. Cells are pooled PathCell objects stored in a
 * row-major array. Open cells also sit on a doubly linked list of cells whose eight directions are
 * not all resolved. BuildPaths walks that list repeatedly under a growing length limit, so shorter
 * paths settle before longer ones, while blocked cells are marked and never extended. DrawPaths
 * draws each cell's step back along its shortest path.
 */
using UnityEngine;

namespace QuareVia
{
    public class PathGrid
    {
        /// <summary>
        /// Values index s_move and each cell's length array, with COUNT as the array size.
        /// </summary>
        public enum Direction { U, L, R, D, UL, UR, DL, DR, COUNT };
        public delegate ushort GetColliders(Int2 position);

        private const int MAX_SHORTEST = 3;

        private Int2 m_mapPosition;
        private GetColliders m_getColliders;
        /// <summary>
        /// Collider bits that block a cell when they overlap what GetColliders returns.
        /// </summary>
        private ushort m_mapColliders;
        private int m_radius;
        private int m_edge;
        private int m_cellCount;
        /// <summary>
        /// Local position (x, y) sits at index (y + radius) * edge + (x + radius). The move offsets
        /// assume this layout.
        /// </summary>
        private PathCell[] m_cells;
        /// <summary>
        /// Ends of the list of open cells that still have unrecorded directions.
        /// </summary>
        private PathCell m_pathHead;
        private PathCell m_pathTail;
        /// <summary>
        /// Longest path length a new cell may be created with during the current pass.
        /// </summary>
        private float m_linkLength;

        /// <summary>
        /// Shared by every grid, as are s_move and the cell pool.
        /// </summary>
        private static float s_totalPathTime = 0;
        private static float s_totalPathCount = 0;
        private static PathMove[] s_move = new PathMove[(int)Direction.COUNT];

        public static float averagePathTime
        {
            get
            {
                if(s_totalPathCount > 0)
                {
                    return s_totalPathTime / s_totalPathCount;
                }
                return 0f;
            }
            set
            {
                // Once 100 samples are held, both totals halve before the new sample is added, so
                // older times fade. Example: 100 samples totalling 2 seconds become 50 totalling
                // 1.
                if(s_totalPathCount >= 100)
                {
                    s_totalPathTime /= 2f;
                    s_totalPathCount /= 2f;
                }
                s_totalPathTime += value;
                s_totalPathCount += 1f;
            }
        }

        public PathGrid(GetColliders getColliders, ushort mapColliders, int gridRadius)
        {
            m_getColliders = getColliders;
            m_mapColliders = mapColliders;
            m_radius = gridRadius;
            // Side length of the square. For example, radius 2 gives edge 5 and 25 cells.
            m_edge = m_radius + 1 + m_radius;
            m_cellCount = m_edge * m_edge;

            // Fills the static s_move table. The offsets depend on edge, so they match the most
            // recently constructed grid.
            PathMove.Set(Direction.U, Int2.UP, m_edge, 1.0f, Direction.D);
            PathMove.Set(Direction.L, Int2.LEFT, -1, 1.0f, Direction.R);
            PathMove.Set(Direction.R, Int2.RIGHT, 1, 1.0f, Direction.L);
            PathMove.Set(Direction.D, Int2.DOWN, -m_edge, 1.0f, Direction.U);
            // Diagonal steps cost 1.4, close to the square root of two.
            PathMove.Set(Direction.UL, Int2.UP_LEFT, m_edge-1, 1.4f, Direction.DR);
            PathMove.Set(Direction.UR, Int2.UP_RIGHT, m_edge+1, 1.4f, Direction.DL);
            PathMove.Set(Direction.DL, Int2.DOWN_LEFT, -m_edge-1, 1.4f, Direction.UR);
            PathMove.Set(Direction.DR, Int2.DOWN_RIGHT, -m_edge+1, 1.4f, Direction.UL);

            m_cells = new PathCell[m_cellCount];
            for(int i=0; i<m_cellCount; i++)
            {
                m_cells[i] = null;
            }
            // Pre-fills the shared pool with one cell per slot. Append still allocates if the pool
            // runs dry.
            PathCell.CreatePool(m_cellCount);
        }

        /// <summary>
        /// The length limit starts at 1.5 and rises by one while it stays below the radius. With
        /// radius 4, passes run at 1.5, 2.5 and 3.5, so cells whose shortest path exceeds 3.5 are
        /// never created. The elapsed real time is fed to averagePathTime.
        /// </summary>
        public void BuildPaths(Int2 mapPosition)
        {
            float startTime = Time.realtimeSinceStartup;
            m_mapPosition = mapPosition;
            ClearPaths();

            // With radius 2, the center index is 2 * 5 + 2 = 12.
            int centerIndex = m_radius * m_edge + m_radius;
            m_pathHead = PathCell.Append(Int2.ZERO, centerIndex, null);
            // A zero length also makes the center read as a collider, both to its neighbours and
            // to DrawPaths.
            m_pathHead.SetCenter();
            m_pathTail = m_pathHead;

            m_linkLength = 1.5f;
            while (m_pathHead != null && m_linkLength < m_radius)
            {
                // Cells appended during the walk are visited in the same pass. A cell unlinked
                // mid-walk keeps its own next pointer, so iteration continues past it.
                for(PathCell current = m_pathHead; current != null; current = current.next)
                {
                    for(int i=0; i<(int)Direction.COUNT; i++)
                    {
                        // Directions left unrecorded, such as ones refused by the length limit,
                        // are retried on later passes.
                        if(current.NotLinked(i))
                        {
                            LinkCell(current, s_move[i]);
                        }
                    }
                }
                m_linkLength++;
            }
            averagePathTime = Time.realtimeSinceStartup - startTime;
        }

        public void DrawPaths(Int2 mapPosition)
        {
            for (int i = 0; i < m_cellCount; i++)
            {
                PathCell current = m_cells[i];
                if(current != null)
                {
                    current.DrawPaths(mapPosition);
                }
            }
        }

        public void ClearPaths()
        {
            for (int i = 0; i < m_cellCount; i++)
            {
                PathCell current = m_cells[i];
                if (current != null)
                {
                    m_cells[i] = null;
                    current.Pool();
                }
            }
        }

        /// <summary>
        /// Resolves one direction from a cell. Targets outside the square stay unrecorded. A new
        /// open neighbour is created within the limit and appended to the list, while a new blocked
        /// one is stored off the list. An existing neighbour either records a wall or is linked
        /// both ways. Any cell with all eight directions recorded leaves the list.
        /// </summary>
        private void LinkCell(PathCell from, PathMove move)
        {
            Int2 toPos = from.position + move.position;
            if(toPos.x < -m_radius || toPos.x > m_radius || toPos.y < -m_radius || toPos.y > m_radius)
            {
                return;
            }

            // Candidate length at the neighbour through this cell. For example, a straight step
            // from a cell at 1.4 gives 2.4.
            float pathLength = from.shortestPath + move.length;
            int toIndex = from.index + move.offset;
            PathCell to = m_cells[toIndex];

            if(to == null)
            {
                // Too long for this pass. The direction stays unrecorded, so a later pass with a
                // larger limit creates the cell.
                if(pathLength > m_linkLength)
                {
                    return;
                }
                Int2 worldPos = toPos + m_mapPosition;
                ushort colliders = m_getColliders(worldPos);
                if((colliders & m_mapColliders) == 0)
                {
                    m_pathTail = PathCell.Append(toPos, toIndex, m_pathTail);
                    m_cells[m_pathTail.index] = m_pathTail;
                    from.ToCell(move.direction, pathLength);
                    m_pathTail.ToCell(move.reverse, pathLength);
                }
                else
                {
                    // A null tail keeps blocked cells off the open list, and SetCollider marks all
                    // their directions done.
                    to = PathCell.Append(toPos, toIndex, null);
                    m_cells[to.index] = to;
                    to.SetCollider();
                    from.ToCollider(move.direction);
                }
            }
            else
            {
                if(to.collider)
                {
                    from.ToCollider(move.direction);
                }
                else
                {
                    from.ToCell(move.direction, pathLength);
                    to.ToCell(move.reverse, pathLength);
                    // The neighbour may have just gained its last link.
                    if(to.linked)
                    {
                        UnlinkCell(to);
                    }
                }
            }
            if(from.linked)
            {
                UnlinkCell(from);
            }
        }

        private void UnlinkCell(PathCell cell)
        {
            if(cell.previous == null)
            {
                m_pathHead = cell.next;
            }
            if(cell.next == null)
            {
                m_pathTail = cell.previous;
            }
            cell.Unlink();
        }

        /// <summary>
        /// One row of the direction table: the local step, the array offset, the step cost, and the
        /// opposite direction used to record the link on the neighbour.
        /// </summary>
        public struct PathMove
        {
            public Direction direction { get; private set; }
            public Int2 position { get; private set; }
            public int offset { get; private set; }
            public float length { get; private set; }
            public Direction reverse { get; private set; }

            public static void Set(Direction direction, Int2 position, int offset, float length, Direction reverse)
            {
                int index = (int)direction;
                if (index < 0 || index >= (int)Direction.COUNT)
                {
                    return;
                }
                PathMove move = new PathMove();
                move.direction = direction;
                move.position = position;
                move.offset = offset;
                move.length = length;
                move.reverse = reverse;
                s_move[index] = move;
            }
        }

        /// <summary>
        /// Grid node pooled through a static free list threaded on next. Each direction length is
        /// -1 until recorded, 0 for a wall, or a positive path length. shortestPath is -1 until the
        /// cell is first linked, and 0 for colliders and the center.
        /// </summary>
        public class PathCell
        {
            private static PathCell s_cellPool = null;
            private int m_links = 0;
            private float[] m_lengths = new float[(int)Direction.COUNT];
            private int m_shortestIndex = -1;

            /// <summary>
            /// Each newly constructed cell goes straight into the pool.
            /// </summary>
            private PathCell() { Pool(); }

            public Int2 position { get; private set; }
            public int index { get; private set; }
            public float shortestPath { get; private set; }
            public PathCell previous { get; private set; }
            public PathCell next { get; private set; }

            public bool collider { get { return (shortestPath == 0f); } }
            /// <summary>
            /// m_links counts recorded directions. Reaching COUNT means nothing is left to resolve.
            /// </summary>
            public bool linked { get { return (m_links >= (int)Direction.COUNT); } }
            public bool NotLinked(int linkIndex) { return (m_lengths[linkIndex] < 0f); }

            public static void CreatePool(int count)
            { for (int i = 0; i < count; i++) { new PathCell(); } }

            /// <summary>
            /// Takes a cell from the pool, allocating one if the pool is empty, and links it after
            /// tail when a tail is given.
            /// </summary>
            public static PathCell Append(Int2 position, int index, PathCell tail)
            {
                if (s_cellPool == null)
                {
                    new PathCell();
                }
                PathCell cell = s_cellPool;
                s_cellPool = cell.next;

                if (tail != null)
                {
                    tail.next = cell;
                }
                cell.previous = tail;
                cell.next = null;

                cell.position = position;
                cell.index = index;
                return cell;
            }
            public void SetCenter()
            {
                shortestPath = 0f;
            }
            public void SetCollider()
            {
                shortestPath = 0f;
                m_links = (int)Direction.COUNT;
            }
            public void ToCollider(Direction direction)
            {
                m_lengths[(int)direction] = 0f; m_links++;
            }
            /// <summary>
            /// Records the length for a direction. The smallest length seen becomes shortestPath,
            /// and its direction is kept for DrawPaths.
            /// </summary>
            public void ToCell(Direction direction, float pathLength)
            {
                m_lengths[(int)direction] = pathLength; m_links++;
                if (shortestPath < 0f || shortestPath > pathLength)
                {
                    shortestPath = pathLength;
                    m_shortestIndex = (int)direction;
                }
            }
            /// <summary>
            /// Only the neighbours are repointed. This cell keeps its own previous and next, which
            /// lets an ongoing walk move on.
            /// </summary>
            public void Unlink()
            {
                if (previous != null)
                {
                    previous.next = next;
                }
                if (next != null)
                {
                    next.previous = previous;
                }
            }
            /// <summary>
            /// Resets the lengths, link count and shortest length, then pushes the cell onto the
            /// pool. Append later overwrites previous.
            /// </summary>
            public void Pool()
            {
                for (int i = 0; i < (int)Direction.COUNT; i++)
                {
                    m_lengths[i] = -1;
                }
                m_links = 0;
                shortestPath = -1;
                next = s_cellPool;
                s_cellPool = this;
            }

            /// <summary>
            /// Draws a red line, at z = -1, half a step from the cell toward the neighbour its
            /// shortest path came through.
            /// </summary>
            public void DrawPaths(Int2 mapPosition)
            {
                if (this.collider)
                {
                    return;
                }
                Vector3 from = new Vector3(mapPosition.x + this.position.x, mapPosition.y + this.position.y, -1);
                Int2 move = s_move[m_shortestIndex].position;
                Vector3 to = new Vector3(from.x + (move.x / 2f), from.y + (move.y / 2f), -1);
                Debug.DrawLine(from, to, Color.red);
            }
        }
    }
}
