/*
 * Holds an A* result as its final step. The route is read back through each step's previous link,
 * and totalCost is that step's accumulated cost. The search pops the open entry with the lowest
 * cost plus estimate, expands it through GetNeighbors, and filters neighbours by the closed set,
 * range and the validity test. It also remembers the step nearest the finish as a fallback.
 */
using System.Collections.Generic;

namespace QuareVia
{
    public class PathList
    {
        private PathStep m_lastStep;

        private PathList(PathStep lastStep)
        {
            m_lastStep = lastStep;
        }

        public PathStep lastStep { get { return m_lastStep; } }
        public float totalCost { get { return m_lastStep.m_cost; } }

        // A* search from data.start to data.finish within data.range; when the finish cannot be
        // reached (e.g. it is an occupied cell) the path to the step closest to it, null if no step gets closer
        public static PathList FindPath(PathData data)
        {
            List<PathStep> open = new List<PathStep>();
            HashSet<PathStep> closed = new HashSet<PathStep>();
            // Holds the step with the smallest estimate to the finish, with ties going to the
            // lower cost.
            PathStep best = data.start;
            // The start needs its estimate before the first pick; neighbours get theirs below.
            best.m_distance = best.DistanceTo(data.finish);
            open.Add(best);
            while (open.Count > 0)
            {
                int index = 0;
                // A linear scan for the lowest cost plus estimate; on a tie the earlier entry
                // wins.
                for (int i = 1; i < open.Count; i++)
                {
                    if (open[i].m_cost + open[i].m_distance < open[index].m_cost + open[index].m_distance)
                    {
                        index = i;
                    }
                }
                PathStep step = open[index];
                open.RemoveAt(index);
                // The finish is tested before the closed check, so the first finish popped is
                // returned.
                if (step.Equals(data.finish))
                {
                    return new PathList(step);
                }
                // The open list can hold one position several times; any pop after the first is
                // dropped.
                if (!closed.Add(step))
                {
                    continue;
                }
                if (step.m_distance < best.m_distance || (step.m_distance == best.m_distance && step.m_cost < best.m_cost))
                {
                    best = step;
                }
                foreach (PathStep next in step.GetNeighbors(ref data))
                {
                    // A range of 0 means no limit; a neighbour rejected here is never added to the
                    // open list.
                    if (closed.Contains(next) || (data.range > 0f && next.m_cost > data.range) ||
                        (data.isValid != null && !data.isValid(next)))
                    {
                        continue;
                    }
                    next.m_distance = next.DistanceTo(data.finish);
                    open.Add(next);
                }
            }
            // Reference comparison: if no step became better than the start, there is no path.
            return (best != data.start) ? new PathList(best) : null;
        }
    }
}
