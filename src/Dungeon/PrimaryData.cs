/*
 * Pairs a PrimaryBase definition with an origin and an optional boost to make one weapon variant,
 * and presents it as a SlotInterface for lists and slot panels. Most properties read through to
 * the base, while the boost changes cost, display name, material, badge and rate text. Primary
 * instances wrap one of these assets and forward their fixed slot facts to it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class PrimaryData : ScriptableObject, SlotInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/Primaries";

        [SerializeField]
        PlunderData.Origin m_origin;

        [SerializeField]
        PrimaryBase m_base;

        [SerializeField]
        BoostData m_boost;

        public PlunderData plunder { get { return m_base.plunder; } }
        public GadgetData gadget { get { return m_base.gadget; } }
        public AssaultData assault { get { return m_base.assault; } }
        public BoostData boost { get { return m_boost; } }
        public BipedWeapon sprites { get { return m_base.sprites; } }
        public string animation { get { return m_base.animation; } }
        public bool showTrail { get { return m_base.showTrail; } }

        #region SlotInterface
        SlotData.Kind SlotInterface.slot { get { return m_base.plunder.slot; } }
        /// <summary>
        /// Joins the class name and asset name with a colon, for example PrimaryData:Sword for an
        /// asset named Sword.
        /// </summary>
        string SlotInterface.slotKey { get { return GetType().Name + ":" + name; } }
        /// <summary>
        /// Public rather than explicit, so the origin can be read without casting to SlotInterface.
        /// </summary>
        public PlunderData.Origin slotOrigin { get { return m_origin; } }
        int SlotInterface.slotCost { get { return m_base.plunder.GetBoostCost(m_boost); } }
        string SlotInterface.slotDisplayName { get { return m_base.plunder.GetDisplayName(m_boost); } }
        bool SlotInterface.IsSlotAvailable(int level) { return true; }
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            SlotDisplay display;
            display = new SlotDisplay();

            display.icon = m_base.plunder.uiSprite;
            // Without a boost the shared default UI material from Master is used.
            display.material = m_boost != null ? m_boost.aspectAnim.uiMaterial : Master.instance.uiMaterial;
            display.fill = 1f;

            // determine badge
            AspectInfo aspect = null;
            // The badge comes from the boost's critical assault when there is one, otherwise from
            // the base assault's damage, and it is shown only if that aspect allows slot display.
            if (m_boost != null && m_boost.criticalAssault != null)
            {
                aspect = m_boost.criticalAssault.damage.aspect;
            }
            else
            {
                aspect = m_base.assault.damage.aspect;
            }

            if (aspect != null && aspect.slotDisplay)
            {
                display.aspect = aspect.iconSprite;
            }
            else
            {
                display.aspect = null;
            }

            // A boost with bonus 2 gives "+2"; no boost gives an empty rate.
            display.rate = m_boost != null ? "+" + m_boost.bonus : string.Empty;

            return display;
        }
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_boost);

            // A fixed condition of 100 is passed, as the asset carries no condition of its own.
            detail.SetGadget(m_base.gadget, m_boost, null, 100);
            detail.SetAttack(m_base.assault, m_boost, SlotDetail.CoolDown.SHOW, 0, 0);
            detail.SetDamage(m_base.assault.damage, attributes, m_boost);
            detail.SetResistance(m_boost);

            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            return m_base.assault.damage.GetDamageValues(attributes, m_boost);
        }
        string SlotInterface.name { get { return name; } }
        #endregion
    }
}
