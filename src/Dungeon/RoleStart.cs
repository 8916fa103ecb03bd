/*
 * Role for player start cells, kept in a static list until DestroyInstances.
 */
using System.Collections.Generic;
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleStart : RoleBase
    {
        [SerializeField]
        Sprite m_sprite = null;

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return "Start"; } }

        public override void CreateInstance(RoleLocation location)
        {
            s_locations.Add(location);
        }

        public override void DestroyInstances()
        {
            s_locations.Clear();
        }

        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, 1.0f, 1.0f);
        }

        /// <summary>
        /// Returns a random start without removing it, so repeated calls may return the same cell.
        /// With no start placed, it falls back to cell (0, 0) with rotation 0.
        /// </summary>
        public static RoleLocation GetStartCell()
        {
            if (s_locations.Count > 0)
            {
                int index = Random.Range(0, s_locations.Count);
                return s_locations[index];
            }

            return new RoleLocation(new Int2(0, 0), 0f);
        }

        static List<RoleLocation> s_locations = new List<RoleLocation>();
    }
}
