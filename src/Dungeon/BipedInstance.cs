/*
 * A live biped monster built from a MonsterEntry and its BipedData. The constructor clones the
 * species model, copies the asset's slots, lets the template fill them with the RANDOM rule, skins
 * the model, and only then computes traits and melees, so gear picks affect both. The instance
 * owns its model copy until Release destroys it. GetDrop chooses one reward from gold and
 * droppable gear.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Biped monster instance.
  /// </summary>
  public class BipedInstance : MonsterInterface
  {
    private MonsterEntry m_entry;
    private BipedData m_data;
    private BipedModel m_model;

    private MonsterName m_displayName;
    private string m_description;

    private BipedSlots m_slots;
    private Attributes m_attributes;
    private List<Melee> m_melees;

    public BipedInstance( MonsterEntry entry, MonsterName named, BipedData data )
    {
      m_entry = entry;
      m_data = data;
      m_model = data.biped.InstantiateModel();
      m_model.SetLayer( Monster.MONSTER_MEDIUM_LAYER );
      // A null name falls back to the template's display name.
      m_displayName = named == null ? m_data.template.displayName : named;
      m_description = m_data.template.description;

      // The struct copy keeps the random picks below from altering the shared asset.
      m_slots = m_data.slots;
      BipedSlotOverrides overrides = m_data.biped.overrides;
      m_data.templateTune.ApplySlots( BipedTemplate.Apply.RANDOM, ref m_slots, ref overrides );
      // Skinning uses the overrides as returned by ApplySlots, after the template had its chance
      // to change them.
      m_slots.SkinModel( m_model, ref overrides, name );

      // Traits and melees are recomputed here from the instance's own slots rather than taken from
      // the stored entry.
      m_attributes = m_data.GetTraits();
      m_melees = m_data.GetMelees();

      m_slots.TuneTraits( m_attributes );
      m_slots.AddMelees( m_melees, name );

      // A biped without any melee is logged but still built.
      if ( m_melees.Count < 1 )
      {
        Debug.LogError( "BipedInstance " + name + " has no melee attacks" );
      }
    }

    /// Monster data name for reference.
    public string name
    {
      get
      {
        return m_data.name;
      }
    }

    string MonsterInterface.displayName
    {
      get
      {
        return m_displayName.Full( m_data.template.species );
      }
    }

    string MonsterInterface.displaySpecies
    {
      get
      {
        return m_data.template.species.display;
      }
    }

    string MonsterInterface.description
    {
      get
      {
        return m_description;
      }
    }

    AnimationModel MonsterInterface.model
    {
      get
      {
        return m_model;
      }
    }

    float MonsterInterface.stepDelay
    {
      get
      {
        return m_data.biped.data.stepDelay;
      }
    }

    AudioClip MonsterInterface.stepAudio
    {
      get
      {
        // Equipped boots supply the step sound; without boots the species sound is used.
        return m_slots.boot != null ? m_slots.boot.stepAudio : m_data.biped.data.stepAudio;
      }
    }

    Attributes MonsterInterface.GetTraits()
    {
      return m_attributes;
    }

    List<Melee> MonsterInterface.GetMelees()
    {
      return m_melees;
    }

    Plunder MonsterInterface.GetDrop()
    {
      List<ScriptableObject> drops = new List<ScriptableObject>();

      TreasureData golds = MonsterList.GetGoldDrop( m_entry.level );
      if ( golds != null )
      {
        drops.Add( golds );
      }

      m_slots.AddDrops( drops );

      Plunder plunder = null;
      if ( drops.Count > 0 )
      {
        // Every candidate is equally likely, e.g. gold, a helmet and a primary each have a one in
        // three chance; an empty list returns null.
        int select = Random.Range( 0, drops.Count );
        plunder = Plunder.GetByData( drops[ select ] );
      }
      return plunder;
    }

    void MonsterInterface.Release()
    {
      // The model reference is cleared after destruction, so a second Release does nothing.
      if ( m_model != null )
      {
        Object.DestroyImmediate( m_model.gameObject );
        m_model = null;
      }
    }
  }
}
