/*
 * Loads plunder data, then resolves a Plunder by variant name, data asset or save record.
 */
using QuareVia;
using UnityEngine;

namespace Dungeon {
public interface PlunderFactory {
  void LoadData();
  Plunder GetByName(string variant);
  Plunder GetByData(ScriptableObject data);
  Plunder GetBySave(PlunderSave save);
}
}
