using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// Ring data.
	/// </summary>
	public class RingData : ScriptableObject, SlotInterface
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/Rings";

		[SerializeField]
		private PlunderData.Origin m_origin;
		[SerializeField]
		private PlunderData m_plunder = null;
		
		[SerializeField]
		private BoostData m_boost = null;

		/// <summary>
		/// Plunder data.
		/// </summary>
		public PlunderData plunder { get { return m_plunder; } }
		/// <summary>
		/// Boost template.
		/// </summary>
		public BoostData boost { get { return m_boost; } }

		/// <summary>
		/// Slot, cost and display name all read m_plunder, so every ring asset needs one assigned.
		/// </summary>
		SlotData.Kind SlotInterface.slot { get { return m_plunder.slot; } }
		/// <summary>
		/// Prefixing the concrete type name keeps this key distinct from other slot assets with the
		/// same asset name.
		/// </summary>
		string SlotInterface.slotKey { get { return GetType().Name + ":" + base.name; } }
		PlunderData.Origin SlotInterface.slotOrigin { get { return m_origin; } }
		int SlotInterface.slotCost { get { return m_plunder.GetBoostCost(m_boost); } }
		string SlotInterface.slotDisplayName { get { return m_plunder.GetDisplayName(m_boost); } }
		bool SlotInterface.IsSlotAvailable(int level) { return true; } // all rings available whenever they appear
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{	// plunder icon, aspect animation and bonus percentage
			SlotDisplay slot;
			slot = new SlotDisplay();
			slot.icon = m_plunder.uiSprite;
			// A ring without a boost falls back to the shared master UI material and shows an
			// empty rate.
			slot.material = m_boost != null ? m_boost.aspectAnim.uiMaterial : Master.instance.uiMaterial;
			slot.fill = 1f;
			slot.aspect = null;
			slot.rate = m_boost != null ? "+" + m_boost.bonus : string.Empty;
			return slot;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// slot detail handles all levels of detail
			SlotDetail slot = new SlotDetail(this, m_boost);
			// handle ring specificities: no guarantee of boost and no level display
			slot.SetBoostOnly(m_boost);
			slot.SetResistance(m_boost);
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			// none for now (always the same as rate element above)
			return new List<SlotValueData>();
		}

		/// <summary>
		/// Accumulate ring traits for character generation.
		/// </summary>
		/// <param name="traits">Accumulation object.</param>
		public void AccumulateTraits(Attributes traits)
		{
			// A ring with no boost adds no traits or resists.
			if (m_boost != null)
			{
				traits.TuneTraits(m_boost.baseTraits);
				traits.TuneResists(m_boost.baseResists);
			}
		}

		string SlotInterface.name { get { return base.name; } }
	}

	/// <summary>
	/// A list of ring variants for instantiation.
	/// </summary>
	public class RingList : ScriptableObject, SlotListInterface
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/Rings";

		[SerializeField]
		private SlotData.Kind m_slot;
		[SerializeField]
		private string m_listName = null;
		[SerializeField]
		private Sprite m_listIcon = null;
		[SerializeField]
		private List<RingData> m_rings = null;

		/// <summary>
		/// List slot kind.
		/// </summary>
		public SlotData.Kind slot { get { return m_slot; } }
		/// <summary>
		/// List name.
		/// </summary>
		public string listName { get { return m_listName; } }
		/// <summary>
		/// List icon.
		/// </summary>
		public Sprite listIcon { get { return m_listIcon; } }

		/// <summary>
		/// Get all items in this list not in inventory.
		/// </summary>
		/// <param name="inventory">Inventory list.</param>
		public List<SlotInterface> GetListItems(List<Plunder> inventory)
		{
			List<SlotInterface> list = new List<SlotInterface>();
			// Only the first inventory item's slot is checked. On a mismatch it logs and returns
			// an empty list.
			if (inventory != null && inventory.Count > 0 && inventory[0].slotInterface.slot != m_slot)
			{
				Debug.LogError("RingList slot mismatch: " + inventory[0].slotInterface.slot);
				return list;
			}
			foreach (RingData data in m_rings)
			{
				bool dupe = false;
				if (inventory != null)
				{
					foreach (Plunder plunder in inventory)
					{
						// Matching is by asset name alone, so any inventory item with this ring's
						// name hides it.
						if (plunder.slotInterface.name == data.name)
						{
							// duplicate
							dupe = true;
							break;
						}
					}
				}
				if (!dupe)
				{
					list.Add(data);
				}
			}
			return list;
		}

		string SlotListInterface.name { get { return base.name; } }
	}
}
