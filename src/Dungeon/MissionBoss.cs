/*
 * Implements the boss-hunt mission. MissionBoss is the asset: it picks a random dungeon when a
 * mission is created. When the map is populated, it places the horde leader under a pre-chosen
 * name, then brutes and horde with no experience limit. MissionBossItem holds one offered or saved
 * mission and generates the boss name and species up front so the title can show them.
 * MissionBossTracker populates once, keeps the placed leader piece, and completes the mission when
 * that exact piece is destroyed. After a reward, it removes the mission from the save.
 */
using FunTileCore;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class MissionBossTracker : MissionTracker
    {
        /// <summary>
        /// The placed boss piece, set by Populate and compared by reference in UpdateCompletion.
        /// </summary>
        private MissionBossItem m_boss;
        private Piece m_target;

        public MissionBossTracker(MissionBossItem mission)
        {
            m_boss = mission;
            InitialzeTracker(m_boss);
        }

        public override void Populate(List<RoleLocation> locations, List<MonsterEntry> overflow)
        {
            // Population is meant to happen once per tracker; a second call only logs.
            if (m_populated)
            {
                Debug.LogError("Mission boss population repeated: " + m_boss.mission.name);
            }
            else
            {
                //generate boss with appropriate name
                m_boss.mission.Populate(locations, overflow, m_boss.targetName, out m_target);
                if (m_target == null)
                {
                    Debug.LogError("Mission boss target piece missing: " + m_boss.mission.name);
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
                // This is a reference comparison, so another monster of the same species does not
                // count.
                if (monster == m_target)
                {
                    //reward player
                    Reward reward = m_boss.GetReward(player.vocationData, MissionData.View.COMPLETED);
                    HandleCompletion(player, reward);
                }
            }
            return completed;
        }

        /// <summary>
        /// Returns true only when the mission was removed from the saved list; a completion without
        /// a reward is left in place.
        /// </summary>
        public override bool UpdateSave(out bool removed)
        {
            removed = false;

            //handle save requests
            if (HandleSave())
            {
                if (completed && rewarded)
                {
                    //remove from save
                    MissionList.RemoveMission(m_boss);
                    removed = true;
                    return true;
                }
                else if (completed)
                {
                    //mission isn't removed when there's no reward...
                    Debug.LogError("Mission boss completed without reward: " + m_boss.mission.name);
                }
            }
            return false;
        }
    }

    public class MissionBossItem : MissionItem
    {
        private MissionBoss m_mission; //used to get the full data
        /// <summary>
        /// Boss name shown in the mission text and later given to the placed leader; the species is
        /// used only for token substitution.
        /// </summary>
        private MonsterName m_bossName;
        private SpeciesInterface m_bossSpecies;

        //initialize from template
        public MissionBossItem(int index, MissionBoss template, ArenaInterface arena)
        {
            m_mission = template;
            // Name and species are generated first so SubstituteTokens can fill the title before
            // InitializeItem stores it.
            m_mission.GenerateTargetName(out m_bossName, out m_bossSpecies);
            InitializeItem(index, SubstituteTokens(m_mission.title, null, Color.NO), template.level, arena);
        }

        //initialize from save
        public MissionBossItem(int index, MissionBoss template, MissionSave save)
        {
            m_mission = template;
            // The species is regenerated from the leader template, then the name is replaced with
            // the saved one, so the same boss name survives reloads.
            m_mission.GenerateTargetName(out m_bossName, out m_bossSpecies);
            m_bossName = save.targetName;
            InitializeItem(index, SubstituteTokens(m_mission.title, null, Color.NO), save.level, save.arena);
        }

        //script
        public MissionBoss mission { get { return m_mission; } }
        public MonsterName targetName { get { return m_bossName; } }

        //parent methods
        public override MissionTemplate template { get { return m_mission; } }
        public override Reward GetReward(VocationData vocation, MissionData.View view)
        {
            return m_mission.GetReward(level, vocation, view, SubstituteTokens);
        }
        public override MissionTracker GetTracker()
        {
            return new MissionBossTracker(this);
        }
        public override MissionSave GetSave()
        {
            return new MissionSave(this);
        }

        //helpers
        private string SubstituteTokens(string text, Plunder plunder, Color color)
        {
            // Fills region and species tokens first with no species text, then name tokens from
            // the stored boss name and species, then plunder.
            text = SubstituteSpeciesAndRegion(text, null, color);
            text = SubstituteName(text, m_bossName, m_bossSpecies, color);
            text = SubstitutePlunder(text, plunder, color);
            return text;
        }
    }

    public class MissionBoss : ScriptableObject, MissionTemplate
    {
        public const string DATA_FOLDER = "Missions/Bosses";

        #region Configuration

        [SerializeField] private MissionData m_data;

        [SerializeField] private int m_level;

        [SerializeField] private HordeData m_denizens;

        #endregion

        //type
        public string title { get { return m_data.title; } }
        public int level { get { return m_level; } }

        //type methods
        public MissionItem Create(int index, int level, RegionData region, List<ArenaInterface> arenas)
        {
            //can use any dungeon
            List<ArenaInterface> available = m_data.FilterArenas(arenas, region, MissionData.ArenaFilter.DUNGEON, name);
            // Only dungeon arenas in the region qualify. With none, null is returned and the
            // mission is not offered.
            if (available.Count < 1)
            {
                //no dungeon available
                return null;
            }

            //use a random dungeon
            int arenaIndex = UnityEngine.Random.Range(0, available.Count);
            return new MissionBossItem(index, this, available[arenaIndex]);
        }

        /// <summary>
        /// Returns null after logging when the save or its arena is missing.
        /// </summary>
        public MissionItem Load(int index, MissionSave save)
        {
            if (save == null)
            {
                Debug.LogError("Mission boss load save missing");
            }
            else if (save.arena == null)
            {
                Debug.LogError("Mission boss load arena missing");
            }
            else
            {
                return new MissionBossItem(index, this, save);
            }
            return null;
        }

        /// <summary>
        /// Both outputs are null when the horde has no resolvable leader.
        /// </summary>
        public void GenerateTargetName(out MonsterName bossName, out SpeciesInterface bossSpecies)
        {
            MonsterEntry leader = m_denizens.leaderEntry;
            if (leader != null)
            {
                bossName = leader.template.GenerateName();
                bossSpecies = leader.template.species;
            }
            else
            {
                Debug.LogError("Mission boss target naming failed: " + name);
                bossName = null;
                bossSpecies = null;
            }
        }

        public int Populate(List<RoleLocation> locations, List<MonsterEntry> overflow, MonsterName primaryName,
            out Piece primary)
        {
            int populated = 0;
            // PopulateLeader counts only guards in populated, so the boss is added here
            // separately.
            primary = m_denizens.PopulateLeader(locations, primaryName, ref populated);
            if (primary != null)
            {
                //boss monster
                ++populated; 
            }
            else
            {
                Debug.LogError("Mission has no boss: " + name);
            }
            // The value -1 switches off budget checks, so brutes and horde are placed until
            // locations or entries run out.
            int experienceBudget = -1; //unlimited
            // MONSTER locations are added after the leader and guards are placed.
            RoleMonster.GetLocations(Monster.Role.MONSTER, locations);

            //use the overflow from initial spawn and add general horde
            populated += m_denizens.PopulateBrutes(locations, ref experienceBudget, overflow);
            // Runs after PopulateBrutes, so brutes left in overflow are tried again together with
            // the horde entries.
            populated += m_denizens.PopulateHorde(locations, ref experienceBudget, overflow);
            return populated;
        }

        public Reward GetReward(int level, VocationData vocation, MissionData.View view,
            MissionData.SubstituteDelegate substitue)
        {
            return m_data.GetReward(level, vocation, view, substitue);
        }

        //interface methods
        string MissionTemplate.name { get { return name; } }
    }
}
