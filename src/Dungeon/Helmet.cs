/*
 * Wraps one HelmetData asset as a usable helmet item. SetupFactory registers a PlunderResource
 * under the Helmet and HelmetData type names. After that, Plunder.GetByName, GetByData and
 * GetBySave all end in Factory, which checks the types and builds the helmet from its data and an
 * optional save. Slot queries mostly forward to the data asset. The detail text is built here
 * instead, so it uses this helmet's inherited condition value rather than the fixed 100 the asset
 * passes.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon {
public class Helmet : Gadget, SlotInterface {

    /// <summary>
    /// Set by SetupFactory. It holds the HelmetData assets keyed by asset name once
    /// Plunder.LoadAllData has run.
    /// </summary>
    private static PlunderResource<Helmet, HelmetData> s_resources;

    private HelmetData m_data;
    /// <summary>
    /// The same object as m_data, typed as SlotInterface. HelmetData implements most slot members
    /// explicitly, so they can only be reached through the interface.
    /// </summary>
    private SlotInterface m_dataSlot;


    //
    // Factory
    //

    public BipedHelmet bipedSprites {
        get { return m_data.sprites; }
    }

    public static void SetupFactory() {
        s_resources = new PlunderResource<Helmet, HelmetData>(Factory, HelmetData.RESOURCE_FOLDER);
        Plunder.AddFactory(typeof(Helmet), typeof(HelmetData), s_resources);
    }

    private static Helmet Factory(ScriptableObject data, PlunderSave save) {
        Helmet helmet = null;
        if (data == null) {
            Debug.LogError("Helmet data missing");
        } else if (data.GetType() != typeof(HelmetData)) {
            Debug.LogError("Helmet data mismatch: " + data.GetType().Name);
        } else if ((save != null) && (save.GetType() != typeof(PlunderSave))) {
            Debug.LogError("Helmet save mismatch: " + save.GetType().Name);
        } else {
            helmet = new Helmet();
            helmet.InitializeHelmet(data as HelmetData, save);
        }
        return helmet;
    }

    private Helmet() {
    }

    private void InitializeHelmet(HelmetData data, PlunderSave save) {
        InitializeGadget(data.name, data.plunder, data.gadget, data.boost, save);
        m_data = data;
        m_dataSlot = m_data;
    }

    public override PlunderSave GetSave() {
        // type and variant match the keys that Plunder.GetBySave and PlunderResource look up, so
        // this save rebuilds the same helmet variant.
        return new PlunderSave() {
            type = GetType().Name,
            variant = m_data.name,
            degrade = degradation
        };
    }

    //
    // SlotInterface
    //

    SlotData.Kind SlotInterface.slot {
        get { return m_dataSlot.slot; }
    }

    string SlotInterface.slotKey {
        get { return m_dataSlot.slotKey; }
    }

    PlunderData.Origin SlotInterface.slotOrigin {
        get { return m_dataSlot.slotOrigin; }
    }

    int SlotInterface.slotCost {
        get { return m_dataSlot.slotCost; }
    }

    string SlotInterface.slotDisplayName {
        get { return m_dataSlot.slotDisplayName; }
    }

    bool SlotInterface.IsSlotAvailable(int level) {
        return m_dataSlot.IsSlotAvailable(level);
    }

    SlotDisplay SlotInterface.GetSlotDisplay(int level) {
        return m_dataSlot.GetSlotDisplay(level);
    }

    string SlotInterface.GetSlotDetail(int level, Attributes attributes) {
        SlotDetail detail = new SlotDetail(this, m_data.boost);
        detail.SetGadget(m_data.gadget, m_data.boost, null, condition);
        detail.SetResistance(m_data.boost);
        return detail.text;
    }

    List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes) {
        return m_dataSlot.GetSlotValues(level, attributes);
    }

    //
    // Plunder
    //

    public override SlotInterface slotInterface {
        get { return this; }
    }

    //
    // Gadget
    //

    protected override int fullGadgetCost {
        get { return ((SlotInterface)this).slotCost; }
    }
}


}
