/*
 * Describes a monster population made of one leader type plus guard, brute and horde ranges, and
 * places it into role locations. Each public Populate method first gathers locations for its role.
 * It then appends freshly rolled entries to a list and hands that list to the private Populate
 * helper. The helper places what fits and leaves the rest in the list, which the brute and horde
 * calls share as overflow. A negative experience budget means no limit; otherwise entries costing
 * more than what remains are skipped. JunctionStep is a path-search step over junctions with
 * uniform cost.
 */
using QuareVia;
using FunTileCore;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    [System.Serializable]
    public class HordeData
    {
        #region Configuration

        /// <summary>
        /// Resolved through MonsterList and used as the leader, as the boss in PopulateBoss, and
        /// for mission target names.
        /// </summary>
        [SerializeField] private ScriptableObject m_leader;
        [SerializeField] private List<HordeRange> m_guards;
        [SerializeField] private List<HordeRange> m_brutes;
        [SerializeField] private List<HordeRange> m_horde;

        #endregion

        //properties
        public MonsterEntry leaderEntry { get { return m_leader != null ? MonsterList.GetMonster(m_leader) : null; } }

        //methods
        public Monster PopulateLeader(List<RoleLocation> locations, MonsterName named, ref int populated)
        {
            //returns the monster (not guards)
            RoleMonster.GetLocations(Monster.Role.BOSS, locations);

            //add leader
            Monster leader = null;
            // Callers may pass a ready-made name, as boss missions do; if named is null, one is
            // generated from the leader's template.
            MonsterEntry entry = leaderEntry;
            if (entry != null)
            {
                //generate name from leader template
                if (named == null)
                {
                    named = entry.template.GenerateName();
                }

                //place leader
                leader = Monster.AddMonster(locations, entry, Monster.Role.BOSS, named);
                if (leader == null)
                {
                    Debug.LogError("Horde leader populate failed");
                }
            }
            else if (m_leader != null)
            {
                Debug.LogError("Horde leader invalid: " + m_leader.name);
            }
            else
            {
                Debug.LogError("Horde leader missing");
            }

            // Guard locations are added only after the leader is placed, so the leader draws from
            // the BOSS locations and whatever the list already held.
            RoleMonster.GetLocations(Monster.Role.GUARD, locations);

            //add guards
            List<MonsterEntry> denizens = new List<MonsterEntry>();
            // Guards ignore experience: -1 switches off the budget check in Populate.
            int unlimited = -1;
            AddRange(m_guards, denizens);
            // Guards get individual names when the leader is missing or its template is scarce.
            // populated counts guards only; the leader is returned instead.
            populated += Populate(entry == null || entry.template.scarce ? Naming.NAMED : Naming.DEFAULT,
                Monster.Role.GUARD, locations, denizens, ref unlimited);
            // Unplaced guards stay in this local list and are dropped after the error.
            if (denizens.Count > 0)
            {
                Debug.LogError("Horde guards could not be placed: " + denizens.Count);
            }
            return leader;
        }

        /// <summary>
        /// Uses a separate BOSS locations list, then appends whatever remains of it to the shared
        /// pool, so a skipped or failed boss leaves its spots for other monsters.
        /// </summary>
        public void PopulateBoss(List<RoleLocation> locations)
        {
            //get boss location
            List<RoleLocation> bossLocations = new List<RoleLocation>();
            RoleMonster.GetLocations(Monster.Role.BOSS, bossLocations);

            //add boss
            if (bossLocations.Count > 0)
            {
                MonsterEntry entry = leaderEntry;
                if (entry != null)
                {
                    //create random boss type
                    MonsterName named = entry.template.GenerateName();

                    //place boss
                    Monster boss = Monster.AddMonster(bossLocations, entry, Monster.Role.BOSS, named);
                    if (boss == null)
                    {
                        Debug.LogError("Horde boss populate failed");
                    }
                }
                else if (m_leader != null)
                {
                    Debug.LogError("Horde boss invalid: " + m_leader.name);
                }
                else
                {
                    Debug.LogError("Horde boss missing");
                }
            }
            else
            {
                Debug.LogWarning("Horde boss skipped");
            }

            //boss is optional
            locations.AddRange(bossLocations);
        }

        /// <summary>
        /// Adds GUARD locations to the pool, then rolls brute counts into overflow. Brutes are
        /// placed in the MONSTER role, and any that do not fit or cost more than the budget stay in
        /// overflow.
        /// </summary>
        public int PopulateBrutes(List<RoleLocation> locations, ref int experienceBudget,
            List<MonsterEntry> overflow)
        {
            //returns number of monsters placed on the level (not guards or bosses)
            RoleMonster.GetLocations(Monster.Role.GUARD, locations);

            //can optionally use locations reserved for guards
            AddRange(m_brutes, overflow);
            int populated = Populate(Naming.DEFAULT, Monster.Role.MONSTER, locations, overflow, ref experienceBudget);
            return populated;
        }

        /// <summary>
        /// Works like PopulateBrutes but with MONSTER locations and horde ranges. Entries already
        /// in overflow are tried first, because new rolls are appended after them.
        /// </summary>
        public int PopulateHorde(List<RoleLocation> locations, ref int experienceBudget,
            List<MonsterEntry> overflow)
        {
            //returns number of monsters placed on the level (not guards or bosses)
            RoleMonster.GetLocations(Monster.Role.MONSTER, locations);

            //use the overflow from initial spawn
            AddRange(m_horde, overflow);
            int populated = Populate(Naming.DEFAULT, Monster.Role.MONSTER, locations, overflow, ref experienceBudget);
            return populated;
        }

        //helpers
        private void AddRange(List<HordeRange> range, List<MonsterEntry> denizens)
        {
            if (range != null)
            {
                for (int entry = 0; entry < range.Count; ++entry)
                {
                    range[entry].AddMonsters(denizens);
                }
            }
        }

        private enum Naming
        {
            DEFAULT,
            NAMED
        }

        /// <summary>
        /// Walks denizens in order. The index advances only on a skip, because a successful
        /// placement removes the entry and shifts the next one into its place. With a budget of 100
        /// and costs 60, 60, 30: the first is placed (40 left), the second is skipped, the third is
        /// placed (10 left), and one 60 entry stays in the list.
        /// </summary>
        private int Populate(Naming naming, Monster.Role role, List<RoleLocation> locations,
            List<MonsterEntry> denizens, ref int experienceBudget)
        {
            int populated = 0;
            for (int entry = 0; entry < denizens.Count && locations.Count > 0;)
            {
                MonsterEntry monsterEntry = denizens[entry];
                MonsterName monsterName = naming == Naming.NAMED ? monsterEntry.template.GenerateName() : null;
                // The check applies only when the budget is zero or more, so a negative budget
                // places every entry that finds a location.
                if (experienceBudget >= 0 && experienceBudget < monsterEntry.experience)
                {
                    ++entry;
                    continue;
                }

                Monster monster = Monster.AddMonster(locations, monsterEntry, role, monsterName);
                if (monster != null)
                {
                    denizens.RemoveAt(entry);
                    ++populated;

                    // An unlimited budget stays negative and is never reduced.
                    if (experienceBudget >= 0)
                    {
                        experienceBudget -= monsterEntry.experience;
                    }
                }
                else
                {
                    Debug.LogError("Horde populate failed");
                    break;
                }
            }
            return populated;
        }
    }

    /// <summary>
    /// Path-search node for a junction graph. Two steps are equal when they refer to the same
    /// junction, whatever their predecessor or cost, and the hash code follows the junction to
    /// match.
    /// </summary>
    internal class JunctionStep : PathStep
    {
        public JunctionStep(JunctionModel junction, JunctionStep lastStep, float cost) : base(lastStep, cost)
        {
            this.junction = junction;
        }
        public JunctionModel junction { get; private set; }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                //null/wrong type cannot be equal
                return false;
            }

            JunctionStep other = obj as JunctionStep;
            return junction == other.junction;
        }
        public override int GetHashCode()
        {
            return junction.GetHashCode();
        }

        /// <summary>
        /// Every target is reported one unit away.
        /// </summary>
        public override float DistanceTo(PathStep target)
        {
            return 1.0f;
        }

        /// <summary>
        /// Builds one step per neighbor junction, with this step as predecessor and a cost of 1.0
        /// per hop.
        /// </summary>
        public override PathStep[] GetNeighbors(ref PathData data)
        {
            int count = junction.neighborCount;
            PathStep[] neighbors = new PathStep[count];
            for (int neighbor = 0; neighbor < count; ++neighbor)
            {
                neighbors[neighbor] = new JunctionStep(junction.GetNeighbor(neighbor), this, 1.0f);
            }
            return neighbors;
        }
    }
}
