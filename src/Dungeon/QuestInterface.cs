/*
 * Describes a quest with title, level, arena, prerequisite quests, tracker, population and reward
 * lookup.
 */
using System.Collections.Generic;
using FunTileCore;

namespace Dungeon {
public interface QuestInterface {
  string name { get; }
  string title { get; }
  int level { get; }
  ArenaInterface arena { get; }
  List<QuestInterface> GetPrerequisites();
  QuestTracker GetTracker(QuestNode node);
  /// <summary>
  /// The language requires every implementation to assign primary before returning.
  /// </summary>
  int Populate(List<RoleLocation> locations,List<MonsterEntry> overflow,out Piece primary);
  Reward GetReward(VocationData vocation,QuestData.View view);
}
}
