/*
 * Holds the designer-set data for one aspect: its kind, level, label, icon, text offset and an
 * optional block describing a lasting effect. AspectTune pairs an aspect kind with a signed
 * amount, which Attributes adds to its resists. AspectOngoingData carries the duration, the damage
 * and its interval, movement and assault flags, trait tunes, resist tunes and an effect animation.
 * An aspect counts as ongoing only when that block's duration is above zero, and ongoingData
 * returns null otherwise, so readers must check isOngoing or test for null first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class AspectInfo : ScriptableObject
    {
        public const string RESOURCE_FOLDER = "Dungeon/Aspects";

        /// <summary>
        /// Aspect kinds. NONE marks an unset aspect and is excluded by slotDisplay, resist loading
        /// and resist lookup.
        /// </summary>
        public enum Kind
        {
            NONE,
            POISON,
            FIRE,
            FROST,
            SHOCK,
            FORCE,
            HEALTH,
            ACID,
            ROT,
            LIGHT,
            SHIELD,
            RESTRAIN,
            STUN,
            TAUNT,
            BLOCK,
        }

        [Header("Setup")]
        [SerializeField]
        Kind m_kind = Kind.NONE;

        [SerializeField]
        int m_level = 0;

        [SerializeField]
        string m_label = null;

        [SerializeField]
        Sprite m_iconSprite = null;

        [SerializeField]
        float m_textOffsetY = 0f;

        [Header("Ongoing")]
        [SerializeField]
        AspectOngoingData m_ongoingData = null;

        public Kind kind { get { return m_kind; } }
        public int level { get { return m_level; } }
        public string label { get { return m_label; } }
        public Sprite iconSprite { get { return m_iconSprite; } }
        public float textOffsetY { get { return m_textOffsetY; } }

        public bool isOngoing { get { return m_ongoingData.isOngoing; } }
        /// <summary>
        /// Returns null for a non-ongoing aspect even when a block is assigned: a duration of 0
        /// hides any configured damage or tunes.
        /// </summary>
        public AspectOngoingData ongoingData { get { return isOngoing ? m_ongoingData : null; } }
        /// <summary>
        /// True for every kind except NONE and HEALTH.
        /// </summary>
        public bool slotDisplay { get { return kind != Kind.NONE && kind != Kind.HEALTH; } }
    }

    [System.Serializable]
    public struct AspectTune
    {
        [SerializeField]
        AspectInfo.Kind m_aspect;
        [SerializeField]
        int m_tune;

        public AspectTune(AspectInfo.Kind aspect, int tune)
        {
            m_aspect = aspect;
            m_tune = tune;
        }

        public AspectInfo.Kind aspect { get { return m_aspect; } }
        public int tune { get { return m_tune; } }
    }

    /// <summary>
    /// Settings for an aspect that lasts over time. AspectOngoing reads the duration, interval,
    /// damage, tunes and effect, and Attributes receives the tunes and resists.
    /// </summary>
    [System.Serializable]
    public class AspectOngoingData
    {
        [SerializeField]
        int m_duration = 0;

        [SerializeField]
        List<TraitTune> m_tunes = null;

        [SerializeField]
        List<AspectTune> m_resists = null;

        [SerializeField]
        int m_damage = 0;

        [SerializeField]
        int m_interval = 0;

        [SerializeField]
        bool m_noMove = false;

        [SerializeField]
        bool m_forceMove = false;

        [SerializeField]
        bool m_noAssault = false;

        [SerializeField]
        EffectAnim m_effect = null;

        /// <summary>
        /// A duration of 0 or less means the aspect has no lasting effect.
        /// </summary>
        public bool isOngoing { get { return m_duration > 0; } }

        public int duration { get { return m_duration; } }
        public int interval { get { return m_interval; } }
        /// <summary>
        /// Counts interval points from time 0 up to the duration inclusive. For example, duration 6
        /// and interval 2 give 6/2+1 = 4. An interval of 0 or less gives 0 instead of dividing by
        /// zero.
        /// </summary>
        public int intervals { get { return interval > 0 ? duration / interval + 1 : 0; } }

        public List<TraitTune> tunes { get { return m_tunes; } }
        public List<AspectTune> resists { get { return m_resists; } }

        public int damage { get { return m_damage; } }

        public bool noMove { get { return m_noMove; } }
        public bool forceMove { get { return m_forceMove; } }
        public bool noAssault { get { return m_noAssault; } }

        public EffectAnim effect { get { return m_effect; } }
    }
}
