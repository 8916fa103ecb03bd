/*
 * Species asset for bipeds: the shared species data, a model prefab, a skin and slot overrides.
 * InstantiateModel clones the prefab and applies the skin each time it is called, so every monster
 * gets its own model. The SpeciesInterface members expose the key, display text and description
 * from the shared species data.
 */
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Species data for bipeds.
  /// </summary>
  public class BipedSpecies : ScriptableObject, SpeciesInterface
  {
    public const string DATA_FOLDER = "Monsters/Bipeds";

    [Header( "Species" )]
    [SerializeField]
    private SpeciesData m_base;

    [Header( "Biped" )]
    [SerializeField]
    private BipedModel m_model;

    [SerializeField]
    private BipedSkin m_skin;

    [SerializeField]
    private BipedSlotOverrides m_overrides;

    /// <summary>
    /// Biped base species.
    /// </summary>
    public SpeciesData data
    {
      get
      {
        return m_base;
      }
    }

    /// Biped overrides for template creation.
    public BipedSlotOverrides overrides
    {
      get
      {
        return m_overrides;
      }
    }

    /// Create model from species data.
    public BipedModel InstantiateModel()
    {
      // Each call makes a new clone; the caller owns it, and BipedInstance.Release destroys it.
      BipedModel model = Instantiate( m_model );
      model.SetSkin( m_skin );
      return model;
    }

    //-------------
    // SPECIES INTERFACE

    string SpeciesInterface.key
    {
      get
      {
        // Key format is the class name, a colon, then the asset name.
        return GetType().Name + ":" + name;
      }
    }

    string SpeciesInterface.display
    {
      get
      {
        return m_base.display;
      }
    }

    string SpeciesInterface.description
    {
      get
      {
        return m_base.description;
      }
    }

    string SpeciesInterface.name
    {
      get
      {
        return name;
      }
    }
  }
}
