/*
 * Holds an editor-assigned list of PrimaryData assets for one slot kind. Through GetListItems it
 * returns, in list order, those whose names no item in the given inventory shares.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class PrimaryList : ScriptableObject, SlotListInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Primaries";

        [SerializeField]
        SlotData.Kind m_slot;

        [SerializeField]
        string m_listName;

        [SerializeField]
        Sprite m_listIcon;

        [SerializeField]
        List<PrimaryData> m_primaries;

        #region SlotListInterface
        public SlotData.Kind slot { get { return m_slot; } }
        public string listName { get { return m_listName; } }
        public Sprite listIcon { get { return m_listIcon; } }
        public List<SlotInterface> GetListItems(List<Plunder> inventory)
        {
            List<SlotInterface> result = new List<SlotInterface>();


            // Only the first inventory item's slot is checked; a mismatch logs an error and yields
            // an empty list.
            if (inventory != null && inventory.Count > 0 && inventory[0].slotInterface.slot != m_slot)
            {
                Debug.LogError("PrimaryList slot mismatch: " + inventory[0].slotInterface.slot);
                return result;
            }

            // With entries Sword and Axe and an inventory holding an item named Axe, the result is
            // Sword alone; a null or empty inventory returns every entry.
            foreach (PrimaryData primary in m_primaries)
            {
                bool present = false;
                if (inventory != null)
                {
                    foreach(Plunder plunder in inventory)
                    {
                        if(plunder.slotInterface.name == primary.name)
                        {
                            present = true;
                            break;
                        }
                    }
                }
                if(present == false)
                {
                    result.Add(primary);
                }
            }
            return result;
        }
        string SlotListInterface.name { get { return name; } }
        #endregion
    }
}
