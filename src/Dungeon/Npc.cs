/*
 * Places a non-player character in a dungeon that the player can use once. AddNpc builds it from a
 * monster entry, creates the monster instance and model, parents the model under the piece's
 * render root facing the spawn rotation, and registers it in a static list. DestroyInstances
 * releases everything in that list. The npc can only be targeted from within menu range, and only
 * while no monster is left. Using it hands control to GameScene.NpcActivated, and
 * CompleteUsedAction later marks it used so it no longer offers its icon.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;
using FunTileCore;

namespace Dungeon
{
	//
	// CHARACTER (quest and mission npc)
	//

	public class Npc : Character
	{
		private const double MENU_RANGE_SQUARE = 1.5 * 1.5;	// 1.5 meters

		static private List<Npc> s_npcs = new List<Npc>();

		private MonsterEntry     m_entry;				// npc monster entry
		private MonsterInterface m_npcInstance;			// npc monster instance
		private AnimationModel   m_animationModel;		// npc model
		private Sprite           m_useIcon;				// use action icon
		private bool             m_used;				// used action completed
		private TargetRing       m_targetRing;			// target ring
		private bool             m_npcAdded;			// npc added to list

		private Npc()
		{
		}

		//
		// Piece properties
		//
		public override bool targetable
		{
			get { return true; }
		}

		//
		// INITIALIZE/DESTROY - Instances of Npc class (Character)
		//
		static public Npc AddNpc(ref RoleLocation location, MonsterEntry entry, MonsterName named, Sprite useIcon)
		{
			// A null entry yields null, so nothing is created or registered.
			if(entry == null) { return null; }

			Npc cache = new Npc();
			cache.InitializeNpc(location, entry, named, useIcon);

			cache.ListAdd();

			return cache;
		}

		static public void DestroyInstances()
		{
			// Walks from the end so the loop stays valid if releasing an npc removes it from
			// s_npcs.
			for(int ii = s_npcs.Count-1; ii >= 0; ii--)
			{
				s_npcs[ii].Release();
			}
		}

		private void InitializeNpc(RoleLocation location, MonsterEntry entry, MonsterName named, Sprite useIcon)
		{
			m_entry = entry;
			m_npcInstance = m_entry.template.Instantiate(m_entry, named);
			m_animationModel = m_npcInstance.model;
			m_useIcon = useIcon;

			// The character name joins the display name with the spawn position, which keeps
			// same-named npcs at different positions apart.
			InitializeCharacter(m_npcInstance.displayName + location.position, location.position, m_animationModel, m_entry.template.scale);

			render = false;
			m_animationModel.transform.parent = renderParent.self.transform;
			m_animationModel.transform.localPosition = Vector3.zero;
			// The model's rotation is the spawn rotation plus 270 degrees, the same offset
			// ChangeFace adds to GetFace.
			m_animationModel.transform.eulerAngles = new Vector3(0.0f, 0.0f, location.rotation + 270.0f);
		}

		protected override void Release()
		{
			// The guard stops the instance from being released twice; the target ring and base
			// release still run each time.
			if(m_npcInstance != null)
			{
				m_npcInstance.Release();
				m_npcInstance = null;
				m_animationModel = null;
			}
			DisableTarget();

			base.Release();
		}

		//
		// Piece methods
		//
		protected override void ListAdd()
		{
			base.ListAdd();

			// The flag keeps one list entry per npc; a repeat add only logs a warning, after the
			// base list add has already run.
			if(!m_npcAdded)
			{
				s_npcs.Add(this);
				m_npcAdded = true;
			}
			else { Debug.LogWarning("Npc not added: "+name); }
		}

		protected override void ListRemove()
		{
			if(m_npcAdded)
			{
				s_npcs.Remove(this);
				m_npcAdded = false;
			}
			else { Debug.LogWarning("Npc not removed: "+name); }

			base.ListRemove();
		}

		public override string displayName
		{
			get { return m_npcInstance.displayName; }
		}

		public override void DisableTarget()
		{
			if(m_targetRing != null)
			{
				m_targetRing.Release();
				m_targetRing = null;
			}
		}

		public override bool EnableTarget(Int2 fromPosition)
		{
			// talks once no monster is left (MissionRescueTracker: a rescue before every captor is destroyed is an error)
			if(m_used || !InMenuRange(fromPosition) || Monster.monsters.Count > 0)
			{
				// Any failing condition also drops a ring that is already showing.
				DisableTarget();
				return false;
			}

			// Target ring
			if(m_targetRing == null)
			{
				// Created on first targeting; later calls reuse it but switch it off until
				// IsUsable turns it on.
				m_targetRing = new TargetRing(targetColor,renderParent);
			}
			else
			{
				m_targetRing.SetEnable(false);
			}

			return true;
		}

		public override Sprite IsUsable(Int2 userPos, bool enable)
		{
			// Only a targeted npc, one with a ring, is usable; once used it offers no icon, though
			// the ring still follows enable.
			if(m_targetRing != null)
			{
				m_targetRing.SetEnable(enable);
				return m_used ? null : m_useIcon;
			}
			Debug.LogError(name+" not interactive");

			return null;
		}

		public override Action HandleUsedAction(out ConfirmationData confirmationData)
		{
			confirmationData = null;

			// A second use only logs an error; m_used is set later, by CompleteUsedAction, not
			// here.
			if(m_used)
			{
				Debug.LogError(name+" already used");
				return Action.NONE;
			}

			GameScene.instance.NpcActivated(this);

			return Action.ACTION_QUIET;
		}

		//
		// Character methods
		//
		public override int level
		{
			get { return m_entry.level; }
		}

		protected override float stepTime
		{
			get { return m_npcInstance.stepDelay; }
		}

		public override void ChangeFace(Int2 dir)
		{
			m_animationModel.transform.eulerAngles = new Vector3(0.0f, 0.0f, GetFace(dir) + 270.0f);
		}

		//
		// PUBLIC METHODS
		//
		public void CompleteUsedAction()
		{
			// From here EnableTarget refuses this npc and IsUsable returns no icon.
			m_used = true;
			GameScene.instance.UpdateSight();
		}

		private bool InMenuRange(Int2 userPos)
		{
			// Compares squared distances: a diagonal neighbour at 2 ≤ 2.25 is in range, while a
			// cell two steps straight away, at 4, is not.
			return userPos.SquareDistanceTo(mapPosition) <= MENU_RANGE_SQUARE;
		}
	}
}
