/*
 * Asset for one armor variant. It pairs a shared ArmorBase with an optional boost and an origin,
 * and answers slot queries about that variant. Cost and display name come from the base's plunder
 * data adjusted by the boost. Values come from the base gadget. The variant is always reported as
 * available, and its detail text assumes full condition.
 */
using QuareVia;
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class ArmorData : ScriptableObject, SlotInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Armors";

        [SerializeField]
        private PlunderData.Origin m_origin;

        [SerializeField]
        private ArmorBase m_base = null;

        [SerializeField]
        private BoostData m_boost = null;

        public PlunderData plunder { get { return m_base.plunder; } }
        public GadgetData gadget { get { return m_base.gadget; } }
        public BoostData boost { get { return m_boost; } }

        public BipedArmor sprites { get { return m_base.sprites; } }

        #region Slot
        SlotData.Kind SlotInterface.slot { get { return m_base.plunder.slot; } }
        /// <summary>
        /// The key is the class name plus the asset name, so an asset named "Leather" gives
        /// "ArmorData:Leather".
        /// </summary>
        string SlotInterface.slotKey { get { return GetType().Name + ":" + name; } }
        /// <summary>
        /// Unlike the other slot members, this one is public and implicit, so it can be read
        /// without casting to SlotInterface.
        /// </summary>
        public PlunderData.Origin slotOrigin { get { return m_origin; } }
        int SlotInterface.slotCost { get { return m_base.plunder.GetBoostCost(m_boost); } }
        string SlotInterface.slotDisplayName { get { return m_base.plunder.GetDisplayName(m_boost); } }
        bool SlotInterface.IsSlotAvailable(int level) { return true; }
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            SlotDisplay display = new SlotDisplay();
            display.icon = m_base.plunder.uiSprite;
            // Without a boost, the display falls back to the master UI material and an empty rate.
            // With a boost whose bonus is 2, the rate reads "+2".
            display.material = (m_boost != null) ? m_boost.aspectAnim.uiMaterial : Master.instance.uiMaterial;
            display.fill = 1.0f;
            display.aspect = null;
            display.rate = (m_boost != null) ? "+" + m_boost.bonus : string.Empty;
            return display;
        }
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_boost);
            // Passes 100 as the condition because an asset has no wear; Armor passes its own
            // condition here instead.
            detail.SetGadget(m_base.gadget, m_boost, null, 100);
            detail.SetResistance(m_boost);
            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes) { return m_base.gadget.GetBaseValues(m_boost, null); }
        string SlotInterface.name { get { return name; } }
        #endregion
    }
}
