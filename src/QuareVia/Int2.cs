/*
 * An integer grid coordinate with value equality and named unit directions, including the four
 * diagonals; UP_RIGHT equals ONE. It gives three measures toward another cell: squared Euclidean
 * distance, a walking cost with diagonal steps at 1.4, and the one-cell step in the direction of
 * the other cell.
 */
using UnityEngine;

namespace QuareVia
{
    public struct Int2
    {
        public static readonly Int2 ZERO = new Int2(0, 0);
        public static readonly Int2 ONE = new Int2(1, 1);
        public static readonly Int2 UP = new Int2(0, 1);
        public static readonly Int2 DOWN = new Int2(0, -1);
        public static readonly Int2 LEFT = new Int2(-1, 0);
        public static readonly Int2 RIGHT = new Int2(1, 0);
        public static readonly Int2 UP_LEFT = new Int2(-1, 1);
        public static readonly Int2 UP_RIGHT = new Int2(1, 1);
        public static readonly Int2 DOWN_LEFT = new Int2(-1, -1);
        public static readonly Int2 DOWN_RIGHT = new Int2(1, -1);

        public int x;
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector3 ToVector3(float z)
        {
            return new Vector3(x, y, z);
        }

        public double SquareDistanceTo(Int2 other)
        {
            // The squares are taken in double, so large differences can't overflow int.
            double dx = other.x - x, dy = other.y - y;
            return dx * dx + dy * dy;
        }

        // grid walking distance: straight steps cost 1, diagonal steps 1.4 (as PathGrid)
        public float PathDistanceTo(Int2 other)
        {
            int dx = Mathf.Abs(other.x - x), dy = Mathf.Abs(other.y - y);
            // From (0,0) to (3,1): 3 + 0.4 × 1 = 3.4, which is two straight steps and one diagonal
            // step.
            return Mathf.Max(dx, dy) + 0.4f * Mathf.Min(dx, dy);
        }

        // unit step (one of the eight directions) towards other
        public Int2 DirectionTo(Int2 other)
        {
            // Each axis is reduced to -1, 0 or 1: from (2,5) to (7,5) gives (1,0), and equal
            // positions give ZERO.
            return new Int2(System.Math.Sign(other.x - x), System.Math.Sign(other.y - y));
        }

        public static Int2 operator +(Int2 a, Int2 b) { return new Int2(a.x + b.x, a.y + b.y); }
        public static Int2 operator -(Int2 a, Int2 b) { return new Int2(a.x - b.x, a.y - b.y); }
        public static bool operator ==(Int2 a, Int2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Int2 a, Int2 b) { return !(a == b); }

        /// <summary>
        /// Only a boxed Int2 can be equal; any other object, or null, gives false.
        /// </summary>
        public override bool Equals(object obj) { return obj is Int2 && this == (Int2)obj; }
        /// <summary>
        /// Equal coordinates give equal hashes, which matches ==.
        /// </summary>
        public override int GetHashCode() { return (x * 397) ^ y; }
        public override string ToString() { return "(" + x + "," + y + ")"; }
    }
}
