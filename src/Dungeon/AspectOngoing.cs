/*
 * Runs one active ongoing aspect on a target; the given info must be ongoing, since the
 * constructor reads its ongoing data without a check. The constructor copies each trait tune
 * together with its trait colour, spawns the looping effect under the given container and seeds
 * both countdowns. The owner then calls IsComplete once per step with the elapsed time and the
 * target's defenses. That call reports any damage tick through its out parameter, and once the
 * duration runs out it releases the effect and returns true. TuneAttributes adds the aspect's
 * trait and resist tunes into an Attributes object.
 */
using System.Collections.Generic;
using QuareVia;
using UnityEngine;

namespace Dungeon
{
    public class AspectOngoing
    {
        AspectInfo m_aspect;
        EffectAnim m_effect;

        float m_duration;
        float m_interval;

        /// <summary>
        /// A display copy of one trait tune: the trait kind, its colour from TraitInfo and the
        /// signed amount.
        /// </summary>
        public struct Data
        {
            public TraitInfo.Kind m_trait;
            public Color m_color;
            public int m_tune;

            public Data(TraitInfo.Kind trait, Color color, int tune)
            {
                m_trait = trait;
                m_color = color;
                m_tune = tune;
            }

            public TraitInfo.Kind trait { get { return m_trait; } }
            public Color traitColor { get { return m_color; } }
            public int traitTune { get { return m_tune; } }
        }

        List<Data> m_traits = new List<Data>();
        public IEnumerable<Data> traits { get { return m_traits; } }

        public AspectOngoing(ContainerCache renderParent, AspectInfo info)
        {
            m_aspect = info;

            foreach (TraitTune tune in m_aspect.ongoingData.tunes)
            {
                TraitInfo trait = TraitInfo.GetInfo(tune.trait);
                m_traits.Add(new Data(trait.kind, trait.color, tune.tune));
            }

            // Only looping effects are spawned; they are kept until Release. A non-looping effect
            // is logged, and the aspect runs without one.
            if (m_aspect.ongoingData.effect != null && m_aspect.ongoingData.effect.HasLoop())
            {
                m_effect = EffectAnim.Create(Int2.ZERO, m_aspect.ongoingData.effect, renderParent.self.transform);
            }
            else if (m_aspect.ongoingData.effect != null)
            {
                Debug.LogError("Ongoing effect not looping: " + m_aspect.ongoingData.effect.name);
            }

            m_duration = m_aspect.ongoingData.duration;
            // Aspects with no damage get an interval of 0, which switches off the damage branch in
            // IsComplete.
            m_interval = m_aspect.ongoingData.damage > 0 ? m_aspect.ongoingData.interval : 0f;
        }

        public AspectInfo info { get { return m_aspect; } }

        public void Release()
        {
            if (m_effect != null)
            {
                EffectAnim.Release(ref m_effect);
            }
        }

        /// <summary>
        /// Refills only the duration. The interval countdown keeps its current phase.
        /// </summary>
        public void RestartIntervals()
        {
            m_duration = m_aspect.ongoingData.duration;
        }

        /// <summary>
        /// Both countdowns fall by turnDeltaTime on each call. When the interval countdown reaches
        /// 0, it is topped up by the full interval, keeping any overshoot. One damage tick is then
        /// computed: base damage minus the defender's resist for this kind, floored at 0, then
        /// multiplied by hitPointScale. For example, damage 5 and resist 2 give 3 × hitPointScale,
        /// while a resist of 5 or more gives 0. The method returns true once the duration is 0 or
        /// less, and a tick on that same call is still reported.
        /// </summary>
        public bool IsComplete(float turnDeltaTime, Attributes defenses, out int damage)
        {
            damage = 0;

            if (m_interval > 0f)
            {
                m_interval -= turnDeltaTime;
                if (m_interval <= 0f)
                {
                    m_interval += m_aspect.ongoingData.interval;

                    damage = m_aspect.ongoingData.damage;

                    // Without defenses, the full base damage is used.
                    if (defenses != null)
                    {
                        damage = Mathf.Max(0, damage - defenses.GetResist(m_aspect.kind));
                    }

                    if (damage > 0)
                    {
                        damage *= Master.instance.hitPointScale;
                    }
                    else
                    {
                        damage = 0;
                    }
                }
            }

            m_duration -= turnDeltaTime;
            if (m_duration <= 0)
            {
                Release();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the tunes on top of the current values, so applying it twice doubles their effect.
        /// </summary>
        public void TuneAttributes(Attributes attributes)
        {
            attributes.TuneTraits(m_aspect.ongoingData.tunes);
            attributes.TuneResists(m_aspect.ongoingData.resists);
        }
    }
}
