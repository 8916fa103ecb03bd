/*
 * Role for exit tiles. Each placement records its location by map position and spawns an
 * ExitPoint, and IsExitAt answers whether a cell holds an exit. DestroyInstances removes the exit
 * points and empties the lookup.
 */
using System.Collections.Generic;
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleExit : RoleBase
    {
        [SerializeField]
        Sprite m_sprite = null;

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return "Exit"; } }

        public override void CreateInstance(RoleLocation location)
        {
            // Dictionary.Add throws if two exits share a position.
            s_locations.Add(location.position, location);

            ExitPoint.CreateInstance(location);
        }

        public override void DestroyInstances()
        {
            ExitPoint.DestroyInstances();

            s_locations.Clear();
        }

        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, 1.0f, 1.0f);
        }

        public static bool IsExitAt(Int2 pos)
        {
            return s_locations.ContainsKey(pos);
        }

        static Dictionary<Int2, RoleLocation> s_locations = new Dictionary<Int2, RoleLocation>();
    }
}
