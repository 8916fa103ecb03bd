/*
 * Tracks one run of an NPC mission. Populate asks the template to place the target and keeps the
 * resulting piece. Destroying exactly that piece completes the mission with the completion-view
 * reward. After the base class has paid the reward, UpdateFulfilled finishes the NPC's action and
 * notifies the scene. UpdateSave removes the mission from Master once it has been saved, completed
 * and rewarded.
 */
using System.Collections.Generic;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class MissionNpcTracker : MissionTracker
    {
        // RUNTIME

        private MissionNpcItem m_npc;

        private Piece m_target;

        //-----
        // INTERFACE
        //-----

        public MissionNpcTracker(MissionNpcItem mission) {
            m_npc = mission;
            InitialzeTracker(m_npc);
        }

        public override void Populate(List<RoleLocation> locations, List<MonsterEntry> overflow)
        {
            // Population is allowed once per tracker.
            if (m_populated) {
                Debug.LogError("Mission NPC population repeated: " + m_npc.mission.name);
                return;
            }

            m_npc.mission.Populate(locations, overflow, m_npc.targetName, out m_target);
            if (m_target == null) {
                Debug.LogError("Mission NPC target missing: " + m_npc.mission.name);
            }

            m_populated = true;
        }

        public override bool UpdateCompletion(Player player, Piece destroyed)
        {
            if (!completed) {
                // Pieces are compared by reference, and the check runs only until completion.
                if (destroyed == m_target) {
                    Reward reward = m_npc.GetReward(player.vocationData, MissionData.View.COMPLETED);
                    HandleCompletion(player, reward);
                }
            }

            return completed;
        }

        public override bool UpdateFulfilled()
        {
            if (base.UpdateFulfilled()) {
                // Runs only when the base checks pass, meaning completed, rewarded and not yet
                // fulfilled.
                if (m_target != null && m_target is Npc) {
                    (m_target as Npc).CompleteUsedAction();
                } else {
                    Debug.LogError("Mission NPC fulfilled without target: " + m_npc.mission.name);
                }
                GameScene.instance.NpcFulfilled(GameScene.Tracked.MISSION);
                return true;
            }
            return false;
        }

        public override bool UpdateSave(out bool removed)
        {
            removed = false;
            // Returns true with removed set only on the first save of a completed, rewarded
            // mission; every other case returns false.
            if (HandleSave()) {
                if (completed && rewarded) {
                    Master.instance.RemoveMission(m_npc);
                    removed = true;
                    return true;
                } else if (completed) {
                    Debug.LogError("Mission NPC completed without reward: " + m_npc.mission.name);
                }
            }
            return false;
        }
    }
}
