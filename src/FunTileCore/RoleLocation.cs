/*
 * Immutable value that holds an integer grid position and a rotation behind read-only getters. The
 * two constructors differ only in taking the position as separate x and y or as an Int2.
 */
using UnityEngine;
using QuareVia;

namespace FunTileCore
{
    public struct RoleLocation
    {
        private Int2 m_position;
        private float m_rotation;

        public RoleLocation(int x, int y, float rotation)
        {
            m_position = new Int2(x, y);
            m_rotation = rotation;
        }
        public RoleLocation(Int2 position, float rotation)
        {
            m_position = position;
            m_rotation = rotation;
        }

        public Int2 position { get { return m_position; } }
        public float rotation { get { return m_rotation; } }
    }
}
