/*
 * Holds a gadget's serialized base trait tunes, durability and aspect render data, and turns them
 * into trait totals. GetBaseTraits chains the gadget's own tunes before any extra ones.
 * GetBaseValues sums those tunes and a boost's traits into a fresh Attributes and lists each
 * nonzero trait as an icon with a signed value. AccumulateTraits adds the gadget's own tunes and a
 * boost's traits and resists into an Attributes the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dungeon {
[Serializable]
public class GadgetData {

    [SerializeField, Header("Gadget")]
    private List<TraitTune> m_baseTunes;

    [SerializeField]
    private int m_durability;

    [SerializeField]
    private AspectRenderData m_aspectData;

    public int durability {
        get { return m_durability; }
    }

    public AspectRenderData aspectData {
        get { return m_aspectData; }
    }

    public IEnumerable<TraitTune> GetBaseTraits(IEnumerable<TraitTune> baseTraits) {
        return (baseTraits != null) ? m_baseTunes.Concat(baseTraits) : m_baseTunes;
    }

    public List<SlotValueData> GetBaseValues(BoostData boost, IEnumerable<TraitTune> baseTraits) {
        var traits = new Attributes();
        traits.TuneTraits(GetBaseTraits(baseTraits));
        if (boost != null) {
            traits.TuneTraits(boost.baseTraits);
        }

        var values = new List<SlotValueData>();
        foreach (TraitInfo.Kind kind in Enum.GetValues(typeof(TraitInfo.Kind))) {
            int tune = traits.GetTrait(kind);
            if (tune != 0) {
                // The "+0;-0" format signs both cases, so 3 shows as "+3" and -2 as "-2"; zero
                // totals are already skipped above.
                values.Add(new SlotValueData(TraitInfo.GetInfo(kind).iconSprite, tune.ToString("+0;-0")));
            }
        }
        return values;
    }

    public void AccumulateTraits(Attributes attributes, BoostData boost) {
        // Passing null leaves only m_baseTunes, so the extra base traits that GetBaseValues
        // accepts are not added here.
        attributes.TuneTraits(GetBaseTraits(null));
        if (boost != null) {
            attributes.TuneTraits(boost.baseTraits);
            attributes.TuneResists(boost.baseResists);
        }
    }
}


}
