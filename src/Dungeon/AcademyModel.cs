/*
 * Makes the academy map gated. Graduation and induction scenes are picked on load and switch the
 * theme music. A dungeon's star count becomes -1 while an earlier dungeon has no star, and that
 * turns its load into the finish-lessons screen. Navigation waits on the diploma, and map loads
 * wait on the unlock check.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	// The academy's map: a dungeon opens once the dungeons before it have a star, the finished academy hands out
	// the diploma, the finished hero quest plays the induction, and the way out needs the diploma and the unlock.
	public class AcademyModel : RegionModel
	{
		public override AudioClip themeClip
		{
			get
			{
				// Graduation is checked first, so it wins if both scenes were flagged.
				if(RegionScene.ShowingGraduation())
				{
					return Master.instance.graduationTheme;
				}
				if(RegionScene.ShowingInduction())
				{
					return Master.instance.endGameTheme;
				}
				return base.themeClip;
			}
		}
		public override void Initialize(Transform parent, RegionData region, string startJunction, List<QuestItem> questItems)
		{
			bool hasDiploma;
			bool isHero;
			// Only one scene is flagged per load. Induction is considered only when the academy
			// save is not complete, or is complete with the diploma already held.
			if(Master.instance.IsAcademySaveComplete(out hasDiploma) && !hasDiploma)
			{
				RegionScene.ShowGraduation();
			}
			else if(Master.instance.IsHeroSaveComplete(out isHero) && !isHero)
			{
				RegionScene.ShowInduction();
			}
			base.Initialize(parent, region, startJunction, questItems);
		}
		protected override int GetDungeonStars(DungeonModel dungeon)
		{
			List<ArenaInterface> arenas = GetArenas();
			// Walks the arenas in their list order up to this dungeon. If the dungeon is not in
			// the list, every arena is checked. With arenas A (dungeon, 1 star), B (not a dungeon)
			// and C (dungeon, 0 stars), a dungeon after C gets -1, while C itself gets its base
			// stars.
			for(int index = 0; index < arenas.Count && arenas[index] != (ArenaInterface)dungeon.dungeon; index++)
			{
				if(arenas[index].kind == RegionData.Kind.DUNGEON && Master.instance.GetDungeonStars(arenas[index].name) < 1)
				{
					return -1;
				}
			}
			return base.GetDungeonStars(dungeon);
		}
		protected override void OnLoadDungeon(int stars, DungeonData dungeon)
		{
			// A negative count shows the finish-lessons screen instead of loading the dungeon.
			if(stars < 0)
			{
				RegionScene.ShowFinishLessons();
				return;
			}
			base.OnLoadDungeon(stars, dungeon);
		}
		protected override BoolActive GetNavigationActive(NavigateModel navigation)
		{
			bool hasDiploma;
			// The navigation argument is not used; every navigation point shares the one diploma
			// state.
			return (Master.instance.IsAcademySaveComplete(out hasDiploma) && hasDiploma) ? BoolActive.ACTIVE : BoolActive.INACTIVE;
		}
		protected override void OnLoadMap(RegionData regionData, string junctionName)
		{
			// When the unlock check returns false, nothing loads.
			if(RegionScene.CheckAppUnlock())
			{
				base.OnLoadMap(regionData, junctionName);
			}
		}
	}
}
