/*
 * Wraps a PrimaryData asset as a weapon plunder that can fill a slot, be offered as an action and
 * be carried out as an assault. Instances come only from the static Factory, which SetupFactory
 * registers with the PrimaryData resource folder; the factory checks the data and save types and
 * then runs InitializePrimary. Fixed slot facts are forwarded to the data asset, while the
 * cooldown and the gadget condition are the live state kept here. A use goes through
 * ActionAvailable for the preview, then UseAction, then ProcessTurn as time passes, then
 * AssaultComplete.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class Primary : Gadget, SlotInterface, ActionInterface, AssaultInterface
    {
        static PlunderResource<Primary, PrimaryData> s_resources;

        PrimaryData m_data;
        /// <summary>
        /// The same data asset held as a SlotInterface, because PrimaryData implements those
        /// members explicitly and they can only be reached through an interface reference.
        /// </summary>
        SlotInterface m_dataSlot;

        /// <summary>
        /// Cooldown state read by the slot fill, ActionAvailable and UseAction, and counted down by
        /// ProcessTurn.
        /// </summary>
        AssaultCoolDown m_coolDown;

        /// <summary>
        /// Private so that only Factory can create instances.
        /// </summary>
        Primary() { }

        public BipedWeapon bipedSprites { get { return m_data.sprites; } }

        public static void SetupFactory()
        {
            s_resources = new PlunderResource<Primary, PrimaryData>(Factory, PrimaryData.RESOURCE_FOLDER);
            AddFactory(typeof(Primary), typeof(PrimaryData), s_resources);
        }
        static Primary Factory(ScriptableObject data, PlunderSave save)
        {
            Primary result = null;
            // The exact type comparison rejects subclasses of PrimaryData or PlunderSave too,
            // while a null save is accepted; every failure is logged and yields null.
            if (data == null)
            {
                Debug.LogError("Primary data missing");
            }
            else if (data.GetType() != typeof(PrimaryData))
            {
                Debug.LogError("Primary data mismatch: " + data.GetType().Name);
            }
            else if (save != null && save.GetType() != typeof(PlunderSave))
            {
                Debug.LogError("Primary save mismatch: " + save.GetType().Name);
            }
            else
            {
                result = new Primary();
                result.InitializePrimary(data as PrimaryData, save);
            }
            return result;
        }
        void InitializePrimary(PrimaryData data, PlunderSave save)
        {
            InitializeGadget(data.name, data.plunder, data.gadget, data.boost, save);

            m_data = data;
            m_dataSlot = m_data;

            // A newly built weapon starts with no cooldown running.
            m_coolDown.Reset();
        }

        /// <summary>
        /// Only the class name, the data asset's name and the degradation are written; the cooldown
        /// is not part of the save.
        /// </summary>
        public override PlunderSave GetSave()
        {
            return new PlunderSave
            {
                type = GetType().Name,
                variant = m_data.name,
                degrade = degradation,
            };
        }

        #region SlotInterface
        SlotData.Kind SlotInterface.slot { get { return m_dataSlot.slot; } }
        string SlotInterface.slotKey { get { return m_dataSlot.slotKey; } }
        PlunderData.Origin SlotInterface.slotOrigin { get { return m_dataSlot.slotOrigin; } }
        int SlotInterface.slotCost { get { return m_dataSlot.slotCost; } }
        string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
        bool SlotInterface.IsSlotAvailable(int level)
        {
            return m_dataSlot.IsSlotAvailable(level);
        }
        SlotDisplay SlotInterface.GetSlotDisplay(int level)
        {
            SlotDisplay display = m_dataSlot.GetSlotDisplay(level);

            // The data asset always reports a fill of 1, so the live cooldown fill is put in its
            // place.
            display.fill = m_coolDown.fill;

            return display;
        }
        string SlotInterface.GetSlotDetail(int level, Attributes attributes)
        {
            SlotDetail detail = new SlotDetail(this, m_data.boost);

            // Passes the current condition, where PrimaryData passes a fixed 100.
            detail.SetGadget(m_data.gadget, m_data.boost, null, condition);
            detail.SetAttack(m_data.assault, m_data.boost, SlotDetail.CoolDown.SHOW, 0, 0);
            detail.SetDamage(m_data.assault.damage, attributes, m_data.boost);
            detail.SetResistance(m_data.boost);

            return detail.text;
        }
        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            return m_dataSlot.GetSlotValues(level, attributes);
        }
        #endregion

        #region ActionInterface
        bool ActionInterface.selfAction { get { return false; } }
        SlotDisplay ActionInterface.GetActionDisplay(int level) { return ((SlotInterface)this).GetSlotDisplay(level); }
        bool ActionInterface.ActionAvailable(Character actor, Attributes actorStats, Piece target, Attributes targetStats,
            out AssaultRollData rollData, out AssaultDamageData damageData)
        {
            // The action is offered only for an assaultable target while no cooldown runs and when
            // the path distance between the two map positions is within the assault's range; only
            // then are the hit roll and damage worked out for the preview.
            if (target != null && target.assaultable && m_coolDown.cooling == false)
            {
                float distance = actor.mapPosition.PathDistanceTo(target.mapPosition);
                if (m_data.assault.AssaultInRange(target, distance))
                {
                    rollData = m_data.assault.CalculateAttack(this, actor.level, actorStats, targetStats);
                    damageData = m_data.assault.damage.CalculateDamage(actorStats, m_data.boost, null, targetStats);
                    return true;
                }
            }
            // Out parameters must be set on every path, so the failure path hands back empty
            // default values.
            rollData = new AssaultRollData();
            damageData = new AssaultDamageData();
            return false;
        }
        Piece.Action ActionInterface.UseAction(Character actor, Piece target)
        {
            if (target == null || target.assaultable == false)
            {
                Debug.LogError("Primary target invalid: " + name);
            }
            else if (m_coolDown.cooling == true)
            {
                Debug.LogError("Primary cooling down: " + name);
            }
            else
            {
                // tight timing, put cooldown at start instead of in AssaultComplete for accuracy
                m_coolDown.Start(m_data.assault.coolDown);

                // Whatever the actor returns is passed on; the invalid-target and cooling cases
                // only log and return NONE.
                return actor.HandleAssaultAction(target, this);
            }
            return Piece.Action.NONE;
        }
        #endregion

        #region AssaultInterface
        BoostData AssaultInterface.boostData { get { return m_data.boost; } }
        /// <summary>
        /// No skill boost applies to this weapon at any level.
        /// </summary>
        AssaultSkill AssaultInterface.GetSkillBoost(int level) { return null; }
        AssaultData AssaultInterface.GetAssaultData(int level) { return m_data.assault; }
        bool AssaultInterface.GetAnimation(out string animation, out bool showTrail)
        {
            // An empty or null animation name reports false, with the trail off.
            if (string.IsNullOrEmpty(m_data.animation) == false)
            {
                animation = m_data.animation;
                showTrail = m_data.showTrail;
                return true;
            }
            animation = string.Empty;
            showTrail = false;
            return false;
        }
        void AssaultInterface.AssaultComplete()
        {
            // Each finished assault wears the weapon down once.
            DegradeCondition();
        }
        #endregion

        
        #region Gadget overrides
        public override SlotInterface slotInterface { get { return this; } }
        /// <summary>
        /// Advances the cooldown by the turn's elapsed time and returns what Reduce reports.
        /// </summary>
        public override bool ProcessTurn(float turnDeltaTime) { return m_coolDown.Reduce(turnDeltaTime); }
        public override AssaultInterface assault { get { return this; } }
        protected override int fullGadgetCost { get { return ((SlotInterface)this).slotCost; } }
        #endregion
    }
}
