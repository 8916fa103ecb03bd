/*
 * Stands for repairing every damaged piece of equipment in one purchase, as a shop slot. It has a
 * fixed icon, the UI material from Master and a total cost supplied by its creator. It reports
 * slot kind NONE, an empty key and COMMON origin. It is always available, contributes no slot
 * values, and its detail text shows the cost plus one fixed line. RepairList inserts it at the
 * front of its entries.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class RepairAll : SlotInterface
    {
        private Sprite m_sprite;
        private Material m_material;
        private int m_cost;

        public RepairAll(Sprite sprite, int cost)
        {
            m_sprite = sprite;
            // Taken from Master when the slot is built, not when it is displayed.
            m_material = Master.instance.uiMaterial;
            m_cost = cost;
        }

        public string name { get { return "RepairAll"; } }

        public SlotData.Kind slot
        {
            get { return SlotData.Kind.NONE; }
        }

        string SlotInterface.slotKey
        {
            get { return string.Empty; }
        }

        PlunderData.Origin SlotInterface.slotOrigin
        {
            get { return PlunderData.Origin.COMMON; }
        }

        public int slotCost
        {
            get { return m_cost; }
        }

        public string slotDisplayName
        {
            get { return "All Equipment"; }
        }

        bool SlotInterface.IsSlotAvailable(int level)
        {
            return true;
        }

        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            // A full fill with no aspect or rate text, so only the icon is drawn in the slot.
            return new SlotDisplay()
            {
                icon = m_sprite,
                material = m_material,
                fill = 1f,
                aspect = null,
                rate = string.Empty
            };
        }

        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(slotDisplayName);
            // The "n0" format adds group separators and no decimals, so 12345 becomes "12,345"
            // under an English culture.
            detail.SetText("Total Cost", string.Format("{0:n0}", m_cost));
            detail.SetSection(string.Empty);
            detail.SetParagraph("Repair all equipment below 100% condition.", Color.white);
            return detail.text;
        }

        /// <summary>
        /// Always an empty list, since one combined repair has no per-level values.
        /// </summary>
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            return new List<SlotValueData>();
        }
    }
}
