/*
 * Defines a fixed encounter of a given level. It has an optional leader, placed in the BOSS role
 * with a generated name, and denizens whose counts are rolled from HordeRange entries at
 * population time. PopulateHorde expands every range into a flat list, then places the monsters
 * one by one into the caller's locations. It returns how many were placed, leader included.
 */
using FunTileCore;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class EncounterData : ScriptableObject
    {
        public const string DATA_FOLDER = "Monsters/Encounters";

        #region Configuration

        /// <summary>
        /// MissionBounty compares this level against the mission level and the arena's range when
        /// choosing encounters.
        /// </summary>
        [SerializeField] private int m_level;
        [SerializeField] private ScriptableObject m_leader;
        [SerializeField] private List<HordeRange> m_horde;

        #endregion

        //properties
        public int level { get { return m_level; } }

        //methods
        public int PopulateHorde(List<RoleLocation> locations)
        {
            //returns number of monsters placed on the level
            int populated = 0;

            //add leader
            MonsterEntry leader = m_leader != null ? MonsterList.GetMonster(m_leader) : null;
            // A leader that is set but cannot be resolved logs an error and is skipped; the
            // denizens are still placed.
            if (leader != null)
            {
                MonsterName named = leader.template.GenerateName();
                Monster monster = Monster.AddMonster(locations, leader, Monster.Role.BOSS, named);
                if (monster != null)
                {
                    ++populated;
                }
                else
                {
                    Debug.LogError("Encounter leader populate failed");
                }
            }
            else if (m_leader != null)
            {
                Debug.LogError("Encounter leader invalid: " + name);
            }

            //generate horde
            List<MonsterEntry> denizens = new List<MonsterEntry>();
            if (m_horde != null && m_horde.Count > 0)
            {
                for (int entry = 0; entry < m_horde.Count; ++entry)
                {
                    m_horde[entry].AddMonsters(denizens);
                }
            }
            else
            {
                Debug.LogError("Encounter horde missing: " + name);
            }

            //add denizens
            for (int entry = 0; entry < denizens.Count && locations.Count > 0; ++entry)
            {
                // Placement stops when locations run out or at the first failed placement.
                // Leftover denizens are dropped rather than returned as overflow.
                MonsterEntry monsterEntry = denizens[entry];
                Monster monster = Monster.AddMonster(locations, monsterEntry, Monster.Role.MONSTER, null);
                if (monster != null)
                {
                    ++populated;
                }
                else
                {
                    Debug.LogError("Encounter populate failed");
                    break;
                }
            }
            return populated;
        }
    }

    [System.Serializable]
    public class HordeRange
    {
        #region Configuration

        [SerializeField] private int m_minimum;
        [SerializeField] private int m_maximum;
        [SerializeField] private ScriptableObject m_denizen;

        #endregion

        public void AddMonsters(List<MonsterEntry> denizens)
        {
            // Rejects negative minimums, maximums below 1 and inverted ranges, so 0 to 0 is
            // invalid while 0 to 1 is allowed.
            if (m_minimum < 0 || m_maximum < 1 || m_maximum < m_minimum)
            {
                //should validate ahead of time
                Debug.LogError("Horde random range invalid: " + (m_denizen != null ? m_denizen.name : "null"));
                return;
            }

            // A denizen that MonsterList cannot resolve adds nothing, and nothing is logged.
            MonsterEntry entry = MonsterList.GetMonster(m_denizen);
            if (entry != null)
            {
                // Integer Random.Range excludes its upper bound, hence the + 1: a range of 2 to 4
                // yields 2, 3 or 4 copies of the same entry.
                int count = UnityEngine.Random.Range(m_minimum, m_maximum + 1);
                for (int add = 0; add < count; ++add)
                {
                    denizens.Add(entry);
                }
            }
        }
    }
}
