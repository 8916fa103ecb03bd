/*
 * Pairs a ShieldBase with an optional boost to form one shield variant and presents it as a
 * SlotInterface, reading most values through the base. Shield instances forward their fixed slot
 * facts to it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class ShieldData : ScriptableObject, SlotInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/OffHands/Shields";

        [SerializeField]
        ShieldBase m_base;

        [SerializeField]
        BoostData m_boost;

        public PlunderData plunder { get { return m_base.plunder; } }
        public GadgetData gadget { get { return m_base.gadget; } }
        public ShieldingData shielding { get { return m_base.shielding; } }
        public BoostData boost { get { return m_boost; } }
        public BipedWeapon sprites { get { return m_base.sprites; } }

        #region SlotInterface
        SlotData.Kind SlotInterface.slot { get { return m_base.plunder.slot; } }
        string SlotInterface.slotKey { get { return GetType().Name + ":" + name; } }
        /// <summary>
        /// Every shield asset reports COMMON origin.
        /// </summary>
        public PlunderData.Origin slotOrigin { get { return PlunderData.Origin.COMMON; } }
        int SlotInterface.slotCost { get { return m_base.plunder.GetBoostCost(m_boost); } }
        string SlotInterface.slotDisplayName { get { return m_base.plunder.GetDisplayName(m_boost); } }
        bool SlotInterface.IsSlotAvailable(int level) { return true; }
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            // No aspect badge is shown for shields; the rate is "+bonus" with a boost, for example
            // "+1" for bonus 1, and empty without one.
            return new SlotDisplay { icon = m_base.plunder.uiSprite,
                material = (m_boost != null) ? m_boost.aspectAnim.uiMaterial : Master.instance.uiMaterial,
                fill = 1f,
                aspect = null,
                rate = (m_boost != null) ? "+" + m_boost.bonus : string.Empty };
        }
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_boost);

            // Fixed condition of 100, where Shield passes its live condition.
            detail.SetGadget(m_base.gadget, m_boost, m_base.shielding.baseTraits, 100);
            detail.SetResistance(m_boost);

            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            // Values come from the gadget's base values with the boost and the shielding traits,
            // not from any damage data.
            return m_base.gadget.GetBaseValues(m_boost, m_base.shielding.baseTraits);
        }
        string SlotInterface.name { get { return name; } }
        #endregion
    }
}
