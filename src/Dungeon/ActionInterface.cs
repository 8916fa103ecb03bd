/*
 * Declares an action a character can use on a target piece. It covers availability checks,
 * per-level display and the result of using it.
 */
using System;
using UnityEngine;
using QuareVia;

namespace Dungeon {
public interface ActionInterface {
  string name { get; }
  bool selfAction { get; }
  SlotDisplay GetActionDisplay(int level);
  /// <summary>
  /// Roll and damage data are out parameters, so every implementation must assign both, even when
  /// returning false.
  /// </summary>
  bool ActionAvailable(Character actor,Attributes actorStats,Piece target,Attributes targetStats,out AssaultRollData rollData,out AssaultDamageData damageData);
  Piece.Action UseAction(Character actor,Piece target);
}

}
