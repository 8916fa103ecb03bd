/*
 * Holds a species record's name, key, display text and description.
 */
using UnityEngine;

namespace Dungeon {
public interface SpeciesInterface {
  string name { get; }
  string key { get; }
  string display { get; }
  string description { get; }
}
}
