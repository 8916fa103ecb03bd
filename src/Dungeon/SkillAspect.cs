/*
 * A skill plunder that, when the player uses it, fires an aspect action picked by the player's
 * level from SkillAspectData. SetupFactory registers a factory that builds instances only from
 * exactly matching data and save types. The slot interface reports availability, icon, cooldown
 * fill and detail text for a level. The action interface checks the level and the cooldown, then
 * starts the cooldown and hands the aspect to the actor. ProcessTurn counts the cooldown down.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    // Skill plunder that performs aspect actions
    public class SkillAspect : Plunder, SlotInterface, ActionInterface
    {

		/// <summary>
		/// Shared by all instances; set by SetupFactory, which must run before the factory is used.
		/// </summary>
		private static PlunderResource<SkillAspect, SkillAspectData>   s_resources;

        private SkillAspectData m_data;
		
		// cool down timer from last use
		private AssaultCoolDown	m_coolDown;

        /// <summary>
        /// Instances are created only through Factory.
        /// </summary>
        private SkillAspect() { }
		
        public static void SetupFactory ()
		{
            s_resources = new PlunderResource<SkillAspect, SkillAspectData>(Factory, SkillAspectData.RESOURCE_FOLDER);
			
			Plunder.AddFactory (typeof(SkillAspect), typeof(SkillAspectData), s_resources);
		}

		/// <summary>
		/// Needs an exact SkillAspectData type, and either no save or an exact PlunderSave; any
		/// other input logs an error and returns null.
		/// </summary>
		static SkillAspect Factory (ScriptableObject data, PlunderSave save)
		{
			SkillAspect plunder = null;
			
			if (data == null)
				Debug.LogError ("Skill aspect data missing");
			else if (data.GetType() != typeof(SkillAspectData))
				Debug.LogError ("Skill aspect data mismatch: " + data.GetType().Name);
			else if (save != null && save.GetType() != typeof(PlunderSave))
				Debug.LogError ("Skill aspect save mismatch: " + save.GetType().Name);
			else
			{
				plunder = new SkillAspect();
				
				plunder.InitializeSkillEffect (data as SkillAspectData);
			}
			
			return plunder;
        }


		void InitializeSkillEffect (SkillAspectData data)
		{
			InitializePlunder (data.name, data.plunder);

			m_data = data;

			// Starts ready for use with no cooldown.
			m_coolDown.Reset();
		}

		/// <summary>
		/// Only the type and data name are saved, so the cooldown is not kept across saves.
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
		/// The level check is needed because GetAspectLevel falls back to the lowest entry when the
		/// level is below every entry.
		/// </summary>
		bool SlotInterface.IsSlotAvailable (int level)
		{
            SkillAspectLevel aspectLevel = m_data.GetAspectLevel(level);

            return aspectLevel != null && aspectLevel.aspect != null && level >= aspectLevel.level;
        }

		SlotDisplay SlotInterface.GetSlotDisplay (int level)
		{
			SlotDisplay display = new SlotDisplay();

			display.icon = m_data.plunder.uiSprite;
			display.material = Master.instance.uiMaterial;

            SkillAspectLevel aspectLevel = m_data.GetAspectLevel(level);
            if (aspectLevel != null && aspectLevel.aspect != null && aspectLevel.aspect.slotDisplay)
                display.aspect = aspectLevel.aspect.iconSprite;
            else
                display.aspect = null;

            // With no entry or a zero cooldown, the slot shows as full with no rate text.
            if(aspectLevel != null && aspectLevel.coolDown > 0)
            {
                display.fill = m_coolDown.fill;
                // For example, a cooldown of 2.5 gives the text "t2.5".
                display.rate = "t" + aspectLevel.coolDown;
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
            SkillAspectLevel aspectLevel = m_data.GetAspectLevel(level);

            AspectInfo info = null;
            // Stays -1 when the data has no level entries.
            int skillLevel = -1;
            float coolDown = 0;
            if (aspectLevel != null)
            {
                info = aspectLevel.aspect;
                skillLevel = aspectLevel.level;
                coolDown = aspectLevel.coolDown;
            }

            SlotDetail detail = new SlotDetail(this, level, skillLevel, coolDown, true, m_data.description);
                        
            if(info != null)
                detail.SetOngoing("Defense", info);

			return detail.text;
        }

        List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
        {
			return new List<SlotValueData>();
        }

        #endregion

        // ActionInterface methods
        //

		#region ActionInterface

        bool ActionInterface.selfAction { get { return true; } }

        SlotDisplay ActionInterface.GetActionDisplay(int level)
        {
            return ((SlotInterface)this).GetSlotDisplay(level);
        }

        bool ActionInterface.ActionAvailable(Character actor, Attributes actorStats, Piece target, Attributes targetStats, out AssaultRollData rollData, out AssaultDamageData damageData)
        {
			SkillAspectLevel aspectLevel = m_data.GetAspectLevel(actor.level);

            rollData = new AssaultRollData();
            damageData = new AssaultDamageData();

            // Needs the same level check as IsSlotAvailable plus no active cooldown; the roll and
            // damage outputs stay empty because no roll is made.
            return aspectLevel != null && aspectLevel.aspect != null && actor.level >= aspectLevel.level && !m_coolDown.cooling;
        }

		Piece.Action ActionInterface.UseAction(Character actor, Piece target)
		{
			// Errors log and fall through to NONE; NONE is also returned when the level has no
			// aspect.
			if (!(actor is Player))
				Debug.LogError ("Skill aspect actor not player: " + actor.name);
			else if (m_coolDown.cooling)
				Debug.LogError ("Skill aspect cooling down: " + name);
			else
			{
				SkillAspectLevel aspectLevel = m_data.GetAspectLevel(actor.level);
				if (aspectLevel != null && aspectLevel.aspect != null)
				{
					// The cooldown starts before the action, so it is counted even if the action
					// does nothing.
					m_coolDown.Start (aspectLevel.coolDown);

					actor.HandleAspectAction(aspectLevel.aspect, m_data.animation, m_data.showTrail, m_data.audio);

                    return Piece.Action.ACTION_QUIET;
				}
			}

			return Piece.Action.NONE;
		}

		#endregion

		public override SlotInterface slotInterface { get { return this; } }
		
		public override bool ProcessTurn (float turnDeltaTime)
		{
			// Returns whatever the cooldown reports for this turn.
			return m_coolDown.Reduce (turnDeltaTime);
        }
    }
}
