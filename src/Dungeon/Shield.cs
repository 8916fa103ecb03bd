/*
 * Wraps a ShieldData asset as an off-hand item that only defends: unlike Secondary it is neither
 * an action nor an assault and keeps no cooldown. The static Factory, registered by SetupFactory
 * with the ShieldData resource folder, is the only way to build one, and it sets the item up
 * through the off-hand initializer. Slot facts are forwarded to the data asset, and the shielding
 * base traits feed both the detail text and GetBaseTraits.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class Shield : OffHand, SlotInterface
    {
        static PlunderResource<Shield, ShieldData> s_resources;

        ShieldData m_data;
        /// <summary>
        /// The data asset viewed as SlotInterface, whose members ShieldData implements mostly
        /// explicitly.
        /// </summary>
        SlotInterface m_dataSlot;

        Shield() { }

        public static void SetupFactory()
        {
            s_resources = new PlunderResource<Shield, ShieldData>(Factory, ShieldData.RESOURCE_FOLDER);
            AddFactory(typeof(Shield), typeof(ShieldData), s_resources);
        }
        static Shield Factory(ScriptableObject data, PlunderSave save)
        {
            Shield result = null;
            // Exact type checks reject subclasses and a null save passes; failures log an error
            // and return null.
            if (data == null)
            {
                Debug.LogError("Shield data missing");
            }
            else if (data.GetType() != typeof(ShieldData))
            {
                Debug.LogError("Shield data mismatch: " + data.GetType().Name);
            }
            else if (save != null && save.GetType() != typeof(PlunderSave))
            {
                Debug.LogError("Shield save mismatch: " + save.GetType().Name);
            }
            else
            {
                result = new Shield();
                result.InitializeShield(data as ShieldData, save);
            }
            return result;
        }
        void InitializeShield(ShieldData data, PlunderSave save)
        {
            InitializeOffHand(data.name, data.plunder, data.gadget, data.boost, save);

            m_data = data;
            m_dataSlot = m_data;
        }

        /// <summary>
        /// Saves only the class name, the data asset name and the degradation.
        /// </summary>
        public override PlunderSave GetSave()
        {
            return new PlunderSave
            {
                type = GetType().Name,
                variant = m_data.name,
                degrade = degradation,
            };
        }

        #region SlotInterface
        SlotData.Kind SlotInterface.slot { get { return m_dataSlot.slot; } }
        string SlotInterface.slotKey { get { return m_dataSlot.slotKey; } }
        PlunderData.Origin SlotInterface.slotOrigin { get { return m_dataSlot.slotOrigin; } }
        int SlotInterface.slotCost { get { return m_dataSlot.slotCost; } }
        string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
        bool SlotInterface.IsSlotAvailable(int level)
        {
            return m_dataSlot.IsSlotAvailable(level);
        }
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            // Passed through unchanged, as there is no cooldown fill to show.
            return m_dataSlot.GetSlotDisplay(level);
        }
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_data.boost);

            // Lists the gadget with the shielding base traits and current condition; there is no
            // attack or damage section.
            detail.SetGadget(m_data.gadget, m_data.boost, m_data.shielding.baseTraits, condition);
            detail.SetResistance(m_data.boost);

            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            return m_dataSlot.GetSlotValues(level, attributes);
        }
        #endregion

        #region Gadget overrides
        public override SlotInterface slotInterface { get { return this; } }
        protected override int fullGadgetCost { get { return ((SlotInterface)this).slotCost; } }
        protected override IEnumerable<TraitTune> GetBaseTraits()
        {
            // Base traits come from the gadget data combined with the shielding's base traits.
            return m_data.gadget.GetBaseTraits(m_data.shielding.baseTraits);
        }
        public override BipedWeapon bipedSprites { get { return m_data.sprites; } }
        #endregion
    }
}
