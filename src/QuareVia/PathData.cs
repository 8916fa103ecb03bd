using System;

namespace QuareVia
{
    /// <summary>
    /// Search settings for PathList.FindPath. GetNeighbors receives them by ref.
    /// </summary>
    public struct PathData
    {
        // field of view (degrees) of each step, centred on the direction to the finish
        public enum Vision { FOV_180 = 180, FOV_270 = 270, FOV_360 = 360 }

        public PathStep start;
        public PathStep finish;
        public Func<PathStep, bool> isValid;   // null: every step is valid
        public float range;                    // highest path cost, 0 for no limit
        public Vision fov;

        public PathData(PathStep start, PathStep finish, Func<PathStep, bool> isValid, float range, Vision fov)
        {
            this.start = start;
            this.finish = finish;
            this.isValid = isValid;
            this.range = range;
            this.fov = fov;
        }
    }
}
