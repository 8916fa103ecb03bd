/*
 * Dresses a biped character's nine sprite renderers from serializable sprite sets. The lineage or
 * skin picks the head, and the armor picks the body by sex. Each gear slot goes through SetGear,
 * which sets both the sprite and the material. Helmet, armor and boots also set or clear their
 * overlay renderer. The sex passed to SetLineage and SetArmor must match, or the head and body
 * will disagree.
 */
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Biped sprites: head, body, legs, helmet and weapons, each gear with its overlay.
  /// </summary>
  public class BipedModel : AnimationModel
  {
    public enum Sex { MALE, FEMALE }

    [Header( "Sprites" )]
    [SerializeField] private SpriteRenderer m_head;
    [SerializeField] private SpriteRenderer m_helmet;
    [SerializeField] private SpriteRenderer m_helmetOverlay;
    [SerializeField] private SpriteRenderer m_body;
    [SerializeField] private SpriteRenderer m_armorOverlay;
    [SerializeField] private SpriteRenderer m_legs;
    [SerializeField] private SpriteRenderer m_bootOverlay;
    [SerializeField] private SpriteRenderer m_primary;
    [SerializeField] private SpriteRenderer m_offHand;

    public void SetLayer( string layer )
    {
      // Every one of the nine renderers must be assigned on the prefab for this loop to run
      // through.
      SpriteRenderer[] renderers = { m_head, m_helmet, m_helmetOverlay, m_body, m_armorOverlay, m_legs, m_bootOverlay, m_primary, m_offHand };
      foreach ( SpriteRenderer renderer in renderers )
      {
        renderer.sortingLayerName = layer;
      }
    }

    /// <summary>
    /// SetSkin and SetLineage both write only the head sprite, so whichever runs last wins.
    /// </summary>
    public void SetSkin( BipedSkin skin )
    {
      m_head.sprite = skin.head;
    }

    public void SetLineage( BipedLineage lineage, Sex sex )
    {
      m_head.sprite = sex == Sex.FEMALE ? lineage.headFemale : lineage.headMale;
    }

    /// <summary>
    /// Leaving overlay null clears the overlay sprite, so a call without one removes an earlier
    /// overlay.
    /// </summary>
    public void SetHelmet( BipedHelmet sprites, BoostData boost = null, BipedHelmetOverlay overlay = null )
    {
      SetGear( m_helmet, sprites.helmet, boost );
      m_helmetOverlay.sprite = overlay != null ? overlay.helmet : null;
    }

    public void SetArmor( BipedArmor sprites, Sex sex, BoostData boost = null, BipedArmorOverlay overlay = null )
    {
      // The sex argument chooses between the two body sprites of the armor set.
      SetGear( m_body, sex == Sex.FEMALE ? sprites.bodyFemale : sprites.bodyMale, boost );
      m_armorOverlay.sprite = overlay != null ? overlay.body : null;
    }

    public void SetBoot( BipedBoot sprites, BoostData boost = null, BipedBootOverlay overlay = null )
    {
      SetGear( m_legs, sprites.legs, boost );
      m_bootOverlay.sprite = overlay != null ? overlay.legs : null;
    }

    /// <summary>
    /// Weapons have no overlay renderer; only their sprite and material change.
    /// </summary>
    public void SetPrimaryWeapon( BipedWeapon sprites, BoostData boost, AspectRenderData aspect )
    {
      SetGear( m_primary, sprites.weapon, boost );
    }

    public void SetOffHandWeapon( BipedWeapon sprites, BoostData boost, AspectRenderData aspect )
    {
      SetGear( m_offHand, sprites.weapon, boost );
    }

    // boosted gear wears its aspect's material, as its slot display does
    private static void SetGear( SpriteRenderer renderer, Sprite sprite, BoostData boost )
    {
      renderer.sprite = sprite;
      renderer.material = boost != null ? boost.aspectAnim.uiMaterial : Master.instance.uiMaterial;
    }
  }

  [System.Serializable]
  public class BipedSkin
  {
    public Sprite head { get { return m_head; } }

    [SerializeField] private Sprite m_head;
  }

  /// <summary>
  /// One head per sex, chosen by SetLineage.
  /// </summary>
  [System.Serializable]
  public class BipedLineage
  {
    public Sprite headMale { get { return m_headMale; } }
    public Sprite headFemale { get { return m_headFemale; } }

    [SerializeField] private Sprite m_headMale;
    [SerializeField] private Sprite m_headFemale;
  }

  [System.Serializable]
  public class BipedHelmet
  {
    public Sprite helmet { get { return m_helmet; } }

    [SerializeField] private Sprite m_helmet;
  }

  [System.Serializable]
  public class BipedHelmetOverlay
  {
    public Sprite helmet { get { return m_helmet; } }

    [SerializeField] private Sprite m_helmet;
  }

  /// <summary>
  /// One body sprite per sex, chosen by SetArmor.
  /// </summary>
  [System.Serializable]
  public class BipedArmor
  {
    public Sprite bodyMale { get { return m_bodyMale; } }
    public Sprite bodyFemale { get { return m_bodyFemale; } }

    [SerializeField] private Sprite m_bodyMale;
    [SerializeField] private Sprite m_bodyFemale;
  }

  [System.Serializable]
  public class BipedArmorOverlay
  {
    public Sprite body { get { return m_body; } }

    [SerializeField] private Sprite m_body;
  }

  [System.Serializable]
  public class BipedBoot
  {
    public Sprite legs { get { return m_legs; } }

    [SerializeField] private Sprite m_legs;
  }

  [System.Serializable]
  public class BipedBootOverlay
  {
    public Sprite legs { get { return m_legs; } }

    [SerializeField] private Sprite m_legs;
  }

  [System.Serializable]
  public class BipedWeapon
  {
    public Sprite weapon { get { return m_weapon; } }

    [SerializeField] private Sprite m_weapon;
  }
}
