/*
 * Holds an editor-assigned catalog of secondary and shield data assets for one slot kind. Through
 * GetListItems it offers each catalog entry that the given inventory does not already hold.
 * Secondaries come before shields, each group in catalog order, and an entry counts as held when
 * an inventory item's name matches it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class OffHandList : ScriptableObject, SlotListInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/OffHands";

        /// <summary>
        /// Slot kind this list serves; GetListItems refuses an inventory whose first item reports a
        /// different kind.
        /// </summary>
        [SerializeField]
        SlotData.Kind m_slot;

        [SerializeField]
        string m_listName;

        [SerializeField]
        Sprite m_listIcon;

        [SerializeField]
        List<SecondaryData> m_secondaries;

        [SerializeField]
        List<ShieldData> m_shields;

        #region SlotListInterface
        public SlotData.Kind slot { get { return m_slot; } }
        public string listName { get { return m_listName; } }
        public Sprite listIcon { get { return m_listIcon; } }
        public List<SlotInterface> GetListItems(List<Plunder> inventory)
        {
            List<SlotInterface> result = new List<SlotInterface>();

            // Only the first inventory item is checked, so the inventory is taken to hold a single
            // slot kind; on a mismatch the caller gets an empty list rather than a partial one.
            if(inventory != null && inventory.Count > 0 && inventory[0].slotInterface.slot != m_slot)
            {
                Debug.LogError("OffHandList slot mismatch: " + inventory[0].slotInterface.slot);
                return result;
            }

            // For example, secondaries A and B, shield C and an inventory holding an item named B
            // give A, C; a null or empty inventory returns every catalog entry, and duplicate
            // catalog entries are each tested and added separately.
            foreach (SecondaryData secondary in m_secondaries)
            {
                bool present = false;
                if (inventory != null)
                {
                    foreach (Plunder plunder in inventory)
                    {
                        if(plunder.slotInterface.name == secondary.name)
                        {
                            present = true;
                            break;
                        }
                    }
                }
                if(present == false)
                {
                    result.Add(secondary);
                }
            }

            foreach (ShieldData shield in m_shields)
            {
                bool present = false;
                if (inventory != null)
                {
                    foreach (Plunder plunder in inventory)
                    {
                        if (plunder.slotInterface.name == shield.name)
                        {
                            present = true;
                            break;
                        }
                    }
                }
                if (present == false)
                {
                    result.Add(shield);
                }
            }

            return result;
        }
        string SlotListInterface.name { get { return name; } }
        #endregion
    }
}
