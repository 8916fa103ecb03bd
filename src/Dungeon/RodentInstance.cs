/*
 * Runtime state for one spawned rodent. It holds the registry entry, the template, its
 * instantiated model and the chosen name, and forwards display, movement and combat queries to the
 * template and its species. Traits and melees are rebuilt from the template on every call, not
 * cached here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    public class RodentInstance : MonsterInterface
    {
        private MonsterEntry m_entry;
        private RodentData   m_data;
        private RodentModel  m_model;
        private MonsterName  m_displayName;

        public RodentInstance(MonsterEntry entry, MonsterName named, RodentData data, RodentModel model)
        {
            m_entry = entry;
            m_data = data;
            m_model = model;
            // A null name falls back to the template's fixed display name.
            m_displayName = named == null ? m_data.template.displayName : named;
        }

        public string name { get { return m_data.name; } }

        string MonsterInterface.displayName { get { return m_displayName.Full(m_data.template.species); } }

        string MonsterInterface.displaySpecies { get { return m_data.template.species.display; } }

        string MonsterInterface.description { get { return m_data.template.description; } }

        AnimationModel MonsterInterface.model { get { return m_model; } }

        float MonsterInterface.stepDelay { get { return m_data.rodent.data.stepDelay; } }

        AudioClip MonsterInterface.stepAudio { get { return m_data.rodent.data.stepAudio; } }

        Attributes MonsterInterface.GetTraits()
        {
            return m_data.GetTraits();
        }

        List<Melee> MonsterInterface.GetMelees()
        {
            return m_data.GetMelees();
        }

        /// <summary>
        /// Gold for the entry's level is the only candidate. The result is gold plunder, or null
        /// when the band has no gold drop or MonsterList is uninitialized.
        /// </summary>
        Plunder MonsterInterface.GetDrop()
        {
            List<ScriptableObject> drops = new List<ScriptableObject>();
            TreasureData gold = MonsterList.GetGoldDrop(m_entry.level);
            if (gold != null)
            {
                drops.Add(gold);
            }

            Plunder plunder = null;
            if (drops.Count > 0)
            {
                int itemIndex = Random.Range(0, drops.Count);
                plunder = Plunder.GetByData(drops[itemIndex]);
            }
            return plunder;
        }

        void MonsterInterface.Release()
        {
            if (m_model != null)
            {
                // DestroyImmediate removes the model's GameObject at once. Clearing the field
                // makes any later Release do nothing.
                UnityEngine.Object.DestroyImmediate(m_model.gameObject);
                m_model = null;
            }
        }
    }
}
