/*
 * Describes one rodent variant by pairing a shared species asset with per-variant tuning, and
 * implements MonsterTemplate by combining the two. GetEntry snapshots traits and melees into an
 * entry for MonsterList's registry. Instantiate later turns such an entry into a RodentInstance
 * with its own model.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class RodentData : ScriptableObject, MonsterTemplate
    {
        [SerializeField] private RodentSpecies m_species;
        [SerializeField] private SpeciesTune   m_speciesTune;

        public RodentSpecies rodent { get { return m_species; } }

        public MonsterTemplate template { get { return this; } }

        /// <summary>
        /// The type-name prefix gives a rodent asset and a slime asset with the same name different
        /// keys.
        /// </summary>
        string MonsterTemplate.key { get { return GetType().Name + ":" + name; } }

        MonsterName MonsterTemplate.displayName { get { return m_speciesTune.displayName; } }

        string MonsterTemplate.description { get { return m_speciesTune.GetDescription(m_species.data.description); } }

        bool MonsterTemplate.scarce { get { return m_speciesTune.scarce; } }

        /// <summary>
        /// Species scale times tune scale. For example, 1.2 and 0.5 give 0.6.
        /// </summary>
        float MonsterTemplate.scale { get { return m_species.data.scale * m_speciesTune.scale; } }

        IEnumerable<AspectTune> MonsterTemplate.resists { get { return m_species.data.resists; } }

        int MonsterTemplate.moveChance { get { return 100; } }

        SpeciesInterface MonsterTemplate.species { get { return m_species; } }

        MonsterEntry MonsterTemplate.GetEntry()
        {
            return new MonsterEntry(this, GetTraits(), GetMelees());
        }

        MonsterName MonsterTemplate.GenerateName()
        {
            // A scarce variant keeps the tune's fixed display name and logs a warning. Other
            // variants get a random first and last name from the species tables.
            if (template.scarce)
            {
                Debug.LogWarning("Rodent scarce name not overwritten: " + template.displayName);
                return template.displayName;
            }

            return m_species.data.GenerateName();
        }

        MonsterInterface MonsterTemplate.Instantiate(MonsterEntry entry, MonsterName named)
        {
            RodentModel model = m_species.InstantiateModel();
            model.SetLayer("Small");

            return new RodentInstance(entry, named, this, model);
        }

        public Attributes GetTraits()
        {
            // Builds fresh Attributes from the species on each call and then applies the tune, so
            // repeated calls never stack the tuning.
            Attributes attributes = m_species.data.GetBaseTraits();
            m_speciesTune.TuneTraits(attributes);
            return attributes;
        }

        public List<Melee> GetMelees()
        {
            // Species melees come first, and the tune's extra assaults are appended after them.
            List<Melee> melees = m_species.data.GetBaseMelees();
            m_speciesTune.ApplyMelees(melees, name);
            return melees;
        }

        string MonsterTemplate.name { get { return name; } }
    }
}
