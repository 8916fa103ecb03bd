/*
 * Describes one item that fits a slot, with its kind, key, origin, cost and display name.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon {
public interface SlotInterface {
  string name { get; }
  SlotData.Kind slot { get; }
  string slotKey { get; }
  PlunderData.Origin slotOrigin { get; }
  int slotCost { get; }
  string slotDisplayName { get; }
  /// <summary>
  /// These four members take a level, and the last two also take attributes, so results can differ
  /// per level and per character attributes.
  /// </summary>
  bool IsSlotAvailable(int level);
  SlotDisplay GetSlotDisplay(int level);
  string GetSlotDetail(int level,Attributes attributes);
  List<SlotValueData> GetSlotValues(int level,Attributes attributes);
}
}
