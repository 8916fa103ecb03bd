/*
 * Spawns and manages a group of particle systems used as one effect. Create instantiates the
 * prefab and places it under a parent at an integer position. Callers then poll UpdateCheck, which
 * keeps the effect while its first system runs and otherwise destroys it and clears the caller's
 * reference. Release destroys it at once.
 */
using QuareVia;
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon {
	// main emitter for particle effects
	public class EffectAnim : MonoBehaviour {
		[SerializeField, Header ("Effect")]
		bool							m_playOnAwake;
		[SerializeField]
		List<ParticleSystem>			m_particleSystems;
		bool							m_playing;

		public static EffectAnim Create (Int2 pos, EffectAnim prefab, Transform parent)
		{
			EffectAnim rv = GameObject.Instantiate (prefab);
			rv.Initialize (pos, parent);
			return (rv);
		}
		void Initialize (Int2 pos, Transform parent)
		{
			gameObject.transform.parent = parent;
			transform.localPosition = new Vector3 (pos.x, pos.y, 0);
            transform.localScale = Vector3.one;
			foreach (ParticleSystem ps in m_particleSystems) {
				// With play on awake set, each system is restarted from time zero before Play. The
				// playing flag lets OnEnable resume them after the object is re-enabled.
				if (m_playOnAwake) {
					ps.Simulate (0, false, true);
					ps.Play ();
					m_playing = true;
				}
			}
		}
		void OnEnable ()
		{
			if (m_playing) {
				foreach (ParticleSystem ps in m_particleSystems) {
					ps.Play ();
				}
			}
		}
		public static bool UpdateCheck (ref EffectAnim effectAnim)
		{
			bool rv = false;
			if (effectAnim != null) {
                // Only the first system decides whether the effect is still alive. An empty list
                // counts as finished, and a null reference returns false.
                if (effectAnim.m_particleSystems.Count > 0 && !effectAnim.m_particleSystems [0].isStopped) {
					rv = true;
				} else {
					GameObject.DestroyImmediate (effectAnim.gameObject);
					effectAnim = null;
				}
			}
			return (rv);
		}
        public static void Release (ref EffectAnim effectAnim)
        {
            if (effectAnim != null) {
                GameObject.DestroyImmediate (effectAnim.gameObject);
                effectAnim = null;
            }
        }

		public bool HasLoop ()
		{
			foreach (ParticleSystem ps in m_particleSystems) {
				if (ps.main.loop == true) {
					return (true);
				}
			}
			return (false);
		}
		public void SetOrder (string layer, int order)
		{
			foreach (ParticleSystem ps in m_particleSystems) {
				ParticleSystemRenderer renderer = ps.GetComponent <ParticleSystemRenderer> ();
                if (renderer != null) {
                    renderer.sortingLayerName = layer;
                    renderer.sortingOrder = order;
                } else {
					Debug.LogError (gameObject.name + " particle renderer missing");
                }
			}
		}
        void SetVisual ()
        {}
    }
}
