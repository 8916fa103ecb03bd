/*
 * Runs a region map. It sets up every junction under the default junction, marks where the player
 * stands, and walks the player along a path before loading a map or an arena. Clicks on a road,
 * dungeon or navigation junction arrive through OnLoadRoad, OnLoadDungeon or OnLoadMap, which find
 * a path from m_here and fill m_pathStack. Update then takes one step per delay and may stop early
 * on a random road encounter. After one more delay it loads whatever the final step holds. New
 * clicks are ignored while steps remain.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	public class RegionModel : MonoBehaviour
	{
		/// <summary>
		/// Seconds between moves onto successive steps, and also between the final step and the
		/// load.
		/// </summary>
		private const float PATH_STEP_DELAY = 0.5f;
		[SerializeField]
		private DungeonView m_dungeonPrefab;
		[SerializeField]
		private RoadView m_roadPrefab;
		[SerializeField]
		private NavigateView m_navigatePrefab;
		[SerializeField]
		private QuestGemsModel m_questGems;
		[SerializeField]
		private JunctionModel m_defaultJunction;
		[SerializeField]
		private AudioClip m_themeClip;
		private RegionData m_region;
		private List<JunctionModel> m_junctions = new List<JunctionModel>();
		private JunctionModel m_here;
		/// <summary>
		/// Remaining steps in travel order, with the next junction on top. A non-empty stack means
		/// a walk is in progress.
		/// </summary>
		private Stack<JunctionStep> m_pathStack = new Stack<JunctionStep>();
		/// <summary>
		/// The step the walk stopped on, which waits for its load once the delay runs out.
		/// </summary>
		private JunctionStep m_pathLast;
		private float m_pathDelay;
		public JunctionModel here
		{
			get { return m_here; }
		}
		public virtual AudioClip themeClip
		{
			get { return m_themeClip; }
		}
		public virtual void Initialize(Transform parent, RegionData region, string startJunction, List<QuestItem> questItems)
		{
			m_region = region;
			RectTransform rectTransform = GetComponent<RectTransform>();
			rectTransform.SetParent(parent);
			rectTransform.anchoredPosition = Vector2.zero;
			rectTransform.sizeDelta = Vector2.zero;
			rectTransform.localRotation = Quaternion.identity;
			rectTransform.localScale = Vector3.one;
			// The list is rebuilt from the default junction plus whatever its AddChildren appends,
			// so its content follows the junction hierarchy.
			m_junctions.Clear();
			if(m_defaultJunction != null)
			{
				m_junctions.Add(m_defaultJunction);
				m_defaultJunction.AddChildren(m_junctions);
			}
			else
			{
				Debug.LogError("Region has no default junction: " + name);
			}
			// Each junction is set up by its concrete type, with the matching view prefab and
			// click callback. Any other type is only logged.
			for(int index = 0; index < m_junctions.Count; index++)
			{
				if(m_junctions[index] is RoadModel)
				{
					RoadModel junction = m_junctions[index] as RoadModel;
					junction.Initialize(region, m_roadPrefab, OnLoadRoad);
				}
				else if(m_junctions[index] is DungeonModel)
				{
					DungeonModel junction = m_junctions[index] as DungeonModel;
					int stars = GetDungeonStars(junction);
					junction.Initialize(region, m_dungeonPrefab, stars, OnLoadDungeon);
				}
				else if(m_junctions[index] is NavigateModel)
				{
					NavigateModel junction = m_junctions[index] as NavigateModel;
					BoolActive isActive = GetNavigationActive(junction);
					junction.Initialize(isActive, m_navigatePrefab, OnLoadMap);
				}
				else
				{
					Debug.LogError("Region junction invalid: " + name + ":" + ((m_junctions[index] != null) ? m_junctions[index].name : "null"));
				}
			}
			// An empty or unknown start name falls back to the default junction.
			SetHere(FindJunction(startJunction));
			if(m_questGems != null)
			{
				m_questGems.Initialize(questItems);
			}
			Master.instance.PlayTheme(themeClip);
		}
		public void RefreshJunctionViews()
		{
			for(int index = 0; index < m_junctions.Count; index++)
			{
				JunctionModel junction = m_junctions[index];
				junction.Refresh();
			}
		}
		/// <summary>
		/// Collects roads and dungeons from a fresh walk of the junction tree, so it does not
		/// depend on m_junctions having been filled. Navigation junctions add nothing.
		/// </summary>
		public List<ArenaInterface> GetArenas()
		{
			List<ArenaInterface> arenas = new List<ArenaInterface>();
			if(m_defaultJunction != null)
			{
				List<JunctionModel> junctions = new List<JunctionModel>();
				junctions.Add(m_defaultJunction);
				m_defaultJunction.AddChildren(junctions);
				for(int index = 0; index < junctions.Count; index++)
				{
					JunctionModel junction = junctions[index];
					if(junction is RoadModel)
					{
						arenas.Add((junction as RoadModel).road);
					}
					else if(junction is DungeonModel)
					{
						arenas.Add((junction as DungeonModel).dungeon);
					}
				}
			}
			else
			{
				Debug.LogError("Region has no default junction: " + name);
			}
			return arenas;
		}
		/// <summary>
		/// Overridable. The base reads the stored star count for this dungeon's location.
		/// </summary>
		protected virtual int GetDungeonStars(DungeonModel dungeon)
		{
			return Master.instance.GetDungeonStars(dungeon.dungeonLocation);
		}
		protected virtual void OnLoadDungeon(int stars, DungeonData dungeon)
		{
			if(m_pathStack.Count > 0)
			{
				return;
			}
			if(dungeon != null)
			{
				JunctionModel junction = FindJunction(dungeon);
				PathList path = null;
				if(junction != null)
				{
					path = FindPathTo(junction);
				}
				// No steps means that no path was found or the player already stands there, so the
				// dungeon loads at once.
				if(!BuildPathStack(path))
				{
					LoadArena(dungeon);
				}
			}
		}
		/// <summary>
		/// Overridable. The base leaves every navigation junction active.
		/// </summary>
		protected virtual BoolActive GetNavigationActive(NavigateModel navigation)
		{
			return BoolActive.ACTIVE;
		}
		protected virtual void OnLoadMap(RegionData regionData, string junctionName)
		{
			if(m_pathStack.Count > 0)
			{
				return;
			}
			if(regionData != null)
			{
				JunctionModel junction = FindJunction(regionData);
				PathList path = null;
				if(junction != null)
				{
					path = FindPathTo(junction);
				}
				if(!BuildPathStack(path))
				{
					LoadMap(regionData, junctionName);
				}
			}
		}
		private void Update()
		{
			if(m_pathStack.Count > 0 || m_pathLast != null)
			{
				m_pathDelay -= Time.deltaTime;
				if(m_pathDelay <= 0)
				{
					if(m_pathStack.Count > 0)
					{
						JunctionStep step = m_pathStack.Pop();
						SetHere(step.junction);
						// Random.Range(0, 100) yields 0 to 99, so an encounterPct of 25 stops a
						// road step on 25 of 100 draws. The debug switch sets the threshold to 0,
						// which never stops the walk.
						int rngThreshhold = m_region.encounterPct;
						if(DebugSettingModel.disableEncounters)
						{
							rngThreshhold = 0;
						}
						// Reaching the last step, or hitting an encounter, ends the walk here. The
						// rest of the path is dropped and this step becomes the one to load.
						if(m_pathStack.Count < 1 || (step.junction is RoadModel && Random.Range(0, 100) < rngThreshhold))
						{
							m_pathStack.Clear();
							m_pathLast = step;
						}
						m_pathDelay = PATH_STEP_DELAY;
					}
					else
					{
						// Loads what the stopping junction holds, so an encounter on a road
						// mid-path opens that road's arena rather than the destination.
						if(m_pathLast.junction is NavigateModel)
						{
							NavigateModel junction = m_pathLast.junction as NavigateModel;
							LoadMap(junction.region, junction.junction);
						}
						else if(m_pathLast.junction is DungeonModel)
						{
							LoadArena((m_pathLast.junction as DungeonModel).dungeon);
						}
						else if(m_pathLast.junction is RoadModel)
						{
							LoadArena((m_pathLast.junction as RoadModel).road);
						}
						else
						{
							Debug.LogError("Final path step not navigation or dungeon: " + m_pathLast.junction.name);
						}
						m_pathLast = null;
					}
				}
			}
		}
		/// <summary>
		/// Same flow as OnLoadDungeon, except the road's junction is found by name.
		/// </summary>
		private void OnLoadRoad(string junctionName, RoadData road)
		{
			if(m_pathStack.Count > 0)
			{
				return;
			}
			JunctionModel junction = FindJunction(junctionName);
			PathList path = null;
			if(junction != null)
			{
				path = FindPathTo(junction);
			}
			if(!BuildPathStack(path))
			{
				LoadArena(road);
			}
		}
		/// <summary>
		/// A null or empty name returns the default junction silently. A name with no match is
		/// logged and also returns the default.
		/// </summary>
		private JunctionModel FindJunction(string junctionName)
		{
			JunctionModel junction = null;
			if(!string.IsNullOrEmpty(junctionName))
			{
				for(int index = 0; index < m_junctions.Count; index++)
				{
					if(m_junctions[index].name == junctionName)
					{
						junction = m_junctions[index];
						break;
					}
				}
				if(junction == null)
				{
					Debug.LogError("Junction name not found: " + junctionName);
					junction = m_defaultJunction;
				}
			}
			else
			{
				junction = m_defaultJunction;
			}
			return junction;
		}
		private JunctionModel FindJunction(RegionData region)
		{
			for(int index = 0; index < m_junctions.Count; index++)
			{
				JunctionModel junction = m_junctions[index];
				if(junction is NavigateModel && (junction as NavigateModel).region == region)
				{
					return junction;
				}
			}
			Debug.LogError("Junction region not found: " + region.name);
			return null;
		}
		private JunctionModel FindJunction(DungeonData dungeon)
		{
			for(int index = 0; index < m_junctions.Count; index++)
			{
				JunctionModel junction = m_junctions[index];
				if(junction is DungeonModel && (junction as DungeonModel).dungeon == dungeon)
				{
					return junction;
				}
			}
			Debug.LogError("Junction dungeon not found: " + dungeon.name);
			return null;
		}
		private PathList FindPathTo(JunctionModel destination)
		{
			// A null result makes BuildPathStack report no steps, so callers load directly.
			if(m_here == null || destination == null)
			{
				return null;
			}
			PathStep start = new JunctionStep(m_here, null, 0f);
			PathStep finish = new JunctionStep(destination, null, 0f);
			PathData data = new PathData(start, finish, null, 0f, PathData.Vision.FOV_360);
			return PathList.FindPath(data);
		}
		private void SetHere(JunctionModel junction)
		{
			// Null falls back to the default junction. The old junction is cleared before the new
			// one is marked, and nothing changes if the junction is already here.
			if(junction == null)
			{
				junction = m_defaultJunction;
			}
			if(m_here != junction)
			{
				if(m_here != null)
				{
					m_here.SetHere(false);
				}
				m_here = junction;
				if(m_here != null)
				{
					m_here.SetHere(true);
				}
			}
		}
		private bool BuildPathStack(PathList path)
		{
			m_pathStack.Clear();
			if(path != null)
			{
				// Walks back from the last step and pushes each step, so the step right after
				// m_here ends on top. For here -> A -> B, B is pushed, then A, and pops yield A
				// then B. m_here itself is skipped.
				for(JunctionStep step = path.lastStep as JunctionStep; step != null; step = step.previous as JunctionStep)
				{
					if(step.junction != m_here)
					{
						m_pathStack.Push(step);
					}
				}
			}
			return m_pathStack.Count > 0;
		}
		private void LoadMap(RegionData region, string junction)
		{
			if(region != null)
			{
				RegionScene.InitializeRegion(region, junction);
			}
		}
		private void LoadArena(ArenaInterface arena)
		{
			if(arena != null)
			{
				// NOTE: we're going to assume m_here has been initialized, if not, determine an appropriate default here
				RegionScene.SetLoadRegion(m_region, m_here.name);
				// The region and current junction are stored as the return point and written to
				// the save before the game scene is pushed.
				Master.instance.SetLastMapSave(m_region, m_here.name);
				Master.instance.WriteGameSave();
				GameScene.SetArena(arena);
				InterfaceStack.PushScene(Master.instance.gameScene);
			}
			else
			{
				Debug.LogError("Arena load data missing");
			}
		}
	}
}
