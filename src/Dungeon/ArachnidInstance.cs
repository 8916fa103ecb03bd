/*
 * Wraps one spawned arachnid. It holds the MonsterEntry, the template asset and the live model,
 * and forwards most MonsterInterface queries to the ArachnidData and its species. Release destroys
 * the model.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon {
	public class ArachnidInstance : MonsterInterface {
		private MonsterEntry m_entry;
		private ArachnidData m_data;
		private ArachnidModel m_model;
		private MonsterName m_displayName;
		
		public ArachnidInstance(MonsterEntry entry, MonsterName named, ArachnidData data, ArachnidModel model) {
			m_entry = entry;
			m_data = data;
			m_model = model;
			// A null name falls back to the template's display name.
			m_displayName = (named == null ? m_data.template.displayName : named);
		}
		
		public string name { get { return m_data.name; } }
		string MonsterInterface.displayName { get { return m_displayName.Full(m_data.template.species); } }
		string MonsterInterface.displaySpecies { get { return m_data.template.species.display; } }
		string MonsterInterface.description { get { return m_data.template.description; } }
		AnimationModel MonsterInterface.model { get { return m_model; } }
		float MonsterInterface.stepDelay { get { return m_data.arachnid.data.stepDelay; } }
		AudioClip MonsterInterface.stepAudio { get { return m_data.arachnid.data.stepAudio; } }
		
		Attributes MonsterInterface.GetTraits() { return m_data.GetTraits(); }
		List<Melee> MonsterInterface.GetMelees() { return m_data.GetMelees(); }
		
		Plunder MonsterInterface.GetDrop() {
			// The only drop candidate is gold for the entry's level. With no gold the method
			// returns null; otherwise the random pick over the one-element list always takes index
			// 0.
			List<ScriptableObject> loot = new List<ScriptableObject>();
			TreasureData gold = MonsterList.GetGoldDrop(m_entry.level);
			if (gold != null)
				loot.Add(gold);
			Plunder plunder = null;
			if (loot.Count > 0) {
				int index = Random.Range(0, loot.Count);
				plunder = Plunder.GetByData(loot[index]);
			}
			return plunder;
		}
		
		void MonsterInterface.Release() {
			if (m_model != null) {
				GameObject.DestroyImmediate(m_model.gameObject);
				// Nulling the model makes a second Release do nothing.
				m_model = null;
			}
		}
	}
}
