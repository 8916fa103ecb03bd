/*
 * A serialized pair of a required level and an assault, read through two getters.
 */
using UnityEngine;

namespace Dungeon
{
    [System.Serializable]
    public struct SkillAssaultLevel
    {
        [SerializeField] private int m_level;
        [SerializeField] private AssaultData m_assault;

        public int level { get { return m_level; } }

        public AssaultData assault { get { return m_assault; } }
    }
}
