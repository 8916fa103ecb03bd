/*
 * Collects the repair offers for the player's equipment. It checks the helmet, armor, boot,
 * primary and off-hand slot choices and keeps degradable gadgets that have degradation and a
 * positive repair cost. When more than one offer results, a RepairAll entry priced at their sum is
 * placed first. The constructor runs Refresh immediately, and Refresh rebuilds from scratch, so it
 * can run again after repairs. Callers read repairs, because GetListItems only logs an error.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class RepairList : SlotListInterface
    {
        /// <summary>
        /// One repair offer: the item's slot interface, its condition when the list was built, and
        /// its repair cost. The combined entry uses a condition of -1.
        /// </summary>
        public class Entry
        {
            private SlotInterface m_slot;
            private int m_condition;
            private int m_cost;

            public Entry(SlotInterface slot, int condition, int cost)
            {
                m_slot = slot;
                m_condition = condition;
                m_cost = cost;
            }

            public SlotInterface slot
            {
                get { return m_slot; }
            }

            public int condition
            {
                get { return m_condition; }
            }

            public int cost
            {
                get { return m_cost; }
            }
        }

        private Sprite m_icon;
        private List<Entry> m_repairs = new List<Entry>();

        public RepairList(Sprite icon, Player player, Sprite repairAllSprite)
        {
            m_icon = icon;

            Refresh(player, repairAllSprite);
        }

        public string name { get { return "RepairList"; } }

        public SlotData.Kind slot
        {
            get { return SlotData.Kind.NONE; }
        }

        public string listName
        {
            get { return "Repair"; }
        }

        public Sprite listIcon
        {
            get { return m_icon; }
        }

        public List<SlotInterface> GetListItems(List<Plunder> inventory)
        {
            Debug.LogError("Repair GetListItems use unexpected");
            return new List<SlotInterface>();
        }

        public List<Entry> repairs
        {
            get { return m_repairs; }
        }

        public void Refresh(Player player, Sprite repairAllSprite)
        {
            // Clearing first keeps a repeated Refresh from duplicating entries or stacking a
            // second combined entry.
            m_repairs.Clear();

            // The slot order here fixes the order of the individual offers.
            AddGadgets(player, SlotData.Kind.HELMET);
            AddGadgets(player, SlotData.Kind.ARMOR);
            AddGadgets(player, SlotData.Kind.BOOT);
            AddGadgets(player, SlotData.Kind.PRIMARY);
            AddGadgets(player, SlotData.Kind.OFF_HAND);

            // A single damaged item gets no combined entry. For example, costs of 40 and 60 give a
            // combined entry of 100, for three entries in total.
            if (m_repairs.Count > 1)
            {
                int repairAllCost = 0;
                for (int i = 0; i < m_repairs.Count; ++i)
                {
                    repairAllCost += m_repairs[i].cost;
                }

                // Inserted at index 0 after the sum is taken, so it is always first and never
                // counted in its own total.
                m_repairs.Insert(0, new Entry(new RepairAll(repairAllSprite, repairAllCost), -1, repairAllCost));
            }
        }

        private void AddGadgets(Player player, SlotData.Kind slot)
        {
            // Uses the items the inventory offers for this slot kind; non-gadgets among them are
            // ignored.
            List<Plunder> plunders = player.inventory.GetSlotChoices(slot);
            foreach (Plunder plunder in plunders)
            {
                if (plunder is Gadget)
                {
                    Gadget g = plunder as Gadget;
                    // All three conditions are required, so an undamaged item or one with a zero
                    // repair cost is never listed.
                    if (g.canDegrade && (g.degradation > 0) && (g.repairCost > 0))
                    {
                        m_repairs.Add(new Entry(g.slotInterface, g.condition, g.repairCost));
                    }
                }
            }
        }
    }
}
