/*
 * Builds the potion refill offers for the player's current potion. Each offer is a Potion rebuilt
 * from the inventory potion's save data and sized to a number of uses: one fills to the game's
 * maximum, and fixed top-ups of 10, 5 and 1 are added only where they fit under that maximum. The
 * constructor runs Refresh straight away, and Refresh rebuilds the list from scratch, so it can be
 * called again after the inventory changes. Callers read the refills property, because
 * GetListItems only logs an error.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class RefillList : SlotListInterface
    {
        /// <summary>
        /// One refill offer: the potion it would add and its cost. Both are fixed at construction.
        /// </summary>
        public class Entry
        {
            private Plunder m_plunder;
            private int m_cost;

            public Entry(Plunder plunder, int cost)
            {
                m_plunder = plunder;
                m_cost = cost;
            }

            public Plunder plunder
            {
                get { return m_plunder; }
            }

            public int cost
            {
                get { return m_cost; }
            }
        }

        private Sprite m_icon;
        private List<Entry> m_refills = new List<Entry>();

        public RefillList(Sprite icon, Player player)
        {
            m_icon = icon;

            Refresh(player);
        }        

        public string name { get { return "RefillList"; } }

        public SlotData.Kind slot
        {
            get { return SlotData.Kind.NONE; }
        }

        public string listName
        {
            get { return "Refill"; }
        }

        public Sprite listIcon
        {
            get { return m_icon; }
        }

        public List<SlotInterface> GetListItems(List<Plunder> inventory)
        {
            Debug.LogError("Refill GetListItems use unexpected");
            return new List<SlotInterface>();
        }

        public List<Entry> refills
        {
            get { return m_refills; }
        }

        public void Refresh(Player player)
        {
            m_refills.Clear();

            Potion inventoryPotion = player.inventory.potion;
            int maxPotions = Master.instance.maximumPotions;
            // Nothing is offered at or above the maximum. A fixed top-up is added only when fewer
            // than its size is missing (strict less-than), so it never duplicates the full refill.
            // With a maximum of 20 and 3 uses there are four offers: 17, 10, 5 and 1. With 12 uses
            // there are three: 8, 5 and 1. With 19 uses there is only the single full refill of 1.
            if (inventoryPotion.uses < maxPotions)
            {
                AddPotion(inventoryPotion, maxPotions - inventoryPotion.uses);
                if (inventoryPotion.uses < maxPotions - 10)
                {
                    AddPotion(inventoryPotion, 10);
                }
                if (inventoryPotion.uses < maxPotions - 5)
                {
                    AddPotion(inventoryPotion, 5);
                }
                if (inventoryPotion.uses < maxPotions - 1)
                {
                    AddPotion(inventoryPotion, 1);
                }
            }            
        }

        private void AddPotion(Potion potion, int uses)
        {
            // The rebuilt potion starts with the inventory potion's own use count.
            Potion add = Plunder.GetBySave(potion.GetSave()) as Potion;
            // Adds the difference between the requested count and the rebuilt count, so the offer
            // stands for `uses` uses rather than the current total. The difference is negative
            // when the request is below the current count, as with a top-up of 5 against 12 held.
            add.Add(uses - add.uses);
            // Entries from this list always carry a cost of 0.
            m_refills.Add(new Entry(add, 0));
        }
    }
}
