/*
 * A serializable value pair of an edge size and a position scale, set in the inspector and
 * read-only at runtime.
 */
using UnityEngine;

namespace Dungeon
{
    [System.Serializable]
    public struct AspectRenderData
    {
        [SerializeField]
        private AspectAnimation.Size m_edgeSize;

        [SerializeField]
        private float m_positionScale;

        public AspectAnimation.Size edgeSize { get { return m_edgeSize; } }
        public float positionScale { get { return m_positionScale; } }
    }
}
