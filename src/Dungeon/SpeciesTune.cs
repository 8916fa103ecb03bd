/*
 * Per-variant adjustments layered over a species: a scarce flag with a fixed name, a description
 * combined with the species text, extra trait tunes, extra melees, and a scale factor. Templates
 * call GetDescription, TuneTraits and ApplyMelees after building the species baseline.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	[System.Serializable]
	public class SpeciesTune
	{
        public enum Affix
        {
            SUFFIX,
            PREFIX,
            OVERWRITE,
        }

        [SerializeField] private bool            m_scarce;

        [SerializeField] private MonsterName     m_displayName;

        [TextArea(2,5)]
        [SerializeField] private string          m_description;
        [SerializeField] private Affix           m_descriptionAffix;


        [SerializeField] private List<TraitTune> m_traitTunes;

        [SerializeField] private List<MonsterMelee> m_assaults;

        [SerializeField] private float m_scale = 1f;

        public MonsterName displayName { get { return m_displayName; } }

        public bool scarce { get { return m_scarce; } }

        public float scale { get { return m_scale; } }

        /// <summary>
        /// An empty tune description leaves the species text unchanged. OVERWRITE replaces it.
        /// PREFIX puts the tune text first, and SUFFIX (or any other value) puts it last, with a
        /// blank line between. For example, species "A" and tune "B" with PREFIX give "B", a blank
        /// line, then "A".
        /// </summary>
        public string GetDescription(string species)
        {
            if (string.IsNullOrEmpty(m_description))
            {
                return species;
            }

            if (m_descriptionAffix == Affix.OVERWRITE)
            {
                return m_description;
            }
            else if (m_descriptionAffix == Affix.PREFIX)
            {
                return m_description + "\n\n" + species;
            }

            return species + "\n\n" + m_description;
        }

        /// <summary>
        /// Adds this tune's trait adjustments onto Attributes that already hold the species base
        /// traits.
        /// </summary>
        public void TuneTraits(Attributes attributes)
        {
            attributes.TuneTraits(m_traitTunes);
        }

		/// <summary>
		/// Appends this tune's assaults after the species ones. Entries that Melee.Create rejects
		/// are logged with the template name and skipped.
		/// </summary>
		public void ApplyMelees(List<Melee> melees, string name)
		{
			for (int i = 0; i < m_assaults.Count; i++)
			{
				MonsterMelee info = m_assaults[i];
				Melee melee = Melee.Create(info);
				if (melee != null)
				{
					melees.Add(melee);
				}
				else
				{
					Debug.LogError("SpeciesTune " + name + " assault empty: " + i);
				}
			}
		}
	}
}
