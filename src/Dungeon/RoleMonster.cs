/*
 * Role for monster spawn points. Each placement is filed in a static list under the asset's
 * Monster.Role. GetLocations hands those lists out, and DestroyInstances clears them and calls
 * Monster.DestroyInstances.
 */
using System.Collections.Generic;
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleMonster : RoleBase
    {
        [SerializeField]
        Sprite m_sprite = null;

        [SerializeField]
        Monster.Role m_role;

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return name; } }

        /// <summary>
        /// Creates the list for a role on its first placement, then appends to it.
        /// </summary>
        public override void CreateInstance(RoleLocation location)
        {
            List<RoleLocation> locations;
            if (!s_locations.ContainsKey(m_role))
            {
                locations = new List<RoleLocation>();
                s_locations[m_role] = locations;
            }
            else
            {
                locations = s_locations[m_role];
            }

            locations.Add(location);
        }

        public override void DestroyInstances()
        {
            s_locations.Clear();

            Monster.DestroyInstances();
        }

        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, 1.0f, 1.0f);
        }

        /// <summary>
        /// Appends every stored location for the role to the caller's list and empties the stored
        /// list, so each location is handed out once. A second call for the same role adds nothing.
        /// A role that was never placed logs an error and leaves the caller's list unchanged.
        /// </summary>
        public static void GetLocations(Monster.Role role, List<RoleLocation> locations)
        {
            if (s_locations.ContainsKey(role))
            {
                List<RoleLocation> availLocations = s_locations[role];
                if (availLocations != null && availLocations.Count > 0)
                {
                    foreach (RoleLocation locAvail in availLocations)
                    {
                        locations.Add(locAvail);
                    }

                    availLocations.Clear();
                }
                else if (availLocations == null)
                {
                    Debug.LogError("Monster locations empty: " + role);
                }
            }
            else
            {
                Debug.LogError("Monster locations missing: " + role);
            }
        }

        static Dictionary<Monster.Role, List<RoleLocation>> s_locations = new Dictionary<Monster.Role, List<RoleLocation>>();
    }
}
