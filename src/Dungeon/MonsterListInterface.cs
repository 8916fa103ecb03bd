/*
 * Names a source that hands out its monster entries as a list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon {
public interface MonsterListInterface {
  string name { get; }
  List<MonsterEntry> GetListItems();
}
}
