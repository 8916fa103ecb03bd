/*
 * Base for plunder that wears down and can be repaired. Durability is the gadget's base value,
 * multiplied by the boost durability scale once per bonus point. Condition and repair cost are
 * both computed from durability and the saved degradation. When the last allowed wear step is
 * taken, GameScene is notified.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon {
abstract public class Gadget : Plunder {

    private GadgetData m_gadget;
    private BoostData m_boost;
    private int m_degradation;

    protected abstract int fullGadgetCost { get; }

    public BoostData boost {
        get { return m_boost; }
    }

    public AspectRenderData aspectData {
        get { return m_gadget.aspectData; }
    }

    public virtual AssaultInterface assault {
        get { return null; }
    }

    //
    // Condition: degradation counts the wear steps taken, durability is the count that breaks the gadget
    //

    public int degradation {
        get { return m_degradation; }
    }

    public bool canDegrade {
        get { return durability > 0; }
    }

    public int condition {
        // Integer percent of durability left. With durability 80 and degradation 30, it is 100 ×
        // 50 / 80 = 62.
        get { return canDegrade ? (100 * (durability - m_degradation)) / durability : 100; }
    }

    public int repairCost {
        // With durability 80 and degradation 30, a full cost of 400 gives 400 × 30 / 80 = 150.
        get { return canDegrade ? (fullGadgetCost * m_degradation) / durability : 0; }
    }

    private int durability {
        get {
            int durability = m_gadget.durability;
            if (m_boost != null) {
                // Base 20 with a scale of 2 and bonus 2 gives 80. A bonus of zero or below leaves
                // the base value.
                for (int i=0; i<m_boost.bonus; ++i) {
                    durability *= Master.instance.boostDurabilityScale;
                }
            }
            return durability;
        }
    }

    protected void InitializeGadget(string name, PlunderData plunder, GadgetData gadget, BoostData boost, PlunderSave save) {
        InitializePlunder(name, plunder);
        m_gadget = gadget;
        m_boost = boost;
        m_degradation = (save != null) ? save.degrade : 0;
    }

    public void DegradeCondition() {
        // Wear stops at durability. Because the notice fires only on the step that reaches it, it
        // fires once.
        if (canDegrade && (m_degradation < durability)) {
            ++m_degradation;
            if ((m_degradation >= durability) && (GameScene.instance != null)) {
                GameScene.instance.PlayerGadgetDegraded(this);
            }
        }
    }

    public bool RepairCondition() {
        // Returns false when there is nothing to repair. The caller takes the true result as a
        // signal that a repair happened.
        if (!canDegrade || (m_degradation < 1)) {
            return false;
        }
        m_degradation = 0;
        return true;
    }

    protected virtual IEnumerable<TraitTune> GetBaseTraits() {
        return m_gadget.GetBaseTraits(null);
    }

    //
    // Plunder
    //

    public override bool UpgradeCondition(Plunder plunder) {
        Gadget gadget = plunder as Gadget;
        // Only an exact duplicate with less wear passes its lower wear over to this gadget.
        if ((gadget != null) && IsExactDuplicate(gadget) && (gadget.m_degradation < m_degradation)) {
            m_degradation = gadget.m_degradation;
            return true;
        }
        return false;
    }

    public override void AccumulateTraits(Attributes traits) {
        // Base traits are always added. A boost adds its traits and resists on top of them.
        traits.TuneTraits(GetBaseTraits());
        if (m_boost != null) {
            traits.TuneTraits(m_boost.baseTraits);
            traits.TuneResists(m_boost.baseResists);
        }
    }
}


}
