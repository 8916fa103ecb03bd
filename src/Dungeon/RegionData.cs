/*
 * Region settings asset that holds the map display name, the map model and the encounter tuning,
 * plus a static registry of the arenas from all regions. BuildArenaList must run before GetArena
 * or GetArenas. It fills a keyed dictionary and an ordered list from each region's map model.
 * GetEncounterLevel moves a base level down or up by one using the easy and hard percentages.
 */
using UnityEngine;
using System.Collections.Generic;
using FunTileCore;

namespace Dungeon
{
	public class RegionData : ScriptableObject
	{
		public const string DATA_FOLDER = "Maps";
		
		public enum Kind
		{
			DUNGEON = 0,
			ROAD = 1,
			FOREST = 2,
			MOUNTAIN = 3,
			SWAMP = 4,
		}
		
		[HeaderAttribute("Region")]
		[SerializeField] private string m_displayName; // Shown on map
		[SerializeField] private RegionModel m_mapModel = null;
		[SerializeField] private int m_encounterPct; // % of road events that are encounters
		[SerializeField] private int m_encounterLevelMin; // min monster encounter level
		[SerializeField] private int m_encounterEasyPct; // % of being one level easier
		[SerializeField] private int m_encounterHardPct; // % of being one level harder
		
		public string displayName { get { return m_displayName; } }
		public RegionModel mapModel { get { return m_mapModel; } }
		public int encounterPct { get { return m_encounterPct; } }
		public int levelMin { get { return m_encounterLevelMin; } }
		/// <summary>
		/// Fixed at 10 for every region and not serialized.
		/// </summary>
		public int levelMax { get { return 10; } }
		
		private static Dictionary<string, ArenaInterface> s_arenasByKey = new Dictionary<string, ArenaInterface>();
		private static List<ArenaInterface> s_arenas = new List<ArenaInterface>();
		
		/// <summary>
		/// A second call logs an error and returns without adding anything, so the registry is
		/// filled at most once per run. Null regions or null models are logged and skipped.
		/// Dictionary.Add throws if an arena key repeats.
		/// </summary>
		public static void BuildArenaList(List<RegionData> regions)
		{
			if(s_arenasByKey.Count > 0)
			{
				Debug.LogError("Arena list already built");
				return;
			}
			
			if(regions == null || regions.Count < 1)
			{
				Debug.LogError("Arena list regions missing");
				return;
			}
			
			for(int i = 0; i < regions.Count; i++)
			{
				RegionData region = regions[i];
				
				if(region != null)
				{
					if(region.m_mapModel != null)
					{
						List<ArenaInterface> arenas = region.m_mapModel.GetArenas();
						for(int j = 0; j < arenas.Count; j++)
						{
							ArenaInterface arena = arenas[j];
							s_arenasByKey.Add(arena.key, arena);
							s_arenas.Add(arena);
						}
					}
					else
					{
						Debug.LogError("Arena list region model missing at index: "+i);
					}
				}
				else
				{
					Debug.LogError("Arena list region missing at index: "+i);
				}
			}
			
			if(s_arenasByKey.Count < 1)
			{
				Debug.LogError("Arena list empty");
			}
		}
		
		public static ArenaInterface GetArena(string key)
		{
			if(s_arenasByKey.ContainsKey(key))
			{
				return s_arenasByKey[key];
			}
			Debug.LogError("Arena key invalid: "+key);
			return null;
		}
		
		/// <summary>
		/// Returns a new list on each call, so a caller can change it without changing the
		/// registry's order.
		/// </summary>
		public static List<ArenaInterface> GetArenas()
		{
			List<ArenaInterface> arenas = new List<ArenaInterface>();
			
			for(int i = 0; i < s_arenas.Count; i++)
			{
				ArenaInterface arena = s_arenas[i];
				arenas.Add(arena);
			}
			
			return arenas;
		}
		
		/// <summary>
		/// rand runs from 0 to 99. With easy 20 and hard 10, rand 0-19 gives level-1, 90-99 gives
		/// level+1 and anything else leaves the level unchanged. If the two percentages add up to
		/// more than 100, easy wins the overlap. The result never falls below m_encounterLevelMin.
		/// </summary>
		public int GetEncounterLevel(int level)
		{
			int rand = Random.Range(0, 100);
			if(rand < m_encounterEasyPct)
			{
				level -= 1;
			}
			else if(rand >= (100 - m_encounterHardPct))
			{
				level += 1;
			}
			return Mathf.Max(level, m_encounterLevelMin);
		}
	}
}
