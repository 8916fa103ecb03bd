/*
 * Serves as a grid position used as a pathfinding node. Equality and hashing go by position alone,
 * so a search treats two steps on the same cell as the same node, and distances and step costs use
 * Int2.PathDistanceTo. GetNeighbors tries the eight surrounding cells but keeps only those inside
 * the search's field-of-view cone toward the finish.
 */
using System;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon
{
    public class MapPathStep : PathStep
    {
        private static readonly Int2[] s_directions =
        {
            Int2.UP, Int2.DOWN, Int2.LEFT, Int2.RIGHT, Int2.UP_LEFT, Int2.UP_RIGHT, Int2.DOWN_LEFT, Int2.DOWN_RIGHT
        };

        private Int2 m_pos;

        public MapPathStep(Int2 pos, PathStep lastStep, float cost) : base(lastStep, cost)
        {
            m_pos = pos;
        }

        public Int2 pos { get { return m_pos; } }

        public override bool Equals(object obj)
        {
            MapPathStep other = obj as MapPathStep;
            return other != null && other.m_pos == m_pos;
        }

        public override int GetHashCode()
        {
            return m_pos.GetHashCode();
        }

        public override float DistanceTo(PathStep target)
        {
            return m_pos.PathDistanceTo((target as MapPathStep).m_pos);
        }

        public override PathStep[] GetNeighbors(ref PathData data)
        {
            // keep the directions inside the field of view around the direction to the finish
            Int2 goal = (data.finish as MapPathStep).m_pos - m_pos;
            // fov is in degrees and is halved by dividing by 360. Given fov 90 and goal (3,0),
            // cone is 0.707*3 ≈ 2.12. Then (1,0) gives 3 ≥ 2.12 and (1,1) gives 3 ≥ 3.0 - 0.001,
            // so both are kept, while (0,1) gives 0 and is dropped. At the finish goal is zero, so
            // every direction passes.
            double cone = Math.Cos((int)data.fov * Math.PI / 360.0) * Math.Sqrt(goal.SquareDistanceTo(Int2.ZERO));
            List<PathStep> neighbors = new List<PathStep>(s_directions.Length);
            foreach (Int2 dir in s_directions)
            {
                if (dir.x * goal.x + dir.y * goal.y >= cone * Math.Sqrt(dir.SquareDistanceTo(Int2.ZERO)) - 0.001)
                {
                    neighbors.Add(new MapPathStep(m_pos + dir, this, dir.PathDistanceTo(Int2.ZERO)));
                }
            }
            return neighbors.ToArray();
        }
    }
}
