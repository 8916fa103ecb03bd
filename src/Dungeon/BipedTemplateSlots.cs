/*
 * One level band of a template: candidate gear lists for each slot plus extra assaults. ApplySlots
 * fills a slot from its list only when the slot is not fixed, the species overrides allow template
 * gear there, and the list is not empty. The RANDOM rule picks any entry with equal chance; FIRST
 * always takes index 0. ApplyMelees adds a melee for each assault entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
  /// <summary>
  /// Template data for slots give the monster at a given level.
  /// </summary>
  [System.Serializable]
  public class BipedTemplateSlots
  {
    /// <summary>
    /// Minimum level to apply slot equipment to.
    /// </summary>
    [SerializeField]
    private int m_levelMin;

    [SerializeField]
    private HelmetData[] m_helmets;

    [SerializeField]
    private ArmorData[] m_armors;

    [SerializeField]
    private BootData[] m_boots;

    [SerializeField]
    private PrimaryData[] m_primaries;

    [SerializeField]
    private ScriptableObject[] m_offHands;

    [SerializeField]
    private MonsterMelee[] m_assaults;

    public int levelMin
    {
      get
      {
        return m_levelMin;
      }
    }

    public void ApplySlots( BipedTemplate.Apply apply, ref BipedSlots slots, ref BipedSlotOverrides overrides, string name )
    {
      if ( ! slots.helmetFixed && overrides.helmetTemplate && m_helmets.Length > 0 )
      {
        // Random.Range with int bounds excludes the upper bound, so three helmets give index 0, 1
        // or 2.
        int select = ( apply == BipedTemplate.Apply.RANDOM ) ? Random.Range( 0, m_helmets.Length ) : 0;
        slots.SetSlot( SlotData.Kind.HELMET, m_helmets[ select ], name );
      }

      if ( ! slots.armorFixed && overrides.armorTemplate && m_armors.Length > 0 )
      {
        int select = ( apply == BipedTemplate.Apply.RANDOM ) ? Random.Range( 0, m_armors.Length ) : 0;
        slots.SetSlot( SlotData.Kind.ARMOR, m_armors[ select ], name );
      }

      if ( ! slots.bootFixed && overrides.bootTemplate && m_boots.Length > 0 )
      {
        int select = ( apply == BipedTemplate.Apply.RANDOM ) ? Random.Range( 0, m_boots.Length ) : 0;
        slots.SetSlot( SlotData.Kind.BOOT, m_boots[ select ], name );
      }

      if ( ! slots.primaryFixed && overrides.primaryTemplate && m_primaries.Length > 0 )
      {
        int select = ( apply == BipedTemplate.Apply.RANDOM ) ? Random.Range( 0, m_primaries.Length ) : 0;
        slots.SetSlot( SlotData.Kind.PRIMARY, m_primaries[ select ], name );
      }

      // Off-hand entries may be any ScriptableObject; SetSlot rejects anything other than
      // secondary or shield data and logs it.
      if ( ! slots.offHandFixed && overrides.offHandTemplate && m_offHands.Length > 0 )
      {
        int select = ( apply == BipedTemplate.Apply.RANDOM ) ? Random.Range( 0, m_offHands.Length ) : 0;
        slots.SetSlot( SlotData.Kind.OFF_HAND, m_offHands[ select ], name );
      }
    }

    public void ApplyMelees( List<Melee> melees, string name )
    {
      // Null entries are logged with their index and skipped; the other entries still add melees.
      for ( int i = 0; i < m_assaults.Length; ++ i )
      {
        MonsterMelee assault = m_assaults[ i ];
        if ( assault != null )
        {
          Melee melee = Melee.Create( assault );
          if ( melee != null )
          {
            melees.Add( melee );
          }
          else
          {
            Debug.LogError( "BipedTemplate " + name + " assault invalid: " + assault.assault.name );
          }
        }
        else
        {
          Debug.LogError( "BipedTemplate " + name + " assault empty: " + i );
        }
      }
    }
  }
}
