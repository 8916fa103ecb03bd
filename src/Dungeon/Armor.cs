/*
 * Builds runtime armor items from ArmorData assets and lets them act as equipment slots.
 * SetupFactory has to run first: it wraps Factory in a PlunderResource over the armor resource
 * folder and registers it with Plunder under the Armor and ArmorData types. Factory checks the
 * asset and save types, and InitializeArmor passes the asset's name, plunder, gadget and boost to
 * the gadget base before keeping the asset. Most slot queries go straight to the asset's own
 * SlotInterface implementation. The detail text is rebuilt here so that it uses this instance's
 * condition.
 */
using QuareVia;
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class Armor : Gadget, SlotInterface
    {
        /// <summary>
        /// Shared loader that SetupFactory creates; it stays null until SetupFactory runs.
        /// </summary>
        private static PlunderResource<Armor, ArmorData> s_resources;

        private ArmorData m_data;
        /// <summary>
        /// The same object as m_data, held as SlotInterface because ArmorData implements those
        /// members explicitly and they can only be reached through the interface.
        /// </summary>
        private SlotInterface m_dataSlot;

        private Armor() :
            base()
        {
            // do nothing
        }

        public BipedArmor bipedSprites { get { return m_data.sprites; } }

        public static void SetupFactory()
        {
            s_resources = new PlunderResource<Armor, ArmorData>(Factory, ArmorData.RESOURCE_FOLDER);
            Plunder.AddFactory(typeof(Armor), typeof(ArmorData), s_resources);
        }

        /// <summary>
        /// Logs and returns null when data is null, when data is not exactly ArmorData (GetType
        /// equality also rejects subclasses), or when a non-null save has a derived type. A null
        /// save is accepted.
        /// </summary>
        private static Armor Factory(ScriptableObject data, PlunderSave save)
        {
            Armor armor = null;
            if (data == null)
            {
                Debug.LogError("Armor data missing");
            }
            else if (data.GetType() != typeof(ArmorData))
            {
                Debug.LogError("Armor data mismatch: " + data.GetType().Name);
            }
            else if (save != null && save.GetType() != typeof(PlunderSave))
            {
                Debug.LogError("Armor save mismatch: " + save.GetType().Name);
            }
            else
            {
                armor = new Armor();
                armor.InitializeArmor(data as ArmorData, save);
            }
            return armor;
        }

        private void InitializeArmor(ArmorData data, PlunderSave save)
        {
            InitializeGadget(data.name, data.plunder, data.gadget, data.boost, save);
            m_data = data;
            // Every forwarding slot member below dereferences m_dataSlot, so it must be set
            // together with m_data.
            m_dataSlot = m_data;
        }

        /// <summary>
        /// type is the runtime class name ("Armor"), variant is the data asset's name, and degrade
        /// carries the current degradation.
        /// </summary>
        public override PlunderSave GetSave()
        {
            PlunderSave save = new PlunderSave();
            save.type = GetType().Name;
            save.variant = m_data.name;
            save.degrade = degradation;
            return save;
        }

        #region Slot
        SlotData.Kind SlotInterface.slot { get { return m_dataSlot.slot; } }
        string SlotInterface.slotKey { get { return m_dataSlot.slotKey; } }
        PlunderData.Origin SlotInterface.slotOrigin { get { return m_dataSlot.slotOrigin; } }
        int SlotInterface.slotCost { get { return m_dataSlot.slotCost; } }
        string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
        bool SlotInterface.IsSlotAvailable(int level) { return m_dataSlot.IsSlotAvailable(level); }
        SlotDisplay SlotInterface.GetSlotDisplay(int level) { return m_dataSlot.GetSlotDisplay(level); }
        /// <summary>
        /// Uses the instance's condition where ArmorData passes a fixed 100, so a worn armor's
        /// detail shows its wear. The level and attributes arguments are not used.
        /// </summary>
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_data.boost);
            detail.SetGadget(m_data.gadget, m_data.boost, null, condition);
            detail.SetResistance(m_data.boost);
            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes) { return m_dataSlot.GetSlotValues(level, attributes); }

        public override SlotInterface slotInterface { get { return this; } }

        /// <summary>
        /// The full cost follows the slot chain down to the data asset's plunder boost cost.
        /// </summary>
        protected override int fullGadgetCost { get { return ((SlotInterface)this).slotCost; } }

        #endregion
    }
}
