/*
 * Holds one equipment asset per biped slot, each paired with a flag that keeps templates from
 * replacing it. SetSlot is the single way gear is replaced; SkinModel, TuneTraits, AddMelees and
 * AddDrops all read the slots and skip empty ones. Because this is a struct, callers copy it and
 * pass it by ref to change it, as BipedData and BipedInstance do. The off-hand slot can hold
 * either secondary or shield data, so each reader checks its type first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Biped reference slots for equipment.
  /// </summary>
  [System.Serializable]
  public struct BipedSlots
  {
    /// <summary>
    /// The fixed flags are checked by BipedTemplateSlots.ApplySlots; SetSlot does not look at them.
    /// </summary>
    [SerializeField]
    private bool m_helmetFixed;

    [SerializeField]
    private HelmetData m_helmet;

    [SerializeField]
    private bool m_armorFixed;

    [SerializeField]
    private ArmorData m_armor;

    [SerializeField]
    private bool m_bootFixed;

    [SerializeField]
    private BootData m_boot;

    [SerializeField]
    private bool m_primaryFixed;

    [SerializeField]
    private PrimaryData m_primary;

    [SerializeField]
    private bool m_offHandFixed;

    /// <summary>
    /// Typed as ScriptableObject because it holds either SecondaryData or ShieldData.
    /// </summary>
    [SerializeField]
    private ScriptableObject m_offHand;

    /// Helmet kept, not replaced by template.
    public bool helmetFixed
    {
      get
      {
        return m_helmetFixed;
      }
    }

    /// Helmet slot data.
    public HelmetData helmet
    {
      get
      {
        return m_helmet;
      }
    }

    /// Armor kept, not replaced by template.
    public bool armorFixed
    {
      get
      {
        return m_armorFixed;
      }
    }

    /// Armor slot data.
    public ArmorData armor
    {
      get
      {
        return m_armor;
      }
    }

    /// Boot kept, not replaced by template.
    public bool bootFixed
    {
      get
      {
        return m_bootFixed;
      }
    }

    /// Boot slot data.
    public BootData boot
    {
      get
      {
        return m_boot;
      }
    }

    /// Primary kept, not replaced by template.
    public bool primaryFixed
    {
      get
      {
        return m_primaryFixed;
      }
    }

    /// Primary equipment.
    public PrimaryData primary
    {
      get
      {
        return m_primary;
      }
    }

    /// Off hand kept, not replaced by template.
    public bool offHandFixed
    {
      get
      {
        return m_offHandFixed;
      }
    }

    /// Off hand equipment, secondary or shield.
    public ScriptableObject offHand
    {
      get
      {
        return m_offHand;
      }
    }

    /// <summary>
    /// Each case checks the asset's type against the slot kind; a wrong type or null leaves the
    /// slot unchanged and logs an error naming the monster. Being a struct method, it changes only
    /// the instance it is called on, so callers must hold that instance in a variable or ref
    /// parameter.
    /// </summary>
    public void SetSlot( SlotData.Kind slot, ScriptableObject data, string name )
    {
      switch ( slot )
      {
        case SlotData.Kind.HELMET:
        {
          if ( data is HelmetData )
          {
            m_helmet = data as HelmetData;
          }
          else
          {
            Debug.LogError( "BipedSlot helmet missing: " + name );
          }
          break;
        }
        case SlotData.Kind.ARMOR:
        {
          if ( data is ArmorData )
          {
            m_armor = data as ArmorData;
          }
          else
          {
            Debug.LogError( "BipedSlot armor missing: " + name );
          }
          break;
        }
        case SlotData.Kind.BOOT:
        {
          if ( data is BootData )
          {
            m_boot = data as BootData;
          }
          else
          {
            Debug.LogError( "BipedSlot boot missing: " + name );
          }
          break;
        }
        case SlotData.Kind.PRIMARY:
        {
          if ( data is PrimaryData )
          {
            m_primary = data as PrimaryData;
          }
          else
          {
            Debug.LogError( "BipedSlot primary missing: " + name );
          }
          break;
        }
        case SlotData.Kind.OFF_HAND:
        {
          // Both secondary weapons and shields are accepted for the off hand.
          if ( data is SecondaryData )
          {
            m_offHand = data as SecondaryData;
          }
          else if ( data is ShieldData )
          {
            m_offHand = data as ShieldData;
          }
          else
          {
            Debug.LogError( "BipedSlot off hand missing: " + name );
          }
          break;
        }
        default:
        {
          Debug.LogError( "BipedSlot invalid slot: " + slot );
          break;
        }
      }
    }

    /// <summary>
    /// Empty slots add nothing to the model. Armor is always applied with the MALE sex. Helmet,
    /// armor and boots take their overlay from the overrides, while weapons take their gadget's
    /// aspect data instead.
    /// </summary>
    public void SkinModel( BipedModel model, ref BipedSlotOverrides overrides, string name )
    {
      if ( m_helmet != null )
      {
        model.SetHelmet( m_helmet.sprites, m_helmet.boost, overrides.helmetOverlay );
      }

      if ( m_armor != null )
      {
        model.SetArmor( m_armor.sprites, BipedModel.Sex.MALE, m_armor.boost, overrides.armorOverlay );
      }

      if ( m_boot != null )
      {
        model.SetBoot( m_boot.sprites, m_boot.boost, overrides.bootOverlay );
      }

      if ( m_primary != null )
      {
        model.SetPrimaryWeapon( m_primary.sprites, m_primary.boost, m_primary.gadget.aspectData );
      }

      if ( m_offHand is SecondaryData )
      {
        SecondaryData offHand = m_offHand as SecondaryData;
        model.SetOffHandWeapon( offHand.sprites, offHand.boost, offHand.gadget.aspectData );
      }
      else if ( m_offHand is ShieldData )
      {
        ShieldData offHand = m_offHand as ShieldData;
        model.SetOffHandWeapon( offHand.sprites, offHand.boost, offHand.gadget.aspectData );
      }
      else if ( m_offHand != null )
      {
        Debug.LogError( "BipedSlots " + name + " secondary invalid" );
      }
    }

    /// <summary>
    /// Each equipped item's gadget adds its traits, together with the item's boost, into the
    /// attributes passed in; shields count here even though they add no melee.
    /// </summary>
    public void TuneTraits( Attributes attributes )
    {
      if ( m_helmet != null )
      {
        m_helmet.gadget.AccumulateTraits( attributes, m_helmet.boost );
      }

      if ( m_armor != null )
      {
        m_armor.gadget.AccumulateTraits( attributes, m_armor.boost );
      }

      if ( m_boot != null )
      {
        m_boot.gadget.AccumulateTraits( attributes, m_boot.boost );
      }

      if ( m_primary != null )
      {
        m_primary.gadget.AccumulateTraits( attributes, m_primary.boost );
      }

      if ( m_offHand is SecondaryData )
      {
        SecondaryData offHand = m_offHand as SecondaryData;
        offHand.gadget.AccumulateTraits( attributes, offHand.boost );
      }
      else if ( m_offHand is ShieldData )
      {
        ShieldData offHand = m_offHand as ShieldData;
        offHand.gadget.AccumulateTraits( attributes, offHand.boost );
      }
    }

    /// <summary>
    /// Only the primary and a secondary off hand produce melees; a shield adds none. A null result
    /// from Melee.Create is logged and skipped.
    /// </summary>
    public void AddMelees( List<Melee> melees, string name )
    {
      if ( m_primary != null )
      {
        Melee melee = Melee.Create( m_primary );
        if ( melee != null )
        {
          melees.Add( melee );
        }
        else
        {
          Debug.LogError( "BipedSlots " + name + " primary melee missing" );
        }
      }

      if ( m_offHand is SecondaryData )
      {
        SecondaryData offHand = m_offHand as SecondaryData;
        Melee melee = Melee.Create( offHand );
        if ( melee != null )
        {
          melees.Add( melee );
        }
        else
        {
          Debug.LogError( "BipedSlots " + name + " secondary melee missing" );
        }
      }
    }

    /// <summary>
    /// Only items whose slot origin passes PlunderData.ValidDrop become drop candidates; at most
    /// one off-hand item is added.
    /// </summary>
    public void AddDrops( List<ScriptableObject> drops )
    {
      if ( m_helmet != null && PlunderData.ValidDrop( m_helmet.slotOrigin ) )
      {
        drops.Add( m_helmet );
      }

      if ( m_armor != null && PlunderData.ValidDrop( m_armor.slotOrigin ) )
      {
        drops.Add( m_armor );
      }

      if ( m_boot != null && PlunderData.ValidDrop( m_boot.slotOrigin ) )
      {
        drops.Add( m_boot );
      }

      if ( m_primary != null && PlunderData.ValidDrop( m_primary.slotOrigin ) )
      {
        drops.Add( m_primary );
      }

      if ( m_offHand is SecondaryData && PlunderData.ValidDrop( ( m_offHand as SecondaryData ).slotOrigin ) )
      {
        drops.Add( m_offHand );
      }
      else if ( m_offHand is ShieldData && PlunderData.ValidDrop( ( m_offHand as ShieldData ).slotOrigin ) )
      {
        drops.Add( m_offHand );
      }
    }
  }
}
