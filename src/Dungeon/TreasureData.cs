/*
 * Asset data for a kind of treasure, loaded from RESOURCE_FOLDER. It holds the plunder data and
 * the starting amounts Treasure uses when no save exists. Initialize overwrites both amounts.
 */
using UnityEngine;

namespace Dungeon
{
	public class TreasureData : ScriptableObject
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/Treasures";

		[SerializeField] private PlunderData m_plunder = null;
		[SerializeField, Header("Treasure")] private int m_gold = 0;
		[SerializeField] private int m_ruby = 0;

		public PlunderData plunder { get { return m_plunder; } }
		public int gold { get { return m_gold; } }
		public int ruby { get { return m_ruby; } }

		public void Initialize(int gold, int ruby)
		{
			m_gold = gold;
			m_ruby = ruby;
		}
	}
}
