/*
 * Builds arachnid monsters from a ScriptableObject asset by layering a SpeciesTune over shared
 * ArachnidSpecies data. The MonsterTemplate members read the species values and apply the tune.
 * GetEntry packages the tuned traits and melees into a MonsterEntry. Instantiate spawns the
 * species model and wraps it, together with this template, in an ArachnidInstance.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon {
	public class ArachnidData : ScriptableObject, MonsterTemplate {
		[SerializeField] private ArachnidSpecies m_species;
		[SerializeField] private SpeciesTune m_speciesTune;
		[SerializeField] private int m_moveChance = 100;
		
		public ArachnidSpecies arachnid { get { return m_species; } }
		
		public MonsterTemplate template { get { return this; } }
		/// <summary>
		/// Keys join the type name and the asset name, so an asset named Widow gives
		/// "ArachnidData:Widow".
		/// </summary>
		string MonsterTemplate.key { get { return this.GetType().Name + ":" + this.name; } }

		MonsterName MonsterTemplate.displayName { get { return m_speciesTune.displayName; } }
		string MonsterTemplate.description { get { return m_speciesTune.GetDescription(m_species.data.description); } }
		bool MonsterTemplate.scarce { get { return m_speciesTune.scarce; } }
		/// <summary>
		/// The two scales multiply: a species scale of 1.5 with a tune scale of 0.8 gives 1.2.
		/// </summary>
		float MonsterTemplate.scale { get { return m_species.data.scale * m_speciesTune.scale; } }
		IEnumerable<AspectTune> MonsterTemplate.resists { get { return m_species.data.resists; } }
		int MonsterTemplate.moveChance { get { return m_moveChance; } }
		SpeciesInterface MonsterTemplate.species { get { return m_species; } }
		
		MonsterEntry MonsterTemplate.GetEntry() {
			return new MonsterEntry(this, this.GetTraits(), this.GetMelees());
		}
		
		MonsterName MonsterTemplate.GenerateName() {
			// Scarce templates keep their fixed display name and log a warning instead of taking a
			// name generated by the species.
			if (this.template.scarce) {
				Debug.LogWarning("Arachnid scarce name not overwritten: " + this.template.displayName);
				return this.template.displayName;
			}
			return m_species.data.GenerateName();
		}
		
		MonsterInterface MonsterTemplate.Instantiate(MonsterEntry entry, MonsterName named) {
			ArachnidModel model = m_species.InstantiateModel();
			model.SetLayer(Monster.MONSTER_SMALL_LAYER);
			ArachnidInstance instance = new ArachnidInstance(entry, named, this, model);
			return instance;
		}
		
		/// <summary>
		/// The tune adjusts the species base traits before they are returned; GetMelees does the
		/// same for melees and passes the asset name along.
		/// </summary>
		public Attributes GetTraits() {
			Attributes traits = m_species.data.GetBaseTraits();
			m_speciesTune.TuneTraits(traits);
			return traits;
		}
		
		public List<Melee> GetMelees() {
			List<Melee> melees = m_species.data.GetBaseMelees();
			m_speciesTune.ApplyMelees(melees, this.name);
			return melees;
		}
		
		string MonsterTemplate.name { get { return this.name; } }
	}
}
