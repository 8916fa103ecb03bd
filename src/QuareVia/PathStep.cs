namespace QuareVia
{
    /// <summary>
    /// One search node. Its cost is the sum along the previous chain.
    /// </summary>
    public abstract class PathStep
    {
        private PathStep m_previous;
        internal float m_cost;       // from the start of the path
        internal float m_distance;   // estimate to the finish, set by PathList

        protected PathStep(PathStep lastStep, float cost)
        {
            m_previous = lastStep;
            // Example: a previous cost of 2.4 plus a step of 1 gives 3.4. The start has no
            // previous and starts from 0.
            m_cost = (lastStep != null ? lastStep.m_cost : 0f) + cost;
        }

        public PathStep previous { get { return m_previous; } }
        public float distance { get { return m_distance; } }

        public abstract float DistanceTo(PathStep target);
        public abstract PathStep[] GetNeighbors(ref PathData data);
    }
}
