/*
 * A skill plunder that performs an assault picked by player level from SkillAssaultData. Factory
 * registration and validation match the aspect skill. GetAssaultData gates the data returned by
 * GetAssault on its index against the level, and slot and action checks rely on that gate. The
 * action path requires a player, an assaultable target in range and no cooldown, then starts the
 * cooldown and passes this assault to the actor's HandleAssaultAction. ProcessTurn counts the
 * cooldown down.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    // Skill plunder that performs assault actions
    public class SkillAssault : Plunder, SlotInterface, ActionInterface, AssaultInterface
    {

        /// <summary>
        /// Shared by all instances; set by SetupFactory before the factory is used.
        /// </summary>
        private static PlunderResource<SkillAssault, SkillAssaultData> s_resources;

		private SkillAssaultData	m_data;
		
		// cool down timer from last use
		private AssaultCoolDown m_coolDown;

        private SkillAssault() { }
		
        public static void SetupFactory ()
		{
            s_resources = new PlunderResource<SkillAssault, SkillAssaultData>(Factory, SkillAssaultData.RESOURCE_FOLDER);
			
			Plunder.AddFactory (typeof(SkillAssault), typeof(SkillAssaultData), s_resources);
		}

		/// <summary>
		/// Needs an exact SkillAssaultData type and an exact PlunderSave or none; otherwise it logs
		/// an error and returns null.
		/// </summary>
		static SkillAssault Factory (ScriptableObject data, PlunderSave save)
		{
			SkillAssault plunder = null;
			
			if (data == null)
				Debug.LogError ("Skill assault data missing");
			else if (data.GetType() != typeof(SkillAssaultData))
				Debug.LogError ("Skill assault data mismatch: " + data.GetType().Name);
			else if (save != null && save.GetType() != typeof(PlunderSave))
				Debug.LogError ("Skill assault save mismatch: " + save.GetType().Name);
			else
			{
				plunder = new SkillAssault();
				
				plunder.InitializeSkillAssault (data as SkillAssaultData);
			}
			
			return plunder;
        }


		void InitializeSkillAssault (SkillAssaultData data)
		{
			InitializePlunder (data.name, data.plunder);

			m_data = data;

			// Starts ready for use.
			m_coolDown.Reset();
		}

		/// <summary>
		/// Saves only the type and data name; the cooldown is not kept.
		/// </summary>
		public override PlunderSave GetSave ()
		{
			PlunderSave save = new PlunderSave();
			
			save.type = GetType().Name;
			save.variant = m_data.name;
			
			return save;
        }


        // SlotInterface methods
        //

		#region SlotInterface

		SlotData.Kind	SlotInterface.slot				{ get{ return m_data.plunder.slot; } }
		string			SlotInterface.slotKey			{ get{ return null; } }
		PlunderData.Origin SlotInterface.slotOrigin		{ get{ return PlunderData.Origin.COMMON; } }
		int				SlotInterface.slotCost			{ get{ return m_data.plunder.baseCost; } }
		string			SlotInterface.slotDisplayName	{ get{ return m_data.plunder.GetDisplayName(null); } }


		/// <summary>
		/// Available only when the level gate in GetAssaultData passes.
		/// </summary>
		bool SlotInterface.IsSlotAvailable (int level)
		{
            return ((AssaultInterface)this).GetAssaultData(level) != null;
		}

		SlotDisplay SlotInterface.GetSlotDisplay (int level)
		{
			SlotDisplay display = new SlotDisplay();

			display.icon = m_data.plunder.uiSprite;
			display.material = Master.instance.uiMaterial;

            int index;
            // Display uses the assault returned here without the level gate.
            AssaultData assaultData = m_data.GetAssault(level, out index);

            AspectInfo info = assaultData.damage.aspect;
            if (info != null && info.slotDisplay)
                display.aspect = info.iconSprite;
            else
                display.aspect = null;

            // A zero cooldown shows a full slot with no rate text; otherwise the text is "t" plus
            // the cooldown.
            if (assaultData.coolDown > 0)
            {
                display.fill = m_coolDown.fill;
                display.rate = "t" + assaultData.coolDown;
            }
            else
            {
                display.fill = 1;
                display.rate = string.Empty;
            }

			return display;
		}

		string SlotInterface.GetSlotDetail (int level, Attributes attributes)
		{
            int index;
            AssaultData assaultData = m_data.GetAssault(level, out index);

            // The index from GetAssault is passed as the skill level.
            SlotDetail detail = new SlotDetail(this, level, index, assaultData.coolDown, false, m_data.description);
            
			if(assaultData != null)
            {
				detail.SetAttack(assaultData, null, SlotDetail.CoolDown.SHOW);
                detail.SetDamage(assaultData.damage, attributes, ((AssaultInterface)this).boostData);
            }

			return detail.text;
        }

        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
            int index;
            AssaultData assaultData = m_data.GetAssault(level, out index);

            // Gives no values when there is no assault.
            if (assaultData != null)
                return assaultData.damage.GetDamageValues(attributes);
            else
                return new List<SlotValueData>();
        }

        #endregion

        // ActionInterface methods
        //

		#region ActionInterface

        bool ActionInterface.selfAction { get { return false; } }

        SlotDisplay ActionInterface.GetActionDisplay(int level)
        {
            return ((SlotInterface)this).GetSlotDisplay(level);
        }

        bool ActionInterface.ActionAvailable(Character actor, Attributes actorStats, Piece target, Attributes targetStats, out AssaultRollData rollData, out AssaultDamageData damageData)
        {
			// True only for a player actor with an assaultable target, a level-allowed assault, no
			// cooldown and a target in range; only then are the roll and damage filled in.
			if (!(actor is Player))
				Debug.LogError ("Skill assault actor not player: " + actor.name);
            else if (target != null && target.assaultable)
			{
				AssaultData assaultData = ((AssaultInterface)this).GetAssaultData (actor.level);

				if (assaultData != null && !m_coolDown.cooling)
				{
					// Range uses the path distance between map positions.
					float distance = actor.mapPosition.PathDistanceTo (target.mapPosition);

					if(assaultData.AssaultInRange(target, distance))
                    {
						rollData = assaultData.CalculateAttack(this, actor.level, actorStats, targetStats);
                        damageData = assaultData.damage.CalculateDamage(actorStats, null, null, targetStats);
                        return true;
                    }
				}
			}

            // Empty results on every failure path.
            rollData = new AssaultRollData();
            damageData = new AssaultDamageData();

            return false;
        }

		/// <summary>
		/// The cooldown starts before HandleAssaultAction, and that call's result is returned;
		/// every failure logs and returns NONE.
		/// </summary>
		Piece.Action ActionInterface.UseAction(Character actor, Piece target)
		{
			if (!(actor is Player))
				Debug.LogError ("Skill assault actor not player: " + actor.name);
            else if(target == null || !target.assaultable)
                Debug.LogError("Skill assault target invalid: " + name);
			else
			{
				AssaultData assaultData = ((AssaultInterface)this).GetAssaultData (actor.level);
                if(assaultData == null)
                    Debug.LogError("Skill assault player level too low: " + name);
				else if (m_coolDown.cooling)
                    Debug.LogError("Skill assault cooling down: " + name);
				else
				{
					m_coolDown.Start (assaultData.coolDown);

					return actor.HandleAssaultAction (target, this);
				}
			}

			return Piece.Action.NONE;
		}

		/// <summary>
		/// This skill adds no skill boost and no boost data.
		/// </summary>
		AssaultSkill AssaultInterface.GetSkillBoost (int level)
		{
			return null;
		}

		BoostData AssaultInterface.boostData { get { return null; } }

		/// <summary>
		/// Returns null when the index exceeds the level. Example: level 3 with an index of 5 gives
		/// null.
		/// </summary>
		AssaultData AssaultInterface.GetAssaultData (int level)
		{
            int index;
            AssaultData assaultData = m_data.GetAssault(level, out index);

            return index <= level ? assaultData : null;
        }

        /// <summary>
        /// An empty animation name means no animation; the outputs are then cleared.
        /// </summary>
        bool AssaultInterface.GetAnimation(out string animation, out bool showTrail)
        {
            if (!string.IsNullOrEmpty(m_data.animation))
            {
                animation = m_data.animation;
                showTrail = m_data.showTrail;
                return true;
            }

            animation = string.Empty;
            showTrail = false;

            return false;
        }

		void AssaultInterface.AssaultComplete ()
		{
		}

		#endregion
		
		public override SlotInterface slotInterface { get { return this; } }
		
		/// <summary>
		/// Returns whatever the cooldown reports for this turn.
		/// </summary>
		public override bool ProcessTurn (float turnDeltaTime)
		{
			return m_coolDown.Reduce (turnDeltaTime);
        }
    }
}
