/*
 * Makes a mission whose goal is a named NPC, built from a MissionNpc template. One constructor
 * starts a fresh mission in an arena; the other restores one from a MissionSave with the saved
 * target name. Both store the title with tokens replaced and no color. GetReward passes
 * SubstituteTokens to the template so that reward texts show the NPC's name.
 */
using UnityEngine;

namespace Dungeon
{
    public class MissionNpcItem : MissionItem
    {
        // RUNTIME

        private MissionNpc m_mission;

        private MonsterName        m_npcName;
        private SpeciesInterface   m_npcSpecies;

        //-----
        // INTERFACE
        //-----

        public MissionNpcItem(int index, MissionNpc template, ArenaInterface arena)
        {
            m_mission = template;
            m_mission.GenerateTargetName(out m_npcName, out m_npcSpecies);

            // Integer midpoint of the arena's span: an arena spanning 3..6 gives level 4.
            int level   = (arena.levelMin + arena.levelMax) / 2;
            InitializeItem(index, SubstituteTokens(m_mission.title, null, Color.NO), level, arena);
        }

        public MissionNpcItem(int index, MissionNpc template, MissionSave save)
        {
            m_mission = template;
            m_mission.GenerateTargetName(out m_npcName, out m_npcSpecies);
            // Only the name is restored from the save, so the species comes from the fresh
            // generation on the line above.
            m_npcName = save.targetName;

            InitializeItem(index, SubstituteTokens(m_mission.title, null, Color.NO), save.level, save.arena);
        }

        public MissionNpc mission { get { return m_mission; } }
        public MonsterName targetName { get { return m_npcName; } }

        public override MissionTemplate template { get { return m_mission; } }

        public override Reward GetReward(VocationData vocation, MissionData.View view)
        {
            return m_mission.GetReward(level, vocation, view, SubstituteTokens);
        }

        public override MissionTracker GetTracker(){
            return new MissionNpcTracker(this);
        }

        public override MissionSave GetSave()
        {
            return new MissionSave(this);
        }

        private string SubstituteTokens(string text, Plunder plunder, Color color)
        {
            // A null species turns "<breed>" into "monster", and the plunder argument is not used.
            text = SubstituteSpeciesAndRegion(text, null, color);
            text = SubstituteName(text, m_npcName, m_npcSpecies, color);
            return text;
        }
    }
}
