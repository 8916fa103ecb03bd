/*
 * Implements the bounty mission, where the player must kill a number of monsters of one species.
 * On creation, MissionBounty picks a random arena, chooses an encounter whose level fits both the
 * requested level and the arena's range, and rolls the trophy count. The item stores the
 * encounter's index, not its level. MissionBountyItem keeps current and needed trophies and fills
 * the title tokens. MissionBountyTracker places the encounter when the map is populated, counts
 * each destroyed monster of the matching species, and completes at the needed count. It writes
 * changed progress back to the save.
 */
using FunTileCore;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class MissionBountyTracker : MissionTracker
    {
        private MissionBountyItem m_bounty;
        /// <summary>
        /// Trophy count during play, seeded from the item so progress from a save carries over;
        /// UpdateSave copies it back.
        /// </summary>
        private int m_trophies;

        public MissionBountyTracker(MissionBountyItem mission)
        {
            m_bounty = mission;
            InitialzeTracker(m_bounty);
            m_trophies = m_bounty.trophies;
        }

        public override void Populate(List<RoleLocation> locations, List<MonsterEntry> overflow)
        {
            if (m_populated)
            {
                Debug.LogError("Mission bounty population repeated: " + m_bounty.mission.name);
            }
            else
            {
                //no specific primary (unnamed monsters are each trophies)
                Piece primary;
                // The encounter index stored on the item picks which EncounterData is placed.
                m_bounty.mission.Populate(m_bounty.encounter, locations, overflow, out primary);
                if (primary != null)
                {
                    Debug.LogError("Mission bounty target piece unexpected: " + m_bounty.mission.name);
                }
                m_populated = true;
            }
        }

        public override bool UpdateCompletion(Player player, Piece destroyed)
        {
            //check for completion
            if (!completed && destroyed is Monster)
            {
                Monster monster = destroyed as Monster;
                // Matches by species key, so any destroyed monster of that species counts,
                // including ones this mission did not place. With 3 needed, the third kill
                // completes the mission.
                if (monster.species.key == m_bounty.mission.species.key)
                {
                    //trophy for each matching monster
                    ++m_trophies;
                    if (m_trophies >= m_bounty.trophiesNeeded)
                    {
                        Reward reward = m_bounty.GetReward(player.vocationData, MissionData.View.COMPLETED);
                        HandleCompletion(player, reward);
                    }
                }
            }
            return completed;
        }

        /// <summary>
        /// Returns true when the save changed: either the completed and rewarded mission was
        /// removed, or new trophy progress was written.
        /// </summary>
        public override bool UpdateSave(out bool removed)
        {
            removed = false;
            if (HandleSave())
            {
                if (completed && rewarded)
                {
                    //remove from save
                    MissionList.RemoveMission(m_bounty);
                    removed = true;
                    return true;
                }
                else if (completed)
                {
                    Debug.LogError("Mission bounty completed without reward: " + m_bounty.mission.name);
                }
                else if (m_trophies != m_bounty.trophies)
                {
                    //update in copy
                    m_bounty.UpdateTrophies(m_trophies);
                    
                    //update in save
                    MissionList.UpdateMission(m_bounty);
                    return true;
                }
            }
            return false;
        }
    }

    public class MissionBountyItem : MissionItem
    {
        private MissionBounty m_mission; //used to get the arena (to load)
        private int m_trophies;
        private int m_trophiesNeeded;

        //initialize from template
        public MissionBountyItem(int index, MissionBounty template, int encounter, ArenaInterface arena,
            int trophies)
        {
            m_mission = template;
            m_trophies = 0;
            m_trophiesNeeded = trophies;
            // The encounter index is passed where InitializeItem takes a level, so base.level
            // holds the index, and the level property below maps it back.
            InitializeItem(index, SubstituteTokens(m_mission.title, null, Color.NO), encounter, arena);
        }

        //initialize from save
        public MissionBountyItem(int index, MissionBounty template, MissionSave save)
        {
            m_mission = template;
            m_trophies = save.trophies;
            m_trophiesNeeded = save.trophiesNeeded;
            InitializeItem(index, SubstituteTokens(m_mission.title, null, Color.NO), save.level, save.arena);
        }

        /// <summary>
        /// Reports the chosen encounter's level rather than the stored index. For example, index 2
        /// pointing at a level 12 encounter reports 12.
        /// </summary>
        public override int level
        {
            get
            {
                EncounterData encounter = m_mission.GetEncounter(this.encounter);
                return encounter != null ? encounter.level : 0; //level 0 encounter not found
            }
        }

        public int encounter //index in template (based on level)
        {
            get { return base.level; }
        }

        public MissionBounty mission { get { return m_mission; } }

        public int trophies { get { return m_trophies; } }
        public int trophiesNeeded { get { return m_trophiesNeeded; } }

        //parent methods
        public override MissionTemplate template { get { return m_mission; } }
        public override Reward GetReward(VocationData vocation, MissionData.View view)
        {
            // Rewards scale with the encounter's level, because level is overridden above.
            return m_mission.GetReward(level, vocation, view, SubstituteTokens);
        }
        public override MissionTracker GetTracker()
        {
            return new MissionBountyTracker(this);
        }
        public override MissionSave GetSave()
        {
            return new MissionSave(this);
        }

        //methods
        public void UpdateTrophies(int trophies)
        {
            m_trophies = trophies;
        }

        //helpers
        private string SubstituteTokens(string text, Plunder plunder, Color color)
        {
            // Fills species and region tokens with the species display text, then <trophies> and
            // <needed>. The numbers are coloured only when colour is requested.
            text = SubstituteSpeciesAndRegion(text, mission.species.display, color);
            text = ReplaceToken(text, "<trophies>", m_trophies.ToString(), color == Color.YES ? NUMBER_COLOR : null);
            text = ReplaceToken(text, "<needed>", m_trophiesNeeded.ToString(), color == Color.YES ? NUMBER_COLOR : null);
            return text;
        }
    }

    public class MissionBounty : ScriptableObject, MissionTemplate
    {
        public const string DATA_FOLDER = "Missions/Bounties";

        #region Configuration

        [SerializeField] private MissionData m_data;
        [SerializeField] private MissionData.ArenaFilter m_arenaFilter;

        [Header("Monsters")]
        [SerializeField] private int m_trophyMin;
        [SerializeField] private int m_trophyMax;
        /// <summary>
        /// Must implement SpeciesInterface; otherwise species returns null and Create only logs an
        /// error.
        /// </summary>
        [SerializeField] private ScriptableObject m_species;

        //level is an index in this list
        [SerializeField] private List<EncounterData> m_encounters;

        #endregion

        //properties
        public SpeciesInterface species { get { return m_species as SpeciesInterface; } }

        //type
        public string title { get { return m_data.title; } }

        //type methods
        public MissionItem Create(int index, int level, RegionData region, List<ArenaInterface> arenas)
        {
            // A missing species is logged, but the mission is still created.
            if (!(m_species is SpeciesInterface))
            {
                Debug.LogError("Mission bounty species missing: " + name);
            }

            //can use any arena (with encounters in range)
            List<ArenaInterface> available = m_data.FilterArenas(arenas, region, m_arenaFilter, name);
            if (available.Count < 1)
            {
                //no arena available
                return null;
            }

            //use a random arena
            int arenaIndex = UnityEngine.Random.Range(0, available.Count);
            ArenaInterface arena = available[arenaIndex];

            //get encounters with acceptable level range for arena
            List<EncounterData> encounters = GetEncounters(level, arena);
            // If no encounter falls in the level window, the mission is not offered for the chosen
            // arena, even if other arenas would fit.
            if (encounters.Count < 1)
            {
                //no encounter available
                return null;
            }

            //use a random encounter (index in template list)
            int encounterIndex = m_encounters.IndexOf(encounters[UnityEngine.Random.Range(0, encounters.Count)]);

            //use a random trophy range
            int trophyNeeded = UnityEngine.Random.Range(m_trophyMin, m_trophyMax + 1);
            // The trophy roll includes both bounds: 3 to 5 yields 3, 4 or 5.
            return new MissionBountyItem(index, this, encounterIndex, arena, trophyNeeded);
        }

        public MissionItem Load(int index, MissionSave save)
        {
            if (save == null)
            {
                Debug.LogError("Mission bounty load save missing");
            }
            else if (save.arena == null)
            {
                Debug.LogError("Mission bounty load arena missing");
            }
            else
            {
                return new MissionBountyItem(index, this, save);
            }
            return null;
        }

        /// <summary>
        /// Clamps an out-of-range index to the nearest entry, so index 7 with five encounters
        /// returns the last one and an old index from a save still resolves.
        /// </summary>
        public EncounterData GetEncounter(int encounter)
        {
            encounter = Mathf.Clamp(encounter, 0, m_encounters.Count - 1);
            return m_encounters[encounter];
        }

        public int Populate(int encounter, List<RoleLocation> locations, List<MonsterEntry> overflow, out Piece primary)
        {
            //returns number of monsters placed on the level
            primary = null; //monsters are just generic trophies

            //place generic monsters and npcs away from encounter position
            RoleMonster.GetLocations(Monster.Role.MONSTER, locations);
            // Monster and remaining NPC locations are gathered before the encounter places
            // anything.
            RoleNpc.GetRemainingLocations(locations);

            EncounterData encounterData = GetEncounter(encounter);
            if (encounterData == null)
            {
                return 0;
            }
            return encounterData.PopulateHorde(locations);
        }

        public Reward GetReward(int level, VocationData vocation, MissionData.View view,
            MissionData.SubstituteDelegate substitue)
        {
            return m_data.GetReward(level, vocation, view, substitue);
        }

        //helpers
        public List<EncounterData> GetEncounters(int level, ArenaInterface arena)
        {
            //get available encounters
            int min = Mathf.Max(level - MissionData.LEVEL_RANGE, arena.levelMin);
            // The window is the mission level plus or minus LEVEL_RANGE, narrowed to the arena's
            // own range. With level 10, a LEVEL_RANGE of 2 and an arena of 8 to 15, encounters of
            // level 8 through 12 qualify, bounds included.
            int max = Mathf.Min(level + MissionData.LEVEL_RANGE, arena.levelMax);
            List<EncounterData> encounters = new List<EncounterData>();
            // Qualifying encounters keep their list order, and Create then picks one of them at
            // random.
            for (int entry = 0; entry < m_encounters.Count; ++entry)
            {
                EncounterData data = m_encounters[entry];
                if (data.level >= min && data.level <= max)
                {
                    encounters.Add(data);
                }
            }
            return encounters;
        }

        //interface methods
        string MissionTemplate.name { get { return name; } }
    }
}
