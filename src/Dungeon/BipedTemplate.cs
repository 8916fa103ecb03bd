/*
 * Level-banded template for bipeds, used through BipedTemplateTune. Every public method first
 * clamps the level into the template's range and logs when it falls outside. Equipment and extra
 * assaults come from the band picked by LevelSlots, and traits are scaled by the clamped level.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
  /// <summary>
  /// Template for randomization and leveling.
  /// </summary>
  public class BipedTemplate : ScriptableObject
  {
    public const string DATA_FOLDER = "Monsters/BipedsTemplates";

    // slot randomization type
    public enum Apply { RANDOM, FIRST }

    [Header( "Levels" ), SerializeField]
    private int m_levelMin;

    [SerializeField]
    private int m_levelMax;

    [Header( "Names" ), SerializeField]
    private NameData m_firstNames;

    [Header( "Biped" ), SerializeField]
    private List<BipedTemplateTrait> m_traits;

    [SerializeField]
    private BipedTemplateSlots[] m_slots;

    /// <summary>
    /// Returns an empty string when no name data is set; BipedTemplateTune then keeps the species
    /// name.
    /// </summary>
    public string GetFirstName()
    {
      string name = string.Empty;
      if ( m_firstNames != null )
      {
        name += m_firstNames.GetName();
      }
      return name;
    }

    public void ApplySlots( int level, Apply apply, ref BipedSlots slots, ref BipedSlotOverrides overrides )
    {
      level = ClampLevel( level );
      BipedTemplateSlots slotSets = LevelSlots( level );
      if ( slotSets != null )
      {
        slotSets.ApplySlots( apply, ref slots, ref overrides, name );
      }
    }

    public void ApplyTraits( int level, Attributes attributes )
    {
      level = ClampLevel( level );
      // One tune per configured trait, each computed for the clamped level.
      TraitTune[] traits = new TraitTune[ m_traits.Count ];
      for ( int i = 0; i < m_traits.Count; ++i )
      {
        traits[ i ] = m_traits[ i ].GetTune( level );
      }
      attributes.TuneTraits( traits );
    }

    public void ApplyMelees( int level, List<Melee> melees )
    {
      level = ClampLevel( level );
      BipedTemplateSlots slotSets = LevelSlots( level );
      if ( slotSets != null )
      {
        slotSets.ApplyMelees( melees, name );
      }
    }

    /// <summary>
    /// Out-of-range levels are logged, then clamped, e.g. a range of 3 to 8 turns level 10 into 8
    /// and level 1 into 3.
    /// </summary>
    private int ClampLevel( int level )
    {
      if ( level < m_levelMin || level > m_levelMax )
      {
        Debug.LogError( "BipedTemplate " + name + " level out of range: " + m_levelMin + " > " + level + " < " + m_levelMax );
      }
      return Mathf.Clamp( level, m_levelMin, m_levelMax );
    }

    /// <summary>
    /// Bands must be sorted by ascending levelMin; the loop keeps the last band reached and stops
    /// at the first band above the level. With bands at 1, 5 and 10, level 7 picks the band at 5. A
    /// level below the first band gives null with a warning, and the callers then add nothing.
    /// </summary>
    private BipedTemplateSlots LevelSlots( int level )
    {
      BipedTemplateSlots found = null;

      for ( int i = 0; i < m_slots.Length; ++i )
      {
        BipedTemplateSlots slotSets = m_slots[ i ];
        if ( level >= slotSets.levelMin )
        {
          found = slotSets;
        }
        else
        {
          break;
        }
      }

      if ( found == null )
      {
        Debug.LogWarning( "BipedTemplate " + name + " no slots for level: " + level );
      }
      return found;
    }
  }
}
