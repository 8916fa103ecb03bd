/*
 * Pairs a template with the level it should apply at. Each method forwards to the template using
 * m_level and does nothing when no template is set. GenerateName joins the species first and last
 * names, sometimes using the template's first name.
 */
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Apply biped template data options.
  /// </summary>
  [System.Serializable]
  public struct BipedTemplateTune
  {
    [SerializeField]
    private BipedTemplate m_template;

    [SerializeField]
    private int m_level;

    /// <summary>
    /// Generate a first name using template options.
    /// </summary>
    /// <param name="species">Base species for first and last name.</param>
    /// <returns>Generated monster full name.</returns>
    public string GenerateName( SpeciesData species )
    {
      string name = species.GetFirstName();

      // Random.Range(0, 2) yields 0 or 1, so the template's first name is tried about half the
      // time and used only when it is not empty.
      if ( m_template != null && Random.Range( 0, 2 ) > 0 )
      {
        string first = m_template.GetFirstName();
        if ( ! string.IsNullOrEmpty( first ) )
        {
          name = first;
        }
      }

      string last = species.GetLastName();
      // A space is added only when both parts exist, e.g. "Grak" and "Bonecleaver" give "Grak
      // Bonecleaver"; a missing first name gives just the last name, and a missing last name
      // leaves the first name.
      name = ( last.Length > 0 ) ? ( ( name.Length > 0 ) ? ( name + " " + last ) : last ) : name;
      
      return name;
    }

    public void ApplySlots( BipedTemplate.Apply apply, ref BipedSlots slots, ref BipedSlotOverrides overrides )
    {
      if ( m_template != null )
      {
        m_template.ApplySlots( m_level, apply, ref slots, ref overrides );
      }
    }

    public void ApplyTraits( Attributes attributes )
    {
      if ( m_template != null )
      {
        m_template.ApplyTraits( m_level, attributes );
      }
    }

    public void ApplyMelees( System.Collections.Generic.List<Melee> melees )
    {
      if ( m_template != null )
      {
        m_template.ApplyMelees( m_level, melees );
      }
    }
  }
}
