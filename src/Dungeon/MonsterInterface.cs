/*
 * Describes a live monster: display text, animation model, step delay and audio, and accessors for
 * traits, melees and drop. Release is part of the interface.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon {
public interface MonsterInterface {
  string name { get; }
  string displayName { get; }
  string displaySpecies { get; }
  string description { get; }
  AnimationModel model { get; }
  float stepDelay { get; }
  AudioClip stepAudio { get; }
  Attributes GetTraits();
  List<Melee> GetMelees();
  Plunder GetDrop();
  void Release();
}
}
