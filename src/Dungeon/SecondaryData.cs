/*
 * Defines one off-hand projectile item in full, without a shared base asset: plunder and gadget
 * data, projectile assault, optional boost, biped sprites and animation. It presents the item as a
 * SlotInterface. Secondary instances wrap these assets and forward their fixed slot facts to them.
 * Unlike the other data assets, its slot display prefers the cooldown over the boost bonus in the
 * rate text.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class SecondaryData : ScriptableObject, SlotInterface
    {
        public const string RESOURCE_FOLDER = "Dungeon/Plunders/OffHands/Secondaries";

        [SerializeField]
        PlunderData m_plunder;

        [SerializeField]
        GadgetData m_gadget;

        [SerializeField, Header("Projectile")]
        AssaultData m_projectile;

        [SerializeField]
        BoostData m_boost;

        [SerializeField, Header("Biped")]
        BipedWeapon m_sprites;

        [SerializeField]
        string m_animation;

        [SerializeField]
        bool m_showTrail;

        public PlunderData plunder { get { return m_plunder; } }
        public GadgetData gadget { get { return m_gadget; } }
        /// <summary>
        /// The projectile assault is exposed as assault, the property Secondary reads for range,
        /// roll, damage and cooldown.
        /// </summary>
        public AssaultData assault { get { return m_projectile; } }
        public BoostData boost { get { return m_boost; } }
        public BipedWeapon sprites { get { return m_sprites; } }
        public string animation { get { return m_animation; } }
        public bool showTrail { get { return m_showTrail; } }

        #region SlotInterface
        SlotData.Kind SlotInterface.slot { get { return m_plunder.slot; } }
        string SlotInterface.slotKey { get { return GetType().Name + ":" + name; } }
        /// <summary>
        /// Origin is fixed to COMMON for every secondary asset.
        /// </summary>
        public PlunderData.Origin slotOrigin { get { return PlunderData.Origin.COMMON; } }
        int SlotInterface.slotCost { get { return m_plunder.GetBoostCost(m_boost); } }
        string SlotInterface.slotDisplayName { get { return m_plunder.GetDisplayName(m_boost); } }
        bool SlotInterface.IsSlotAvailable(int level) { return true; }
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            SlotDisplay display;
            display = new SlotDisplay();

            display.icon = m_plunder.uiSprite;

            // The material comes from the boost's aspect animation, or from Master's default when
            // there is no boost.
            display.material = m_boost != null ? m_boost.aspectAnim.uiMaterial : Master.instance.uiMaterial;
            display.fill = 1f;

            // determine badge
            AspectInfo aspect = null;
            // For the badge aspect, the boost's critical assault damage wins when present,
            // otherwise the projectile's damage is used; it is shown only when the aspect allows
            // slot display.
            if(m_boost != null && m_boost.criticalAssault != null)
            {
                aspect = m_boost.criticalAssault.damage.aspect;
            }
            else
            {
                aspect = m_projectile.damage.aspect;
            }

            if(aspect != null && aspect.slotDisplay)
            {
                display.aspect = aspect.iconSprite;
            }
            else
            {
                display.aspect = null;
            }

            // A positive cooldown takes priority: coolDown 1.5 gives "t1.5" even when a boost
            // exists. With a zero cooldown, a boost with bonus 3 gives "+3", and with neither the
            // rate is empty.
            if(m_projectile.coolDown > 0f)
            {
                display.rate = "t" + m_projectile.coolDown;
            }
            else if(m_boost != null)
            {
                display.rate = "+" + m_boost.bonus;
            }
            else
            {
                display.rate = string.Empty;
            }

            return display;
        }
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_boost);

            // Condition is a fixed 100 here; Secondary passes its live condition instead.
            detail.SetGadget(m_gadget, m_boost, null, 100);
            detail.SetAttack(m_projectile, m_boost, SlotDetail.CoolDown.SHOW, 0, 0);
            detail.SetDamage(m_projectile.damage, attributes, m_boost);
            detail.SetResistance(m_boost);

            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            return m_projectile.damage.GetDamageValues(attributes, m_boost);
        }
        string SlotInterface.name { get { return name; } }

        #endregion
    }
}
