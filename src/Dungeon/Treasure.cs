/*
 * A plunder holding gold and rubies, built by a factory registered for TreasureData. The amounts
 * come from a save when there is one, otherwise from the data asset, and GetSave writes them back.
 * Pay spends gold first and breaks rubies only for what is left. The treasure is also its own slot
 * interface, valued at its total in gold.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	public class Treasure : Plunder, SlotInterface
	{
		public const int GOLD_PER_RUBY = 100;
		public const int CASH_OUT_PERCENT = 25;

		private static PlunderResource<Treasure, TreasureData> s_resources;

		private TreasureData m_data;
		private int m_gold;
		private int m_ruby;

		private Treasure() { }

		public int gold { get { return m_gold; } }
		public int ruby { get { return m_ruby; } }
		/// <summary>
		/// Rubies count at GOLD_PER_RUBY each: 50 gold and 2 rubies give 250.
		/// </summary>
		public int convertedGold { get { return m_gold + RubyToGold(m_ruby); } }

		public static void SetupFactory()
		{
			s_resources = new PlunderResource<Treasure, TreasureData>(Factory, TreasureData.RESOURCE_FOLDER);
			AddFactory(typeof(Treasure), typeof(TreasureData), s_resources);
		}

		private static Treasure Factory(ScriptableObject data, PlunderSave save)
		{
			Treasure treasure = null;
			// Returns null after logging when the data is missing or not exactly TreasureData, or
			// when the save is a type derived from PlunderSave.
			if(data == null) Debug.LogError("Treasure data missing");
			else if(data.GetType() != typeof(TreasureData)) Debug.LogError("Treasure data mismatch: " + data.GetType().Name);
			else if(save != null && save.GetType() != typeof(PlunderSave)) Debug.LogError("Treasure save mismatch: " + save.GetType().Name);
			else
			{
				treasure = new Treasure();
				treasure.InitializeTreasure(data as TreasureData, save);
			}
			return treasure;
		}

		private void InitializeTreasure(TreasureData data, PlunderSave save)
		{
			InitializePlunder(data.name, data.plunder);
			m_data = data;
			// A save replaces both amounts together; a save with 0 gives 0, not the asset's
			// amount.
			m_gold = (save != null) ? save.gold : data.gold;
			m_ruby = (save != null) ? save.ruby : data.ruby;
		}

		public override PlunderSave GetSave()
		{
			PlunderSave save = new PlunderSave();
			save.type = GetType().Name;
			save.variant = m_data.name;
			save.gold = m_gold;
			save.ruby = m_ruby;
			return save;
		}

		/// <summary>
		/// Integer division truncates: a slot cost of 250 gives 62.
		/// </summary>
		public static int CashOutGold(SlotInterface slot) { return (slot.slotCost * CASH_OUT_PERCENT) / 100; }
		/// <summary>
		/// Truncates: 250 gold gives 2 rubies.
		/// </summary>
		public static int GoldToRuby(int gold) { return gold / GOLD_PER_RUBY; }
		public static int RubyToGold(int ruby) { return ruby * GOLD_PER_RUBY; }

		public void Add(Treasure treasure) { Add(treasure.gold, treasure.ruby); }
		public void Add(int gold, int ruby) { m_gold += gold; m_ruby += ruby; }

		public bool Pay(int cost)
		{
			// The check uses the converted total, so gold and rubies together can cover a cost.
			if(cost > convertedGold) return false;

			// spend gold first and break just enough rubies for the rest
			m_gold -= cost;
			if(m_gold < 0)
			{
				// This is a ceiling division of the shortfall. With gold 30, rubies 2 and cost
				// 180, gold drops to -150, rubies = (99+150)/100 = 2, and the result is 0 rubies
				// and 50 gold.
				int rubies = (GOLD_PER_RUBY - 1 - m_gold) / GOLD_PER_RUBY;
				m_ruby -= rubies;
				m_gold += RubyToGold(rubies);
			}
			return true;
		}

		SlotData.Kind SlotInterface.slot { get { return SlotData.Kind.NONE; } }
		string SlotInterface.slotKey { get { return null; } } // never in the folio
		PlunderData.Origin SlotInterface.slotOrigin { get { return PlunderData.Origin.COMMON; } }
		/// <summary>
		/// The slot cost is the converted total, so CashOutGold on this treasure gives 25% of it.
		/// </summary>
		int SlotInterface.slotCost { get { return convertedGold; } }
		string SlotInterface.slotDisplayName { get { return m_data.plunder.GetDisplayName(null); } }
		bool SlotInterface.IsSlotAvailable(int level) { return true; }
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{
			SlotDisplay display = new SlotDisplay();
			display.icon = m_data.plunder.uiSprite;
			display.material = Master.instance.uiMaterial;
			display.fill = 1f;
			display.aspect = null;
			display.rate = convertedGold.ToString();
			return display;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{
			SlotDetail detail = new SlotDetail(m_data.plunder.GetDisplayName(null));
			detail.SetText("Gold", m_gold.ToString());
			detail.SetText("Rubies", m_ruby.ToString());
			return detail.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes) { return new List<SlotValueData>(); }

		public override SlotInterface slotInterface { get { return this; } }
	}
}
