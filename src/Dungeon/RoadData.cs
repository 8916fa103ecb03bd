/*
 * Road arena asset. It loads its RoadLevel tile stack into the tile manager, spawns a random
 * encounter scaled by region, and plays an ambient clip. Most arena properties are read from
 * m_region and m_levelData, so both must be assigned before levelMin, levelMax or kind is read.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;
using FunTileCore;
using FunSound;

namespace Dungeon
{
	public class RoadData : ScriptableObject, ArenaInterface
	{
		public const string DATA_FOLDER = "Maps/Roads";
		
		[SerializeField] private RegionData m_region = null;
		[SerializeField] private RoadLevel m_levelData = null;
		[SerializeField] private AudioClip m_ambientClip = null;
		
		public ArenaInterface arena { get { return this; } }
		
		/// <summary>
		/// Type name plus asset name, such as "RoadData:" followed by the asset name.
		/// RegionData.BuildArenaList uses this as the arena registry key.
		/// </summary>
		string ArenaInterface.key { get { return GetType().Name+":"+name; } }
		string ArenaInterface.display { get { return m_region != null ? m_region.displayName : string.Empty; } }
		bool ArenaInterface.enableLOS { get { return false; } }
		RegionData ArenaInterface.region { get { return m_region; } }
		int ArenaInterface.levelMin { get { return m_region.levelMin; } }
		int ArenaInterface.levelMax { get { return m_region.levelMax; } }
		RegionData.Kind ArenaInterface.kind { get { return m_levelData.kind; } }
		
		public void ValidateRegion(RegionData region)
		{
			if(region != m_region)
			{
				Debug.LogError("Road region mismatch: "+name);
			}
		}
		
		void ArenaInterface.LoadTileStack(TileManager tileManager, Camera camera)
		{
			tileManager.InitializeLevel(m_levelData.tileStack, 1f, new Camera[]{camera}, MapLayer.LEVEL, MapLayer.BLOB);
			tileManager.tileLayer.Initialize();
		}
		
		/// <summary>
		/// Plunder is reset to a new empty list first. Monsters spawn only when no mission is
		/// active. Their level starts at the player's level and is adjusted by GameScene's arena
		/// region, not by m_region. If that region is null, the player's level is used unchanged.
		/// </summary>
		void ArenaInterface.PopulateHorde(Player player, ref List<RoleLocation> locations, ref List<MonsterEntry> overflow)
		{
			List<ScriptableObject> plunder = new List<ScriptableObject>();
			Stash.SetPlunder(plunder);
			
			if(!GameScene.instance.missionActive)
			{
				RoleMonster.GetLocations(Monster.Role.MONSTER, locations);
				
				int level = player.level;
				RegionData region = GameScene.instance.arenaRegion;
				if(region != null)
				{
					level = region.GetEncounterLevel(level);
				}
				else
				{
					Debug.LogError("Road populate region missing");
				}
				
				MonsterList.PopulateEncounter(level, locations);
			}
		}
		
		void ArenaInterface.PlayAmbient(SoundSource source)
		{
			if(source != null && m_ambientClip != null)
			{
				source.Play(m_ambientClip, 1f);
			}
		}
		
		string ArenaInterface.name { get { return name; } }
	}
}
