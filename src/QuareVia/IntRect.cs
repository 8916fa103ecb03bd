/*
 * An integer rectangle given by an origin and a size, with exclusive end edges. OrderMinMax builds
 * it from two corners in any order. ClampPositive clips it in place to a grid starting at zero,
 * and Contains tests containment in either direction.
 */
using UnityEngine;

namespace QuareVia
{
    public struct IntRect
    {
        public enum Inclusive { FALSE, TRUE }    // TRUE: the second corner is inside the rectangle
        public enum Inverse { FALSE, TRUE }      // TRUE: test whether the other rectangle contains this one

        public int x;
        public int y;
        public int width;
        public int height;

        public IntRect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public int xEnd { get { return x + width; } }     // exclusive
        public int yEnd { get { return y + height; } }    // exclusive

        public static IntRect OrderMinMax(int x1, int y1, int x2, int y2, Inclusive inclusive)
        {
            // Corners (5,2) and (1,4), inclusive, give x 1, y 2, width 5, height 3.
            int add = (inclusive == Inclusive.TRUE) ? 1 : 0;
            return new IntRect(Mathf.Min(x1, x2), Mathf.Min(y1, y2), Mathf.Abs(x2 - x1) + add, Mathf.Abs(y2 - y1) + add);
        }

        // clip to the cells [0, width) x [0, height)
        public void ClampPositive(int width, int height)
        {
            // Rect (-2,1,5,3) clamped to 4x4 gives right 3 and top 4, then x 0, y 1, width 3,
            // height 3. A rectangle fully outside ends with width or height 0.
            int right = Mathf.Min(xEnd, width);
            int top = Mathf.Min(yEnd, height);
            x = Mathf.Max(x, 0);
            y = Mathf.Max(y, 0);
            this.width = Mathf.Max(right - x, 0);
            this.height = Mathf.Max(top - y, 0);
        }

        public bool Contains(IntRect other, Inverse inverse)
        {
            IntRect outer = (inverse == Inverse.TRUE) ? other : this;
            IntRect inner = (inverse == Inverse.TRUE) ? this : other;
            // Shared edges count as inside, so equal rectangles contain each other.
            return inner.x >= outer.x && inner.y >= outer.y && inner.xEnd <= outer.xEnd && inner.yEnd <= outer.yEnd;
        }
    }
}
