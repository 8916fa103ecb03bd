/*
 * Asset holding the three tile stacks that DungeonData draws dungeon blocks from: the start
 * section, the repeated middle section and the end section.
 */
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class DungeonLevel : ScriptableObject
    {
        #region Configuration

        [SerializeField] private TileStack m_startStack;
        [SerializeField] private TileStack m_lineStack;
        [SerializeField] private TileStack m_endStack;

        public TileStack startStack { get { return m_startStack; } }
        public TileStack lineStack { get { return m_lineStack; } }
        public TileStack endStack { get { return m_endStack; } }

        #endregion
    }
}
