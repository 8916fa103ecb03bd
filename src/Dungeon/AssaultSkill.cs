/*
 * Holds one level of a boost skill: its level number, cool down, two aspects, and an optional
 * effect with sound. AssaultDamage.CalculateDamage adds the ongoing damage of the attack aspect.
 */
using UnityEngine;
using QuareVia;
using FunSound;

namespace Dungeon
{
    // variables for each level of a boost skill
    [System.Serializable]
    public class AssaultSkill
    {
        [SerializeField] private int m_level;
        [SerializeField] private float m_coolDown;
        [SerializeField] private AspectInfo m_attackAspect;
        [SerializeField] private AspectInfo m_defenseAspect;

        [Header("Effect")]
        [SerializeField] private EffectAnim m_effect;
        [SerializeField] private AudioClip m_audio;

        public int level { get { return m_level; } }

        public float coolDown { get { return m_coolDown; } }

        public AspectInfo attackAspect { get { return m_attackAspect; } }

        public AspectInfo defenseAspect { get { return m_defenseAspect; } }

        /// <summary>
        /// The sound plays even when no effect prefab is set. In that case null is returned, so
        /// callers must allow for it.
        /// </summary>
        public EffectAnim PlayEffect(Transform parent, SoundSource source)
        {
            if (m_audio != null)
                source.Play(m_audio);

            return m_effect != null ? EffectAnim.Create(Int2.ZERO, m_effect, parent) : null;
        }
    }
}
