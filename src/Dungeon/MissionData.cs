/*
 * Holds the authored definition of one mission: its title, progress and completion texts,
 * per-vocation plunder rewards and the regions it may appear in. FilterArenas returns nothing
 * unless the region is one of the mission's own, and otherwise narrows the arenas by kind.
 * GetReward builds a Reward from level-based experience and gold, the vocation's plunder and the
 * text for the requested view. That text can be rewritten by a substitution callback that the
 * owning mission item supplies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    [System.Serializable]
    public class MissionData
    {
        public enum ArenaFilter
        {
            NONE,
            DUNGEON,
            ROAD
        }

        /// <summary>
        /// Half-width of the level window used by MissionList.UnusedArenas: for level 5 it accepts
        /// arenas whose level span overlaps 3..7.
        /// </summary>
        public const int LEVEL_RANGE = 2;

        public enum View
        {
            ACTIVE,
            COMPLETED
        }

        /// <summary>
        /// Matches the token-substitution methods of mission items, such as
        /// MissionNpcItem.SubstituteTokens, so the runtime names can be filled into this data's
        /// texts.
        /// </summary>
        public delegate string SubstituteDelegate(string text, Plunder plunder, MissionItem.Color color);

        // DATA

        [Header("Mission")]
        [SerializeField] private string m_title;
        [SerializeField, TextArea(1, 5)] private string m_progress;
        [SerializeField, TextArea(1, 5)] private string m_completion;

        [SerializeField] private List<RewardVocation> m_rewardPlunder;

        [SerializeField] private List<RegionData> m_regions;

        //-----
        // INTERFACE
        //-----

        public MissionData() {}

        public string title { get { return m_title; } }

        public List<ArenaInterface> FilterArenas(List<ArenaInterface> arenas, RegionData region, ArenaFilter filter, string name)
        {
            List<ArenaInterface> arenasFilter = new List<ArenaInterface>();

            // Regions are compared by reference, and a region outside m_regions yields an empty
            // list whatever arenas are passed.
            bool contained = false;
            for (int i = 0; i < m_regions.Count; i++) {
                if (m_regions[i] == region) {
                    contained = true;
                }
            }
            if (!contained) {
                return arenasFilter;
            }

            for (int i = 0; i < arenas.Count; i++) {
                ArenaInterface arena = arenas[i];
                if (arena != null) {
                    // NONE keeps every non-null arena, and ROAD keeps any kind other than DUNGEON.
                    if (filter == ArenaFilter.NONE ||
                        filter == ArenaFilter.DUNGEON && arena.kind == RegionData.Kind.DUNGEON ||
                        filter == ArenaFilter.ROAD && arena.kind != RegionData.Kind.DUNGEON) {
                        arenasFilter.Add(arena);
                    }
                }
            }

            return arenasFilter;
        }

        public Reward GetReward(int level, VocationData vocation, MissionData.View view, SubstituteDelegate substitute)
        {
            int exp, gold;
            MonsterList.GetMissionReward(level, out exp, out gold);

            Plunder plunder = RewardVocation.GetPlunder(m_rewardPlunder, vocation);

            string text;
            if (view == View.COMPLETED) {
                text = m_completion;
            } else {
                text = m_progress;
            }

            if (substitute != null) {
                // Colored output is always requested; a null or empty result falls back to the raw
                // text with its tokens left in.
                string replace = substitute(text, plunder, MissionItem.Color.YES);
                if (!string.IsNullOrEmpty(replace)) {
                    text = replace;
                }
            }

            return Reward.CreateReward(exp, gold, plunder, text);
        }
    }
}
