/*
 * Describes a monster blueprint with display, scarcity, scale, resist, move-chance and species
 * properties. GetEntry supplies an entry and GenerateName a name. Instantiate turns an entry and a
 * name into a MonsterInterface.
 */
using System.Collections.Generic;
using UnityEngine;

using QuareVia;

namespace Dungeon {
public interface MonsterTemplate {
  string name { get; }
  string key { get; }
  MonsterName displayName { get; }
  string description { get; }
  bool scarce { get; }
  float scale { get; }
  IEnumerable<AspectTune> resists { get; }
  int moveChance { get; }
  SpeciesInterface species { get; }
  MonsterEntry GetEntry();
  MonsterName GenerateName();
  MonsterInterface Instantiate(MonsterEntry entry,MonsterName named);
}
}
