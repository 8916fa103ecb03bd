/*
 * Data asset for a plunder upgrade level. Gadget multiplies durability once per point of bonus and
 * adds baseTraits and baseResists in AccumulateTraits. Slot displays show the bonus as "+bonus"
 * and use the aspect animation's material. On a critical roll, AssaultData.Attack adds a hit from
 * criticalAssault.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon {
public class BoostData : ScriptableObject {

    [SerializeField, Header("Boost")]
    private int m_bonus;

    [SerializeField]
    private string m_displayPrefix;

    [SerializeField]
    private string m_displaySuffix;

    /// <summary>
    /// Defaults to 1.
    /// </summary>
    [SerializeField]
    private float m_costScale = 1f;

    [SerializeField]
    private AspectAnimation m_aspectAnim;

    /// <summary>
    /// When set, critical rolls add a second hit with this assault's damage and aspect.
    /// </summary>
    [SerializeField]
    private AssaultData m_criticalAssault;

    [SerializeField, Header("Tuning")]
    private List<TraitTune> m_baseTraits;

    [SerializeField]
    private List<AspectTune> m_baseResists;

    public int bonus {
        get { return m_bonus; }
    }

    public string displayPrefix {
        get { return m_displayPrefix; }
    }

    public string displaySuffix {
        get { return m_displaySuffix; }
    }

    public float costScale {
        get { return m_costScale; }
    }

    public AspectAnimation aspectAnim {
        get { return m_aspectAnim; }
    }

    public AssaultData criticalAssault {
        get { return m_criticalAssault; }
    }

    public List<TraitTune> baseTraits {
        get { return m_baseTraits; }
    }

    public List<AspectTune> baseResists {
        get { return m_baseResists; }
    }
}


}
