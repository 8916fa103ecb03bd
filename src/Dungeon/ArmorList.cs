/*
 * Asset that lists the armor variants offered for one slot kind, together with a list name and
 * icon. GetListItems returns the variants that the given inventory does not already hold, matching
 * each one by name against the inventory items' slot names.
 */
using QuareVia;
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class ArmorList : ScriptableObject, SlotListInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Armors";

        [SerializeField]
        private SlotData.Kind m_slot;

        [SerializeField]
        private string m_listName;

        [SerializeField]
        private Sprite m_listIcon = null;

        [SerializeField]
        private List<ArmorData> m_armors = null;

        public SlotData.Kind slot { get { return m_slot; } }
        public string listName { get { return m_listName; } }
        public Sprite listIcon { get { return m_listIcon; } }

        public List<SlotInterface> GetListItems(List<Plunder> inventory)
        {
            List<SlotInterface> items = new List<SlotInterface>();

            // Only the first inventory item's slot is compared with m_slot. On a mismatch it logs
            // and returns an empty list. A null or empty inventory skips the check.
            if (inventory != null && inventory.Count > 0 && inventory[0].slotInterface.slot != m_slot)
            {
                Debug.LogError("ArmorList slot mismatch: " + inventory[0].slotInterface.slot);
                return items;
            }

            // m_armors has to be assigned in the asset, because it is enumerated without a null
            // check.
            foreach (ArmorData data in m_armors)
            {
                bool dataInInventory = false;
                if (inventory != null)
                {
                    foreach (Plunder plunder in inventory)
                    {            
                        // Example: if any inventory item's slot name is "Leather", the "Leather"
                        // variant is left out and all other variants are kept. Holding several
                        // copies changes nothing.
                        if (plunder.slotInterface.name == data.name)
                        {
                            dataInInventory = true;
                            break;
                        }
                    }
                }
                if (!dataInInventory)
                    items.Add(data);
            }

            return items;
        }

        #region SlotListInterface
        string SlotListInterface.name { get { return name; } }
        #endregion
    }
}
