/*
 * Runs the lifecycle of one mission run and refuses steps that are out of order or repeated.
 * HandleCompletion stores a non-null reward and grants its experience, which is what makes
 * completed true. UpdateReward then delivers the plunder once, UpdateFulfilled marks fulfillment
 * once after the reward, and HandleSave allows a single save. Subclasses call InitialzeTracker in
 * their constructor and implement population, completion and saving.
 */
using System.Collections.Generic;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public abstract class MissionTracker
    {
        // RUNTIME

        protected bool m_populated;

        private MissionItem m_item;

        private Reward m_reward;
        private bool m_rewarded;
        private bool m_fulfilled;

        private bool m_saved;

        //-----
        // INTERFACE
        //-----

        protected MissionTracker() {}

        /// <summary>
        /// Completion is derived from the stored reward, with no separate flag.
        /// </summary>
        public bool completed { get { return m_reward != null; } }
        public Reward reward { get { return m_reward; } }
        public bool rewarded { get { return m_rewarded; } }

        public bool saved { get { return m_saved; } }

        protected void InitialzeTracker(MissionItem item)
        {
            m_item = item;

            m_populated = false;

            m_reward = null;
            m_rewarded = false;
            m_fulfilled = false;

            m_saved = false;
        }

        public abstract void Populate(List<RoleLocation> locations, List<MonsterEntry> overflow);

        public abstract bool UpdateCompletion(Player player, Piece destroyed);

        public void UpdateReward(Player player)
        {
            if (!completed) {
                Debug.LogError("Mission reward before completion: " + m_item.template.name);
                return;
            } else if (rewarded) {
                Debug.LogError("Mission reward repeated: " + m_item.template.name);
                return;
            }

            if (m_reward.plunder != null) {
                // The plunder is added with auto-sell disabled, and the scene is then asked to
                // refresh it.
                player.inventory.AddDrop(Inventory.AutoSell.DISABLED, m_reward.plunder, null);
                GameScene.instance.RefreshPlunder(m_reward.plunder);
            } else {
                Debug.LogError("Mission reward plunder missing: " + m_item.template.name);
            }

            // Set even when the plunder is missing, so fulfillment can still proceed.
            m_rewarded = true;
        }

        public virtual bool UpdateFulfilled()
        {
            if (!completed) {
                Debug.LogError("Mission fulfill before completion: " + m_item.template.name);
                return false;
            } else if (!rewarded) {
                Debug.LogError("Mission fulfill before reward: " + m_item.template.name);
                return false;
            } else if (m_fulfilled) {
                Debug.LogError("Mission fulfill repeated: " + m_item.template.name);
                return false;
            }

            m_fulfilled = true;
            return true;
        }

        public abstract bool UpdateSave(out bool removed);

        /// <summary>
        /// A null reward leaves the tracker incomplete. Each call with a reward grants experience
        /// again, so callers guard with !completed.
        /// </summary>
        protected void HandleCompletion(Player player, Reward reward)
        {
            if (reward != null) {
                m_reward = reward;
                player.AddExperience(m_reward.experience);
            } else {
                Debug.LogError("Mission reward missing: " + m_item.template.name);
            }
        }

        /// <summary>
        /// Returns true only on the first call; later calls log and return false.
        /// </summary>
        protected bool HandleSave()
        {
            if (saved) {
                Debug.LogError("Mission save repeated: " + m_item.template.name);
                return false;
            }

            m_saved = true;
            return true;
        }
    }
}
