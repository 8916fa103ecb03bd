/*
 * Describes an assault with boost data, per-level skill and assault data, an animation query and a
 * completion callback.
 */
using UnityEngine;
using QuareVia;

namespace Dungeon {
public interface AssaultInterface {
  string name { get; }
  BoostData boostData { get; }
  AssaultSkill GetSkillBoost(int level);
  AssaultData GetAssaultData(int level);
  bool GetAnimation(out string animation,out bool showTrail);
  void AssaultComplete();
}
}
