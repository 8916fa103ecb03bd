/*
 * Serializable block of species-wide settings used by both rodent and slime species: display text,
 * name tables, base traits and resists, step audio and timing, base melees, and scale. Templates
 * build monsters by calling GetBaseTraits and GetBaseMelees, then applying their own tuning on
 * top. GenerateName draws one entry from each name table. Validate checks this configuration and
 * reports only the first problem it finds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    [System.Serializable]
    public class SpeciesData
    {
        [Header("Names")]
        [SerializeField] private string          m_display;
        [SerializeField] private NameData        m_firstNames;
        [SerializeField] private NameData        m_lastNames;

        [Header("Display")]
        [TextArea(2,5)]
        [SerializeField] private string          m_description;

        [Header("Traits")]
        [SerializeField] private List<TraitTune> m_traits;
        [SerializeField] private List<AspectTune> m_resists;

        [SerializeField] private AudioClip       m_stepAudio;

        [Header("Equipment")]
        [SerializeField] private List<MonsterMelee> m_assaults;

        /// <summary>
        /// Multiplied by the tune's scale. Validate rejects values below 0.1.
        /// </summary>
        [SerializeField] private float m_scale = 1f;

        /// <summary>
        /// Exposed to instances as the delay between steps. The default applies to newly added
        /// entries.
        /// </summary>
        [SerializeField] private float m_stepDelay = 0.35f;

        public string display { get { return m_display; } }

        public string description { get { return m_description; } }

        public float scale { get { return m_scale; } }

        public IEnumerable<AspectTune> resists { get { return m_resists; } }

        public float stepDelay { get { return m_stepDelay; } }

        public AudioClip stepAudio { get { return m_stepAudio; } }

        /// <summary>
        /// The checks run in order and stop at the first failure, which is logged. It returns true
        /// only when all of them pass. The trait checks build Attributes from m_traits alone,
        /// without resists. Health, speed, defense and dispel must each be at least 1, and so must
        /// at least one of combat, magic or aim.
        /// </summary>
        public bool Validate(string name)
        {
            if (string.IsNullOrEmpty(m_display))
            {
                Debug.LogError("SpeciesData " + name + " display name empty");
            }
            else if (string.IsNullOrEmpty(m_description))
            {
                Debug.LogError("SpeciesData " + name + " description empty");
            }
            else if (m_scale < 0.1f)
            {
                Debug.LogError("SpeciesData " + name + " scale < 0.1");
            }
            else if (m_traits == null)
            {
                Debug.LogError("SpeciesData " + name + " traits empty");
            }
            else
            {
                Attributes attributes = new Attributes();
                attributes.TuneTraits(m_traits);
                if (attributes.GetTrait(TraitInfo.Kind.HEALTH) < 1)
                {
                    Debug.LogError("SpeciesData " + name + " health trait missing");
                }
                else if (attributes.GetTrait(TraitInfo.Kind.SPEED) < 1)
                {
                    Debug.LogError("SpeciesData " + name + " speed trait missing");
                }
                else if (attributes.GetTrait(TraitInfo.Kind.DEFENSE) < 1)
                {
                    Debug.LogError("SpeciesData " + name + " defense trait missing");
                }
				else if (attributes.GetTrait(TraitInfo.Kind.DISPEL) < 1)
				{
					Debug.LogError("SpeciesData " + name + " dispel trait missing");
				}
                else if (attributes.GetTrait(TraitInfo.Kind.COMBAT) < 1 &&
                    attributes.GetTrait(TraitInfo.Kind.MAGIC) < 1 &&
                    attributes.GetTrait(TraitInfo.Kind.AIM) < 1)
                {
                    Debug.LogError("SpeciesData " + name + " attack trait missing");
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public MonsterName GenerateName()
        {
            // Either part is an empty string when its table is unset or yields nothing.
            string firstName = GetFirstName();
            string lastName = GetLastName();
            return  new MonsterName(firstName, lastName);
        }

        public string GetFirstName()
        {
            string fullName = string.Empty;
            if (m_firstNames != null)
            {
                fullName += m_firstNames.GetName();
            }
            return fullName;
        }

        public string GetLastName()
        {
            string fullName = string.Empty;
            if (m_lastNames != null)
            {
                fullName = m_lastNames.GetName();
            }
            return fullName;
        }

		public Attributes GetBaseTraits()
		{
			// Applies traits and then resists to fresh Attributes on each call, so callers may
			// tune the result without affecting later calls.
			Attributes attributes = new Attributes();
			attributes.TuneTraits(m_traits);
			attributes.TuneResists(m_resists);
			return attributes;
		}

		public List<Melee> GetBaseMelees()
		{
			List<Melee> melees = new List<Melee>();
			for (int i = 0; i < m_assaults.Count; i++)
			{
				MonsterMelee info = m_assaults[i];
				// Assaults for which Melee.Create returns null are logged by index and left out,
				// so the result can be shorter than m_assaults.
				Melee melee = Melee.Create(info);
				if (melee != null)
				{
					melees.Add(melee);
				}
				else
				{
					Debug.LogError("SpeciesData " + m_display + " assault empty: " + i);
				}
			}
			return melees;
		}
    }
}
