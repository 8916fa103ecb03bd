/*
 * Holds one door setting that Unity serializes from private fields, exposing a minimum level and
 * open and closed sprites as read-only properties.
 */
namespace Dungeon
{
	using UnityEngine;

	[System.Serializable]
	public class DungeonDoors
	{
		[SerializeField]
		private int m_levelMin;
		[SerializeField]
		private Sprite m_openSprite;
		[SerializeField]
		private Sprite m_closedSprite;

		public DungeonDoors()
		{
		}

		public int levelMin { get { return m_levelMin; } }
		public Sprite openSprite { get { return m_openSprite; } }
		public Sprite closedSprite { get { return m_closedSprite; } }
	}
}
