/*
 * Per-clip playback settings (pitch, pitch variation, volume, loop, priority) are registered in a
 * static lookup keyed by AudioClip, so code that holds only a clip can find its settings through
 * GetSoundFromClip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FunSound {
    public class SoundClip : MonoBehaviour {
        public AudioClip    m_clip;
        public float        m_pitch     = 1;
        public float        m_pitchVary;
        public float        m_volume    = 1;
        public bool         m_loop;
        public int          m_priority  = 128;

        static Dictionary<AudioClip, SoundClip> s_clips = new Dictionary<AudioClip, SoundClip>();
        bool m_initialized;

        /// <summary>
        /// With m_pitch 1 and m_pitchVary 0.1 this returns a random value from 0.9 to 1.1; a vary
        /// of 0 or less returns m_pitch unchanged.
        /// </summary>
        public float varyPitch { get { return m_pitch + ((m_pitchVary > 0) ? Random.Range(-m_pitchVary, m_pitchVary) : 0); } }

        void Awake() {
            // The first component for a given clip wins; later duplicates stay unregistered with
            // m_initialized false, so destroying them leaves the first entry in place.
            if ((m_clip != null) && !s_clips.ContainsKey(m_clip)) {
                s_clips.Add(m_clip, this);
                m_initialized = true;
            }
        }

        void Startup() {
        }

		void OnDestroy() {
            if (m_initialized) {
                m_initialized = false;
                s_clips.Remove(m_clip);
            }
        }

        public static bool GetSoundFromClip(AudioClip clip, out SoundClip sound) {
            return s_clips.TryGetValue(clip, out sound);
        }
    }
}
