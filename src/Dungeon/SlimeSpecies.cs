/*
 * Slime species asset: shared species data plus a model prefab and a skin. It is exposed through
 * SpeciesInterface with keys of the form "SlimeSpecies:" plus the asset name.
 */
using UnityEngine;

namespace Dungeon
{
    public class SlimeSpecies : ScriptableObject, SpeciesInterface
    {
        public const string DATA_FOLDER = "Monsters/Slimes";

        [SerializeField]
        [Header("Species")]
        private SpeciesData  m_base;

        [Header("Slime")]
        [SerializeField] private SlimeModel  m_model;
        [SerializeField] private SlimeSkin   m_skin;

        public SpeciesData data { get { return m_base; } }

        public SlimeModel InstantiateModel()
        {
            // Each call clones the prefab and applies the skin to the clone, so every spawned
            // slime owns a separate model.
            SlimeModel model = Instantiate(m_model);
            model.SetSkin(m_skin);
            return model;
        }

        string SpeciesInterface.key { get { return GetType().Name + ":" + name; } }

        string SpeciesInterface.display { get { return m_base.display; } }

        string SpeciesInterface.description { get { return m_base.description; } }

        string SpeciesInterface.name { get { return name; } }
    }
}
