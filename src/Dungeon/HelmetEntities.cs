/*
 * Defines the authored helmet assets. HelmetBase holds what a family of helmets shares: plunder
 * data, gadget data and biped sprites. HelmetData is one variant: it points at a base and adds an
 * origin and an optional boost, and answers every slot query from those, so cost, name and icon
 * change with the boost. HelmetList is a catalog of variants for one slot kind. PlunderList reads
 * it to build its loot tables, and it can also list the variants an inventory lacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon {
public class HelmetBase : ScriptableObject {
    public const string DATA_FOLDER = "Plunders/Helmets";

    [SerializeField]
    private PlunderData m_plunder;

    [SerializeField]
    private GadgetData m_gadget;

    [SerializeField, Header("Biped")]
    private BipedHelmet m_sprites;


    public PlunderData plunder {
        get { return m_plunder; }
    }

    public GadgetData gadget {
        get { return m_gadget; }
    }

    public BipedHelmet sprites {
        get { return m_sprites; }
    }
}


public class HelmetData : ScriptableObject, SlotInterface  {
    public const string RESOURCE_FOLDER = PlunderData.RESOURCE_ROOT + "Helmets";

    [SerializeField]
    private PlunderData.Origin m_origin;

    [SerializeField]
    private HelmetBase m_base;

    [SerializeField]
    private BoostData m_boost;

    public PlunderData plunder {
        get { return m_base.plunder; }
    }

    public GadgetData gadget {
        get { return m_base.gadget; }
    }

    public BoostData boost {
        get { return m_boost; }
    }

    public BipedHelmet sprites {
        get { return m_base.sprites; }
    }

    //
    // SlotInterface
    //

    SlotData.Kind SlotInterface.slot {
        get { return m_base.plunder.slot; }
    }

    string SlotInterface.slotKey {
        // For a HelmetData asset this gives "HelmetData:" plus the asset name. Helmet forwards to
        // this, so folio keys identify the data asset.
        get { return string.Concat(GetType().Name, ":", name); }
    }

    public PlunderData.Origin slotOrigin {
        get { return m_origin; }
    }

    int SlotInterface.slotCost {
        get { return m_base.plunder.GetBoostCost(m_boost); }
    }

    string SlotInterface.slotDisplayName {
        get { return m_base.plunder.GetDisplayName(m_boost); }
    }

    bool SlotInterface.IsSlotAvailable(int level) {
        return true;
    }

    SlotDisplay SlotInterface.GetSlotDisplay(int level) {
        // With no boost, the default UI material and an empty rate are used. With a boost of bonus
        // 2, the rate reads "+2" and the material comes from the boost's aspect animation.
        return new SlotDisplay() {
            icon = m_base.plunder.uiSprite,
            material = m_boost != null ? this.m_boost.aspectAnim.uiMaterial : Master.instance.uiMaterial,
            fill = 1f,
            aspect = null,
            rate = m_boost != null ? "+" + this.m_boost.bonus : string.Empty
        };
    }

    string SlotInterface.GetSlotDetail(int level, Attributes attributes) {
        SlotDetail detail = new SlotDetail(this, m_boost);
        // Detail for the catalog asset itself, so the condition argument is fixed at 100.
        detail.SetGadget(m_base.gadget, m_boost, null, 100);
        detail.SetResistance(m_boost);
        return detail.text;
    }

    List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes) {
        return m_base.gadget.GetBaseValues(m_boost, null);
    }

    //
    // Unity Object
    //

    string SlotInterface.name {
        get { return this.name; }
    }
}


public class HelmetList : ScriptableObject, SlotListInterface {
    public const string RESOURCE_FOLDER = PlunderData.RESOURCE_ROOT + "Helmets";

    [SerializeField]
    private SlotData.Kind m_slot;

    [SerializeField]
    private string m_listName;

    [SerializeField]
    private Sprite m_listIcon;

    [SerializeField]
    private List<HelmetData> m_helmets;

    public SlotData.Kind slot {
        get { return m_slot; }
    }

    public string listName {
        get { return m_listName; }
    }

    public Sprite listIcon {
        get { return m_listIcon; }
    }

    /// <summary>
    /// Returns every listed helmet whose asset name matches no inventory item's slot name. A null
    /// or empty inventory returns the full list, which is how PlunderList.InitializeLists reads it.
    /// </summary>
    public List<SlotInterface> GetListItems(List<Plunder> inventory) {
        var list = new List<SlotInterface>();

        // Only the first inventory item's slot kind is checked. A mismatch logs and returns an
        // empty list.
        if ((inventory != null) && (inventory.Count >0) && (inventory[0].slotInterface.slot != m_slot)) {
            Debug.LogError("HelmetList slot mismatch: " + inventory[0].slotInterface.slot);
            return list;
        }

        foreach (var helmet in m_helmets) {
            bool exists = false;

            if (inventory != null) {
                foreach (var item in inventory) {
                    if (item.slotInterface.name == helmet.name) {
                        exists = true;
                        break;
                    }
                }
            }

            if (!exists) {
                list.Add(helmet);
            }
        }

        return list;
    }

    //
    // Unity Object.
    //

    string SlotListInterface.name {
        get { return this.name; }
    }
}


}
