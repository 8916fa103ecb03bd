/*
 * Plays a sound when the particle count of the ParticleSystem on the same GameObject rises or
 * falls between frames. Awake looks up the system, Update compares its count with the count from
 * the last frame, and PlaySound hands the birth or death clip to the first idle source in the
 * serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FunSound {
    public class ParticleSound : MonoBehaviour {
        [SerializeField]
        AudioClip             m_birthClip;
        [SerializeField]
        AudioClip             m_deathClip;
        [SerializeField]
        List<SoundSource>     m_sources;

        ParticleSystem        m_particleSystem;
        /// <summary>
        /// Particle count seen on the previous Update; it starts at 0, so the first frame that has
        /// particles plays the birth clip.
        /// </summary>
        int                   m_particleCount;

        void Awake() {
            m_particleSystem = this.GetComponent<ParticleSystem>();
            if (m_particleSystem == null) {
                Debug.LogError("ParticleSound system missing");
            }
        }

        void Update() {
            if ((m_particleSystem != null) && ((m_birthClip != null) || (m_deathClip != null))) {
                int  particleCount = m_particleSystem.particleCount;
                // At most one sound plays per frame: a jump from 3 to 8 particles plays the birth
                // clip once, not five times.
                if (particleCount > m_particleCount) {
                    this.PlaySound(m_birthClip);
                } else if (particleCount < m_particleCount) {
                    this.PlaySound(m_deathClip);
                }
                m_particleCount = particleCount;
            }
        }

        void PlaySound(AudioClip clip) {
            if (clip == null) {
                return;
            }

            // If every source reports it is playing, the clip is dropped; nothing is queued and no
            // source is interrupted.
            for (int idx = 0; idx < m_sources.Count; ++idx) {
                SoundSource source = m_sources[idx];
                if ((source != null) && !source.isPlaying) {
                    source.Play(clip);
                    break;
                }
            }
        }
    }
}
