/*
 * Asset that pairs a region kind with the tile stack a road arena loads.
 */
using UnityEngine;
using FunTileCore;

namespace Dungeon
{
	public class RoadLevel : ScriptableObject
	{
		[SerializeField] private RegionData.Kind m_kind;
		[SerializeField] private TileStack m_tileStack = null;
		
		public RegionData.Kind kind { get { return m_kind; } }
		public TileStack tileStack { get { return m_tileStack; } }
	}
}
