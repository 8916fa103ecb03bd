/*
 * Resolves one attack from data assets. CalculateAttack turns the attacker's and defender's traits
 * into an AssaultRollData. Attack checks a given d20 roll against it and draws AssaultHit values
 * from the ranges that AssaultDamage.CalculateDamage yields. EstimateDamage averages those ranges
 * over all twenty rolls. Damage points become hit points through Master.instance.hitPointScale and
 * never go below zero. The effect and audio methods play optional assets and skip the ones left
 * unset.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;
using FunSound;

namespace Dungeon
{
    // An attack: the d20 roll of the attacker's attack trait against the defender's defense (dispel against magic),
    // then the damage of its aspect, with the boost's critical assault added on a critical roll.
    public class AssaultData : ScriptableObject
    {
        /// <summary>
        /// A range at or below this counts as melee, and new assaults start at it.
        /// </summary>
        public const float MELEE_RANGE = 1.5f;

        [Header("Assault")]
        [SerializeField] private TraitInfo.Kind m_attack;
        [SerializeField] private float m_range = MELEE_RANGE;
        [SerializeField] private float m_coolDown;
        [SerializeField] private AssaultDamage m_damage;

        [Header("Effects")]
        [SerializeField] private EffectAnim m_shootEffect;
        [SerializeField] private EffectAnim m_hitEffect;
        [SerializeField] private AudioClip m_hitAudio;
        [SerializeField] private AudioClip m_missAudio;

        public TraitInfo.Kind attack { get { return m_attack; } }

        /// <summary>
        /// The comparison is strict, so a range of exactly 1.5 is still melee.
        /// </summary>
        public bool ranged { get { return m_range > MELEE_RANGE; } }

        public float range { get { return m_range; } }

        public float coolDown { get { return m_coolDown; } }

        public AssaultDamage damage { get { return m_damage; } }

        /// <summary>
        /// The distance check is inclusive: a target at exactly m_range is in range.
        /// </summary>
        public bool AssaultInRange(Piece target, float distance)
        {
            return target != null && distance <= m_range;
        }

        public AssaultRollData CalculateAttack(AssaultInterface assault, int level, Attributes attacker, Attributes defender)
        {
            // Magic attacks are checked against dispel; every other attack trait is checked
            // against defense. For example, attack 5 against defense 2 gives a tune of +3, which
            // hits from roll 8 on.
            TraitInfo.Kind defense = m_attack == TraitInfo.Kind.MAGIC ? TraitInfo.Kind.DISPEL : TraitInfo.Kind.DEFENSE;
            return new AssaultRollData(attacker.GetTrait(m_attack) - defender.GetTrait(defense));
        }

        /// <summary>
        /// Returns an empty list on a miss and one hit on a normal hit. A critical roll adds a
        /// second hit, but only when the boost carries a critical assault. usedAssault stays this
        /// asset unless that critical assault replaces it.
        /// </summary>
        public List<AssaultHit> Attack(AssaultInterface assault, int level, Attributes attacker, int roll, Attributes defender, out AssaultData usedAssault)
        {
            List<AssaultHit> hits = new List<AssaultHit>();
            BoostData boost = assault.boostData;
            AssaultDamageData damage = m_damage.CalculateDamage(attacker, boost, assault.GetSkillBoost(level), defender);
            usedAssault = this;

            if (CalculateAttack(assault, level, attacker, defender).IsHit(roll))
            {
                // Unity's integer Random.Range excludes its maximum, so the +1 makes normalMax
                // reachable. A range of 40 to 80 draws from 40 through 80.
                hits.Add(new AssaultHit(Random.Range(damage.normalMin, damage.normalMax + 1), m_damage.aspect));

                // A roll of 20 without a boost critical assault deals only the normal hit.
                if (AssaultRollData.IsCritical(roll) && boost != null && boost.criticalAssault != null)
                {
                    usedAssault = boost.criticalAssault;
                    AssaultDamageBoost critical = damage.criticalBoost;
                    // The extra hit carries the critical assault's aspect, not this assault's
                    // aspect.
                    hits.Add(new AssaultHit(Random.Range(critical.boostMin, critical.boostMax + 1), usedAssault.damage.aspect));
                }
            }
            return hits;
        }

        public EffectAnim PlayShoot(Transform parent)
        {
            // Returns null when no shoot effect is set, so callers must allow for null.
            return m_shootEffect != null ? EffectAnim.Create(Int2.ZERO, m_shootEffect, parent) : null;
        }

        public EffectAnim PlayHit(Transform parent, SoundSource source)
        {
            // The hit sound plays at full volume even when no hit effect is set.
            PlayHit(source, 1f);
            return m_hitEffect != null ? EffectAnim.Create(Int2.ZERO, m_hitEffect, parent) : null;
        }

        public void PlayHit(SoundSource source, float volume)
        {
            if (m_hitAudio != null)
            {
                source.Play(m_hitAudio, volume);
            }
        }

        public void PlayMiss(SoundSource source)
        {
            if (m_missAudio != null)
            {
                source.Play(m_missAudio);
            }
        }
    }

    // Damage of an assault: its range in points plus the attacker's damage trait, less the defender's resist to the aspect,
    // in hit points (scaled by Master.hitPointScale) as the ongoing aspects count them.
    [System.Serializable]
    public class AssaultDamage
    {
        [SerializeField] private AspectInfo m_aspect;
        [SerializeField] private int m_damageMin;
        [SerializeField] private int m_damageMax;
        [SerializeField] private TraitInfo.Kind m_damageTrait;

        public AspectInfo aspect { get { return m_aspect; } }

        /// <summary>
        /// The plain average of the two bounds, ignoring traits and resists. A range of 3 to 4
        /// gives 3.5.
        /// </summary>
        public float rawDamage { get { return (m_damageMin + m_damageMax) / 2f; } }

        public AssaultDamageData CalculateDamage(Attributes attacker, BoostData boost, AssaultSkill skill, Attributes defender)
        {
            // A null attacker or defender counts as 0. This lets GetDamageValues show damage
            // without any defender.
            int tune = attacker != null ? attacker.GetTrait(m_damageTrait) : 0;
            int resist = defender != null ? defender.GetResist(m_aspect.kind) : 0;
            // The skill's attack aspect adds only ongoing damage; it never changes the min or max.
            int ongoing = Ongoing(m_aspect, defender) + (skill != null ? Ongoing(skill.attackAspect, defender) : 0);
            AssaultDamageBoost critical = new AssaultDamageBoost();

            // The critical range is computed with no boost and no skill, so only its own range,
            // the attacker's damage trait and the defender's resist apply. Without a critical
            // assault it stays all zeros.
            if (boost != null && boost.criticalAssault != null)
            {
                AssaultDamageData data = boost.criticalAssault.damage.CalculateDamage(attacker, null, null, defender);
                critical = new AssaultDamageBoost(data.normalMin, data.normalMax, data.normalOngoing);
            }
            // Example: min 3, max 5, trait 2, resist 1 and a scale of 10 give 40 to 60 hit points.
            return new AssaultDamageData(Scale(m_damageMin + tune - resist), Scale(m_damageMax + tune - resist), ongoing, critical);
        }

        public List<SlotValueData> GetDamageValues(Attributes attributes, BoostData boost = null)
        {
            List<SlotValueData> list = new List<SlotValueData>();
            // With no defender, no resist is taken off the displayed range.
            AssaultDamageData data = CalculateDamage(attributes, boost, null, null);

            list.Add(new SlotValueData(m_aspect.iconSprite, data.normalMin + "-" + data.normalMax));
            if (boost != null && boost.criticalAssault != null)
            {
                AssaultDamageBoost critical = data.criticalBoost;
                // The critical entry shows the critical assault's icon and its range as "min-max"
                // text.
                list.Add(new SlotValueData(boost.criticalAssault.damage.aspect.iconSprite, critical.boostMin + "-" + critical.boostMax));
            }
            return list;
        }

        private static int Scale(int points)
        {
            // Clamps before scaling, so a resist above the damage yields 0, never a heal.
            return Mathf.Max(0, points) * Master.instance.hitPointScale;
        }

        private static int Ongoing(AspectInfo aspect, Attributes defender)
        {
            if (aspect == null || !aspect.isOngoing)
            {
                return 0;
            }
            int resist = defender != null ? defender.GetResist(aspect.kind) : 0;
            // Ongoing damage 3 against resist 1 over 4 intervals, at a scale of 10, gives 20 × 4 =
            // 80.
            return Scale(aspect.ongoingData.damage - resist) * aspect.ongoingData.intervals;
        }
    }

    public struct AssaultDamageData
    {
        private int m_normalMin;
        private int m_normalMax;
        private int m_normalOngoing;
        private AssaultDamageBoost m_criticalBoost;

        public AssaultDamageData(int normalMin, int normalMax, int normalOngoing, AssaultDamageBoost criticalBoost)
        {
            m_normalMin = normalMin;
            m_normalMax = normalMax;
            m_normalOngoing = normalOngoing;
            m_criticalBoost = criticalBoost;
        }

        public int normalMin { get { return m_normalMin; } }
        public int normalMax { get { return m_normalMax; } }
        public int normalOngoing { get { return m_normalOngoing; } }
        public AssaultDamageBoost criticalBoost { get { return m_criticalBoost; } }
    }

    public struct AssaultDamageBoost
    {
        private int m_boostMin;
        private int m_boostMax;
        private int m_boostOngoing;

        public AssaultDamageBoost(int boostMin, int boostMax, int boostOngoing)
        {
            m_boostMin = boostMin;
            m_boostMax = boostMax;
            m_boostOngoing = boostOngoing;
        }

        public int boostMin { get { return m_boostMin; } }
        public int boostMax { get { return m_boostMax; } }
        public int boostOngoing { get { return m_boostOngoing; } }
    }

    // The attack roll: a d20 plus the attacker's attack trait less the defender's defense trait hits from HIT_ROLL on;
    // CRITICAL_ROLL always hits and is critical.
    public struct AssaultRollData
    {
        public const int HIT_ROLL = 11;
        public const int CRITICAL_ROLL = 20;

        private int m_tune;

        public AssaultRollData(int tune)
        {
            m_tune = tune;
        }

        public bool IsHit(int roll)
        {
            // A critical roll hits whatever the tune. With a tune of -12, roll 19 gives 7 and
            // misses, but roll 20 still hits.
            return IsCritical(roll) || roll + m_tune >= HIT_ROLL;
        }

        public static bool IsCritical(int roll)
        {
            return roll >= CRITICAL_ROLL;
        }

        /// <summary>
        /// Averages over rolls 1 to 20 with integer halves. With tune 0, rolls 11 to 20 hit. A
        /// normal range of 40 to 80 adds 60 each, which is 600. A critical range of 20 to 30 adds
        /// 25 on roll 20, giving 625. Dividing by 20 gives 31.
        /// </summary>
        public int EstimateDamage(AssaultDamageData damage)
        {
            AssaultDamageBoost critical = damage.criticalBoost;
            int total = 0;

            for (int roll = 1; roll <= CRITICAL_ROLL; roll++)
            {
                if (IsHit(roll))
                {
                    total += (damage.normalMin + damage.normalMax) / 2 + damage.normalOngoing;
                    if (IsCritical(roll))
                    {
                        total += (critical.boostMin + critical.boostMax) / 2 + critical.boostOngoing;
                    }
                }
            }
            // Integer division drops the remainder.
            return total / CRITICAL_ROLL;
        }
    }
}
