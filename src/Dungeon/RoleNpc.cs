/*
 * Role for NPC spawn points, collected in a static list. GetRandomLocation and
 * GetRemainingLocations hand them out without repeats. DestroyInstances clears the list and calls
 * Npc.DestroyInstances.
 */
using System.Collections.Generic;
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleNpc : RoleBase
    {
        [SerializeField]
        Sprite m_sprite = null;

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return name; } }

        public override void CreateInstance(RoleLocation location)
        {
            s_locations.Add(location);
        }

        public override void DestroyInstances()
        {
            s_locations.Clear();

            Npc.DestroyInstances();
        }

        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, 1.0f, 1.0f);
        }

        /// <summary>
        /// Picks a uniform random index (integer Random.Range excludes Count) and removes that
        /// entry, so it cannot be picked again. With none left, it returns false and leaves
        /// location as it was.
        /// </summary>
        public static bool GetRandomLocation(ref RoleLocation location)
        {
            if (s_locations.Count > 0)
            {
                int index = Random.Range(0, s_locations.Count);
                location = s_locations[index];

                s_locations.RemoveAt(index);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Moves every location not yet taken into the caller's list and empties the pool.
        /// </summary>
        public static void GetRemainingLocations(List<RoleLocation> locations)
        {
            if (s_locations.Count > 0)
            {
                foreach (RoleLocation locAvail in s_locations)
                {
                    locations.Add(locAvail);
                }

                s_locations.Clear();
            }
        }

        static List<RoleLocation> s_locations = new List<RoleLocation>();
    }
}
