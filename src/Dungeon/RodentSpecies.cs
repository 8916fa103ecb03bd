/*
 * Rodent species asset: shared species data plus a model prefab and a skin. It is exposed through
 * SpeciesInterface with keys of the form "RodentSpecies:" plus the asset name.
 */
using UnityEngine;

namespace Dungeon
{
    public class RodentSpecies : ScriptableObject, SpeciesInterface
    {
        public const string DATA_FOLDER = "Monsters/Rodents";

        [Header("Species")]
        [SerializeField] private SpeciesData  m_base;

        [Header("Rodent")]
        [SerializeField] private RodentModel  m_model;
        [SerializeField] private RodentSkin   m_skin;

        public SpeciesData data { get { return m_base; } }

        public RodentModel InstantiateModel()
        {
            // Each call clones the prefab and applies the skin to the clone, so every spawned
            // rodent gets its own model.
            RodentModel model = Instantiate(m_model);
            model.SetSkin(m_skin);
            return model;
        }

        string SpeciesInterface.key { get { return GetType().Name + ":" + name; } }

        string SpeciesInterface.display { get { return m_base.display; } }

        string SpeciesInterface.description { get { return m_base.description; } }

        string SpeciesInterface.name { get { return name; } }
    }
}
