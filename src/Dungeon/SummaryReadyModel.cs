/*
 * Shows and edits the player's readied slots in a tab panel. TabInitialize binds each slot model
 * and auto-use checkbox to the inventory slot with the same index, and that index comes back as
 * the callback parameter; opening the tab refreshes them all. Selecting a slot opens a chooser of
 * skills and scrolls plus an empty choice. The chosen plunder is written back through
 * ReadyPlunder, after which the panel and the scene's actions are refreshed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	public class SummaryReadyModel : TabPanelModel
	{
		//---------------------------------------------------------------------

		[SerializeField] [Header("Slots")]
		private ReadySlotModels[] m_readySlots;

		[SerializeField]
		[Header("Popups")] private ChooserModel m_chooserModel;

		private Player m_player;

		//---------------------------------------------------------------------

		public override bool TabInitialize(TabBarModel tabBar)
		{
			m_player = GameScene.instance.player;

			for (int i = 0; i < m_readySlots.Length; i++)
			{
				var ready = m_player.inventory.GetReadySlot(i);
				m_readySlots[i].slotModel.Initialize(m_player, BoolActive.ACTIVE, SlotData.Kind.SKILL, ready.plunder, String.Empty, OnSlotSelect, i);
				// The checkbox is active only while the slot holds a plunder.
				m_readySlots[i].checkModel.Initialize(ready.plunder != null ? BoolActive.ACTIVE : BoolActive.INACTIVE, i, ready.autoUse, OnAutoToggle);
			}

			return base.TabInitialize(tabBar);
		}

		protected override bool DoOpen()
		{
			RefreshAll();
			return base.DoOpen();
		}

		//---------------------------------------------------------------------

		private void RefreshAll()
		{
			for (int i = 0; i < m_readySlots.Length; i++)
			{
				var ready = m_player.inventory.GetReadySlot(i);
				m_readySlots[i].slotModel.Refresh(BoolActive.ACTIVE, ready.plunder);
				m_readySlots[i].checkModel.Refresh(ready.plunder != null ? BoolActive.ACTIVE : BoolActive.INACTIVE, ready.autoUse);
			}
		}

		private void OnSlotSelect(SlotInterface slotObj, System.Object parameter)
		{
			List<Plunder> choices = new List<Plunder>();
			// The leading null lets the player clear the slot.
			choices.Add(null);
			choices.AddRange(m_player.inventory.GetSlotChoices(SlotData.Kind.SKILL));
			choices.AddRange(m_player.inventory.GetSlotChoices(SlotData.Kind.SCROLL));
			m_chooserModel.Open(m_player, SlotData.Kind.SKILL, choices, String.Empty, SlotChoiceResult, parameter);
		}

		private void SlotChoiceResult(SlotData.Kind slot, bool cancelled, Plunder choice, System.Object parameter)
		{
			if (!cancelled)
			{
				// The slot is read, edited and written back whole through ReadyPlunder.
				var ready = m_player.inventory.GetReadySlot((int)parameter);
				ready.plunder = choice;
				ready.action = choice as ActionInterface;
				// Auto-use survives a change only if it was on and the new choice is not empty, so
				// clearing a slot always turns it off.
				ready.autoUse = ready.autoUse && choice != null;
				m_player.inventory.ReadyPlunder((int)parameter, ready);
				RefreshAll();
				GameScene.instance.RefreshActions();
			}
		}

		private void OnAutoToggle(int readySlot, bool toggle)
		{
			// Only the flag changes; the plunder and action are written back as they were.
			var ready = m_player.inventory.GetReadySlot(readySlot);
			ready.autoUse = toggle;
			m_player.inventory.ReadyPlunder(readySlot, ready);
			GameScene.instance.RefreshActions();
		}
	}
}
