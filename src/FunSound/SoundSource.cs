/*
 * Wraps a Unity AudioSource on the same GameObject and plays clips on it at a scaled volume. The
 * AudioSource is found or added lazily by SetupSource. Each instance joins a static list in Awake
 * and leaves it in OnDestroy, so StopAll reaches every live instance. AudioClip calls are first
 * resolved to SoundClip settings through SoundClip.GetSoundFromClip. A request that matches what
 * is already playing is ignored rather than restarted.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

namespace FunSound
{
	public class SoundSource : MonoBehaviour
	{
		//	Member variables

		[SerializeField] private AudioSource m_source		= null;		/// Audio output for sound play.

		/// <summary>
		/// Set only when Awake added this instance to s_sources, so OnDestroy removes only
		/// registered instances.
		/// </summary>
		private bool m_initialized							= false;	/// Has this SoundSource been activated?

		/// <summary>
		/// Shared by every instance; StopAll walks it, so entries must be removed on destroy.
		/// </summary>
		static private List<SoundSource> s_sources			= new List<SoundSource>();	/// All existing sound sources.

		//	Properties

		public bool isPlaying
		{
			get { return m_source != null && m_source.isPlaying; }
		}

		//	Member functions

		void Awake()
		{
			// The Contains check keeps an instance from being listed twice.
			if (!s_sources.Contains(this))
			{
				s_sources.Add(this);
				m_initialized = true;
			}
		}

		void Start()
		{
			SetupSource();
		}

		void OnDestroy()
		{
			if (m_initialized)
			{
				m_initialized = false;

				s_sources.Remove(this);
			}
		}

		static public void StopAll()
		{
			foreach (SoundSource source in s_sources)
			{
				source.Stop();
			}
		}

		public void Play(AudioClip clip)
		{
			Play(clip, 1.0f);
		}

		public void Play(AudioClip clip, float volumeScale)
		{
			SoundClip sound;

			// When the lookup fails, current playback is stopped and the log tells a null clip
			// apart from a clip with no SoundClip.
			if (SoundClip.GetSoundFromClip(clip, out sound))
			{
				Play(sound, volumeScale);
			}
			else
			{
				Stop();

				if (clip != null)
				{
					Debug.LogError("Play audio clip not found: " + clip.name);
				}
				else
				{
					Debug.LogError("Play audio clip missing: " + name);
				}
			}
		}

		public void Play(SoundClip sound)
		{
			Play(sound, 1.0f);
		}

		/// <summary>
		/// SetupSource runs first so m_source is non-null for the rest of the method.
		/// </summary>
		public void Play(SoundClip sound, float volumeScale)
		{
			// setup source and stop any existing sound
			SetupSource();

			if (m_source.isPlaying)
			{
				// All four settings must match exactly, including float equality of the scaled
				// volume (m_volume 0.8 with volumeScale 0.5 gives 0.4, which must equal the source
				// volume 0.4). If they match, the sound keeps playing without a restart.
				if (sound != null &&
				    sound.m_clip == m_source.clip &&
				    sound.m_volume * volumeScale == m_source.volume &&
				    sound.varyPitch == m_source.pitch &&
				    sound.m_loop == m_source.loop)
				{
					return;
				}

				// A differing request stops the current sound even when the new sound turns out to
				// be null or clipless.
				m_source.Stop();
			}

			// play new sound
			if (sound != null)
			{
				if (sound.m_clip != null)
				{
					m_source.clip = sound.m_clip;
					m_source.volume = sound.m_volume * volumeScale;
					m_source.pitch = sound.varyPitch;
					m_source.loop = sound.m_loop;
					m_source.Play();
				}
				else
				{
					Debug.LogError("Play sound clip missing: " + sound.name);
				}
			}
			else
			{
				Debug.LogError("Play sound missing: " + name);
			}
		}

		public void Stop()
		{
			if (m_source != null && m_source.isPlaying)
			{
				m_source.Stop();
			}
		}

		public void SetGroup(AudioMixerGroup group)
		{
			SetupSource();
			m_source.outputAudioMixerGroup = group;
		}

		public void Clear()
		{
			if (m_source != null)
			{
				m_source.Stop();
				m_source.clip = null;
				m_source.playOnAwake = false;
				m_source.loop = false;
			}
		}

		/// <summary>
		/// An AudioSource already on the object is reused. A newly added one is Cleared so it
		/// neither plays on awake nor loops.
		/// </summary>
		void SetupSource()
		{
			if (m_source == null)
			{
				m_source = gameObject.GetComponent<AudioSource>();

				if (m_source == null)
				{
					m_source = gameObject.AddComponent<AudioSource>();
					Clear();
				}
			}
		}
	}
}
