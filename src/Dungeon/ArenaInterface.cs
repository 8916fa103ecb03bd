/*
 * Describes a playable arena. It has identity and display text, a level range and region, and tile
 * loading into a manager and camera. It also places monsters and plays ambient sound.
 */
using System.Collections.Generic;
using UnityEngine;
using FunSound;
using FunTileCore;

namespace Dungeon {
public interface ArenaInterface {
  string name { get; }
  string key { get; } // Unique short name
  string display { get; } // Display text: Level #
  bool enableLOS { get; }
  RegionData region { get; } // Containing region database
  int levelMin { get; }
  int levelMax { get; }
  RegionData.Kind kind { get; }
  void LoadTileStack(TileManager tileManager,Camera camera);
  /// <summary>
  /// The location and overflow lists are passed by ref, so an implementation may replace the
  /// caller's list objects, not just fill them.
  /// </summary>
  void PopulateHorde(Player player,ref List<RoleLocation> locations,ref List<MonsterEntry> overflow);
  void PlayAmbient(SoundSource source);
}
}
