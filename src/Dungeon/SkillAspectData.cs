/*
 * Holds a skill's plunder data, description, animation, audio and a list of level entries. Each
 * SkillAspectLevel pairs a required level with an aspect and a cooldown. GetAspectLevel picks the
 * entry for a level.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    // variables for each level
    [System.Serializable]
    public class SkillAspectLevel
    {
        /// <summary>
        /// Required level, aspect and cooldown, set in serialized data and read through getters.
        /// </summary>
        [SerializeField] private int m_level;
        [SerializeField] private AspectInfo m_aspect;
        [SerializeField] private float m_coolDown;

        public SkillAspectLevel() { }

        public int level { get { return m_level; } }

        public AspectInfo aspect { get { return m_aspect; } }

        public float coolDown { get { return m_coolDown; } }
    }

    // Baseline data for aspect skill
    public class SkillAspectData : ScriptableObject
    {
        /// <summary>
        /// Resource folder that SkillAspect.SetupFactory loads from.
        /// </summary>
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Skills";

        [SerializeField] private PlunderData m_plunder;

		[Header("Skill")]
		[SerializeField] [TextArea(2,5)] private string m_description;

        [SerializeField] private AspectInfo m_aspect;
        [SerializeField] private List<SkillAspectLevel> m_aspects;

        [Header("Animation")]
        [SerializeField] private string m_animation;
        [SerializeField] private bool m_showTrail;

        [Header("Audio")]
        [SerializeField] private AudioClip m_audioClip;

        public SkillAspectData() : base() { }

        public PlunderData plunder { get { return m_plunder; } }

        public string description { get { return m_description; } }

        public string animation { get { return m_animation; } }
        public bool showTrail { get { return m_showTrail; } }
        public AudioClip audio { get { return m_audioClip; } }

        /// <summary>
        /// Returns the highest entry at or below the level, or the lowest entry if none qualifies,
        /// so callers must compare levels. Example: entries 1, 4, 7 give 4 for level 5 and 1 for
        /// level 0. Among equal levels the first listed wins, and an empty list returns null.
        /// </summary>
        public SkillAspectLevel GetAspectLevel(int level)
        {
            SkillAspectLevel lowLevel = null;
            SkillAspectLevel useLevel = null;

            foreach (SkillAspectLevel skillLevel in m_aspects)
            {
                if (lowLevel == null || skillLevel.level < lowLevel.level)
                    lowLevel = skillLevel;

                if (level >= skillLevel.level)
                {
                    if (useLevel == null || useLevel.level < skillLevel.level)
                        useLevel = skillLevel;
                }
            }

            return useLevel != null ? useLevel : lowLevel;
        }
    }
}
