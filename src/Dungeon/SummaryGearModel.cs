/*
 * Shows the gear tab as six slot widgets, one each for helmet, armor, boots, ring, main hand and
 * off hand. TabInitialize binds each widget to its kind and the inventory's current selection.
 * DoOpen refreshes all six from the inventory. Clicking a slot opens the chooser with the
 * inventory's choices for that kind. A confirmed choice is written to the inventory, then every
 * slot and the scene's actions are refreshed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon
{
	/// <summary>
	/// Pairs a slot widget with an AutoCheckModel so both can be set up together in the inspector.
	/// </summary>
	[Serializable]
	public struct ReadySlotModels
	{
		[SerializeField] private SlotModel m_slotModel;
		[SerializeField] private AutoCheckModel m_checkModel;

		public SlotModel slotModel
		{
			get { return m_slotModel; }
		}

		public AutoCheckModel checkModel
		{
			get { return m_checkModel; }
		}
	}

	public class SummaryGearModel : TabPanelModel
	{
		//---------------------------------------------------------------------

		[SerializeField] [Header("Slots")]
		private SlotModel m_helmet;

		[SerializeField] private SlotModel m_armor;
		[SerializeField] private SlotModel m_boot;
		[SerializeField] private SlotModel m_rightHand;
		[SerializeField] private SlotModel m_leftHand;
		[SerializeField] private SlotModel m_ring;

		[SerializeField]
		[Header("Popups")] private ChooserModel m_chooserModel;

		private Player m_player;

		//---------------------------------------------------------------------

		public override bool TabInitialize(TabBarModel tabBar)
		{
			// The player must be captured first, because InitializeSlot reads its inventory.
			m_player = GameScene.instance.player;

			InitializeSlot(SlotData.Kind.HELMET, m_helmet);
			InitializeSlot(SlotData.Kind.ARMOR, m_armor);
			InitializeSlot(SlotData.Kind.BOOT, m_boot);
			InitializeSlot(SlotData.Kind.RING, m_ring);
			InitializeSlot(SlotData.Kind.PRIMARY, m_rightHand);
			InitializeSlot(SlotData.Kind.OFF_HAND, m_leftHand);

			// The base setup runs only after all six slots are bound.
			return base.TabInitialize(tabBar);
		}

		protected override bool DoOpen()
		{
			RefreshAll();
			return base.DoOpen();
		}

		protected override void DoClose()
		{
			base.DoClose();
		}

		//---------------------------------------------------------------------

		private void RefreshAll()
		{
			RefreshSlot(m_helmet);
			RefreshSlot(m_armor);
			RefreshSlot(m_boot);
			RefreshSlot(m_ring);
			RefreshSlot(m_rightHand);
			RefreshSlot(m_leftHand);
		}

		private void InitializeSlot(SlotData.Kind kind, SlotModel slot)
		{
			int count;
			var plunder = m_player.inventory.GetSlotSelection(kind, out count);
			// Only a selected item makes the slot active. An empty slot is passed as INACTIVE,
			// which SlotModel renders as not clickable.
			var active = (plunder != null ? BoolActive.ACTIVE : BoolActive.INACTIVE);
			slot.Initialize(m_player, active, kind, plunder, String.Empty, OnSlotSelect, null);
		}

		private void RefreshSlot(SlotModel slot)
		{
			int count;
			// Uses the kind fixed at initialization, so each widget keeps asking for the same
			// equipment kind.
			var plunder = m_player.inventory.GetSlotSelection(slot.slot, out count);
			var active = (plunder != null ? BoolActive.ACTIVE : BoolActive.INACTIVE);
			slot.Refresh(active, plunder);
		}

		private void OnSlotSelect(SlotInterface slotObj, System.Object parameter)
		{
			if (slotObj != null)
			{
				List<Plunder> choices = m_player.inventory.GetSlotChoices(slotObj.slot);
				// The chooser reports back through SlotChoiceResult, with a null parameter.
				m_chooserModel.Open(m_player, slotObj.slot, choices, String.Empty, SlotChoiceResult, null);
			}
			else
			{
				Debug.LogWarning("Slot select plunder null");
			}
		}

		private void SlotChoiceResult(SlotData.Kind slot, bool cancelled, Plunder choice, System.Object parameter)
		{
			// A cancelled choice changes nothing and skips the refresh.
			if (!cancelled)
			{
				m_player.inventory.SelectPlunder(slot, choice);
				RefreshAll();
				// The scene's actions are refreshed too, since the equipped gear has changed.
				GameScene.instance.RefreshActions();
			}
		}
	}
}
