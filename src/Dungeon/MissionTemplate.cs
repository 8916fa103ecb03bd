/*
 * Builds mission items, either new from index, level, region and arenas, or restored from a save.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;
using FunTileCore;

namespace Dungeon {
public interface MissionTemplate {
  string name { get; }
  MissionItem Create(int index,int level,RegionData region,List<ArenaInterface> arenas);
  MissionItem Load(int index,MissionSave save);
}
}
