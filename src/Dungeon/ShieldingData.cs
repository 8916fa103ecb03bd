using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// Shielding data.
	/// </summary>
	public class ShieldingData : ScriptableObject
	{
		public const string DATA_FOLDER = "Shieldings"; // resource folder
		
		/// <summary>
		/// baseTraits hands out this same list as an IEnumerable, so readers see its current
		/// contents.
		/// </summary>
		[SerializeField, Header("Tuning")]
		private List<TraitTune> m_baseTunes = null;

		/// <summary>
		/// Base traits.
		/// </summary>
		public IEnumerable<TraitTune> baseTraits { get { return m_baseTunes; } }
	}
}
