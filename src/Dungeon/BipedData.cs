/*
 * Assembles a biped monster from a species, a species tune, default equipment slots and a template
 * tune, and exposes the result through MonsterTemplate. GetEntry builds the entry data by layering
 * traits and melees: species base first, then the species tune, then the template at its fixed
 * level, and finally the equipment slots. Entry slots are filled with the FIRST rule, so the entry
 * does not depend on chance. Instantiate passes the asset to BipedInstance, which fills the slots
 * again with the RANDOM rule and recomputes traits and melees from those picks.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
  /// <summary>
  /// Biped defining monster data.
  /// </summary>
  public class BipedData : ScriptableObject, MonsterTemplate
  {
    // Skin types.
    public enum Skinning { NONE, PLUNDER, OVERLAY }

    [SerializeField]
    private BipedSpecies m_species;

    [SerializeField]
    private SpeciesTune m_speciesTune;

    [SerializeField]
    private BipedSlots m_slots;

    [SerializeField]
    private BipedTemplateTune m_templateTune;

    /// <summary>
    /// Defaults to 100 on new assets and is returned unchanged as MonsterTemplate.moveChance.
    /// </summary>
    [SerializeField]
    private int m_moveChance = 100;

    /// Biped species data.
    public BipedSpecies biped
    {
      get
      {
        return m_species;
      }
    }

    /// Biped slots.
    public BipedSlots slots
    {
      get
      {
        return m_slots;
      }
    }

    /// Biped template Tune.
    public BipedTemplateTune templateTune
    {
      get
      {
        return m_templateTune;
      }
    }

    /// Monster data template.
    public MonsterTemplate template
    {
      get
      {
        return this;
      }
    }

    string MonsterTemplate.key
    {
      get
      {
        // The key is the class name and asset name joined by a colon, e.g. an asset named Goblin
        // gives "BipedData:Goblin".
        return GetType().Name + ":" + name;
      }
    }

    MonsterName MonsterTemplate.displayName
    {
      get
      {
        return m_speciesTune.displayName;
      }
    }

    string MonsterTemplate.description
    {
      get
      {
        // The species description is handed to the species tune, and the tune's result is what is
        // returned.
        return m_speciesTune.GetDescription( m_species.data.description );
      }
    }

    bool MonsterTemplate.scarce
    {
      get
      {
        return m_speciesTune.scarce;
      }
    }

    float MonsterTemplate.scale
    {
      get
      {
        // The two scales multiply, e.g. a species scale of 1.2 with a tune scale of 0.5 gives 0.6.
        return m_species.data.scale * m_speciesTune.scale;
      }
    }

    IEnumerable<AspectTune> MonsterTemplate.resists
    {
      get
      {
        return m_species.data.resists;
      }
    }

    int MonsterTemplate.moveChance
    {
      get
      {
        return m_moveChance;
      }
    }

    /// Monster species interface.
    SpeciesInterface MonsterTemplate.species
    {
      get
      {
        return m_species;
      }
    }

    /// Get monster instance data.
    MonsterEntry MonsterTemplate.GetEntry()
    {
      Attributes attributes = m_species.data.GetBaseTraits();
      m_speciesTune.TuneTraits( attributes );
      m_templateTune.ApplyTraits( attributes );

      List<Melee> melees = GetMelees();

      // BipedSlots and BipedSlotOverrides are structs, so these assignments take copies; the ref
      // calls below change only the locals and leave the asset's serialized values alone.
      BipedSlots slots = m_slots;
      BipedSlotOverrides overrides = m_species.overrides;
      // FIRST takes index 0 of each template list, so every call yields the same gear.
      m_templateTune.ApplySlots( BipedTemplate.Apply.FIRST, ref slots, ref overrides );
      // Equipment traits are added only after the species and template layers are in place.
      slots.TuneTraits( attributes );
      slots.AddMelees( melees, name );

      return new MonsterEntry( this, attributes, melees );
    }

    /// Use the first name when scarce.
    MonsterName MonsterTemplate.GenerateName()
    {
      // A scarce monster keeps its fixed display name, and the warning records that the name was
      // not replaced.
      if ( template.scarce )
      {
        Debug.LogWarning( "Biped scarce name not overwritten: " + template.displayName );
        return template.displayName;
      }

      return m_species.data.GenerateName();
    }

    /// Biped instance of monster.
    MonsterInterface MonsterTemplate.Instantiate( MonsterEntry entry, MonsterName named )
    {
      BipedInstance biped = new BipedInstance( entry, named, this );
      return biped;
    }

    /// <summary>
    /// Runs the same three trait layers as GetEntry but without the slots, so BipedInstance can add
    /// its own randomly chosen gear on top.
    /// </summary>
    public Attributes GetTraits()
    {
      Attributes attributes = m_species.data.GetBaseTraits();
      m_speciesTune.TuneTraits( attributes );
      m_templateTune.ApplyTraits( attributes );
      return attributes;
    }

    /// <summary>
    /// Collects species base melees, then species tune changes, then template assaults; weapon
    /// melees from the slots are added by the callers.
    /// </summary>
    public List<Melee> GetMelees()
    {
      List<Melee> melees = m_species.data.GetBaseMelees();
      m_speciesTune.ApplyMelees( melees, name );
      m_templateTune.ApplyMelees( melees );
      return melees;
    }

    string MonsterTemplate.name
    {
      get
      {
        return name;
      }
    }
  }
}
