/*
 * Holds one arachnid species: shared SpeciesData plus a model prefab and a skin, which
 * InstantiateModel combines into a new ArachnidModel copy for each monster.
 */
using UnityEngine;

namespace Dungeon {
	public class ArachnidSpecies : ScriptableObject, SpeciesInterface {
		public const string DATA_FOLDER = "Monsters/Arachnids";
		[Header("Species"), SerializeField] private SpeciesData m_base;
		[Header("Arachnid"), SerializeField] private ArachnidModel m_model;
		[SerializeField] private ArachnidSkin m_skin;
		
		public SpeciesData data { get { return m_base; } }
		
		public ArachnidModel InstantiateModel() {
			ArachnidModel model = ArachnidModel.Instantiate<ArachnidModel>(m_model);
			// The skin is applied to the new copy, not to the prefab.
			model.SetSkin(m_skin);
			return model;
		}
		
		/// <summary>
		/// The key joins the type name and the asset name, as ArachnidData does.
		/// </summary>
		string SpeciesInterface.key { get { return this.GetType().Name + ":" + this.name; } }
		string SpeciesInterface.display { get { return m_base.display; } }
		string SpeciesInterface.description { get { return m_base.description; } }
		string SpeciesInterface.name { get { return this.name; } }
	}
}
