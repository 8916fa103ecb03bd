/*
 * A single trait adjustment from a template: LEVELED multiplies the tune by the level, FIXED uses
 * it as is, and both truncate to an int.
 */
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Apply template traits.
  /// </summary>
  [System.Serializable]
  public struct BipedTemplateTrait
  {
    public enum Scale { LEVELED, FIXED }

    [SerializeField]
    private TraitInfo.Kind m_trait;

    [SerializeField]
    private float m_tune;

    [SerializeField]
    private Scale m_scale;

    public TraitTune GetTune( int level )
    {
      int tune;
      if ( m_scale == Scale.LEVELED )
      {
        // The cast truncates toward zero, e.g. a tune of 1.5 at level 3 gives 4.5 and then 4.
        tune = (int)( m_tune * level );
      }
      else
      // Scale.FIXED
      {
        tune = (int)m_tune;
      }

      return new TraitTune( m_trait, tune );
    }
  }
}
