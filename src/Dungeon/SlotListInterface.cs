/*
 * Describes a slot category with name, kind and icon that builds its slot items from a given
 * plunder inventory.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon {
public interface SlotListInterface {
  string name { get; }
  SlotData.Kind slot { get; }
  string listName { get; }
  Sprite listIcon { get; }
  List<SlotInterface> GetListItems(List<Plunder> inventory);
}
}
