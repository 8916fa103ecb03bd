/*
 * Builds the store's Sell tab from the player's inventory. Refresh clears the list and gathers the
 * sellable items of each slot kind with their cash-out gold. When there are at least two, it puts
 * a SellAll entry in front whose value is derived from their sum. StoreScene reads the entries
 * through items and acts on a SellAll choice by selling every listed plunder.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;
using FunSound;

namespace Dungeon
{
    /// <summary>
    /// A slot-like row that stands for selling everything in the list at once. It carries only an
    /// icon, material and precomputed value; it has no slot kind and no stat values.
    /// </summary>
    public class SellAll : SlotInterface
    {
        Sprite m_sprite;
        Material m_material;
        int m_value;

        public SellAll(Sprite sprite, int value)
        {
            m_sprite = sprite;
            m_material = Master.instance.uiMaterial;
            m_value = value;
        }

        public string name { get { return "SeeAll"; } }
        public SlotData.Kind slot { get { return SlotData.Kind.NONE; } }
        string SlotInterface.slotKey { get { return string.Empty; } }
        PlunderData.Origin SlotInterface.slotOrigin { get { return PlunderData.Origin.COMMON; } }
        /// <summary>
        /// The value passed in by SellList.Refresh; StoreScene treats it as the row's price.
        /// </summary>
        public int slotCost { get { return m_value; } }
        public string slotDisplayName { get { return "All Unequiped"; } }

        /// <summary>
        /// The row is offered at any player level.
        /// </summary>
        bool SlotInterface.IsSlotAvailable(int level) { return true; }

        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            SlotDisplay display = new SlotDisplay();

            display.icon = m_sprite;
            display.material = m_material;
            display.fill = 1f;
            display.aspect = null;
            display.rate = string.Empty;

            return display;
        }

        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(slotDisplayName);

            detail.SetText("Total Value", string.Format("{0:n0}", m_value));
            detail.SetSection(string.Empty);
            detail.SetParagraph("Sell all unequiped items.", Color.white);

            return detail.text;
        }

        /// <summary>
        /// An empty list, so the detail view shows no stat lines for this row.
        /// </summary>
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            return new List<SlotValueData>();
        }
    }

    public class SellList : SlotListInterface
    {
        Sprite m_icon;
        /// <summary>
        /// Rebuilt in place by each Refresh; the same list object is handed out through items.
        /// </summary>
        List<Entry> m_items = new List<Entry>();

        /// <summary>
        /// One sellable row: the item and the gold computed for it when the list was last
        /// refreshed.
        /// </summary>
        public class Entry
        {
            SlotInterface m_slot;
            int m_value;

            public Entry(SlotInterface slot, int value)
            {
                m_slot = slot;
                m_value = value;
            }

            public SlotInterface slot { get { return m_slot; } }
            public int value { get { return m_value; } }
        }

        /// <summary>
        /// The list is filled at once, so items is ready as soon as construction returns.
        /// </summary>
        public SellList(Sprite icon, Player player, Sprite sellAllSprite)
        {
            m_icon = icon;
            Refresh(player, sellAllSprite);
        }

        public string name { get { return "SellList"; } }
        public SlotData.Kind slot { get { return SlotData.Kind.NONE; } }


        public string listName { get { return "Sell"; } }
        public UnityEngine.Sprite listIcon { get { return m_icon; } }

        /// <summary>
        /// The store builds this tab from items instead, and SetList handles the sell list before
        /// it would reach this method. A call here only logs an error and returns an empty list.
        /// </summary>
        public List<SlotInterface> GetListItems(List<Plunder> inventory)
        {
            Debug.LogError("Sell GetListItems use unexpected");

            return new List<SlotInterface>();
        }

        public List<Entry> items { get { return m_items; } }

        /// <summary>
        /// Must run again after every sale or purchase, because entries keep values and items from
        /// the moment they were built.
        /// </summary>
        public void Refresh(Player player, Sprite sellAllSprite)
        {
            m_items.Clear();

            AddGadgets(player, SlotData.Kind.HELMET, 1);
            AddGadgets(player, SlotData.Kind.ARMOR, 1);
            AddGadgets(player, SlotData.Kind.BOOT, 1);
            AddGadgets(player, SlotData.Kind.PRIMARY, 1);
            AddGadgets(player, SlotData.Kind.OFF_HAND, 1);
            AddGadgets(player, SlotData.Kind.RING, 1);
            AddGadgets(player, SlotData.Kind.SCROLL, 0);

            // The bulk entry only appears when at least two items can be sold.
            if (m_items.Count > 1)
            {
                int total = 0;

                for (int i = 0; i < m_items.Count; i++)
                {
                    total += m_items[i].value;
                }

                int sellValue = (100 * total) / 25;

                // Inserted at index 0 so the bulk row is first and becomes the default selection.
                m_items.Insert(0, new Entry(new SellAll(sellAllSprite, sellValue), sellValue));
            }
        }

        /// <summary>
        /// Lists the player's choices of one slot kind from index minimum onward, each paired with
        /// the gold that Treasure.CashOutGold gives for it.
        /// </summary>
        void AddGadgets(Player player, SlotData.Kind slot, int minimum)
        {
            List<Plunder> gadgets = player.inventory.GetSlotChoices(slot);

            // With minimum 1 the first choice of each kind is never offered. Scrolls use 0, so
            // every scroll is listed.
            for (int i = minimum; i < gadgets.Count; i++)
            {
                Plunder plunder = gadgets[i];
                int value = Treasure.CashOutGold(plunder.slotInterface);

                m_items.Add(new Entry(plunder.slotInterface, value));
            }
        }
    }
}
