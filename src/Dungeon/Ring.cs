using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// Ring item.
	/// </summary>
	public class Ring : Plunder, SlotInterface
	{
		/// <summary>
		/// Initialized to factory function.
		/// </summary>
		private static PlunderResource<Ring, RingData> s_resources = null;

		/// <summary>
		/// Data template.
		/// </summary>
		private RingData m_data = null;
		/// <summary>
		/// The same object as m_data, held as SlotInterface so the slot members below forward to
		/// the data.
		/// </summary>
		private SlotInterface m_dataSlot = null;

		/// <summary>
		/// Created only by the factory.
		/// </summary>
		private Ring() { }

		/// <summary>
		/// Called at application startup by Master.
		/// </summary>
		public static void SetupFactory()
		{
			// Must run before any Ring is made through the plunder factories.
			s_resources = new PlunderResource<Ring, RingData>(Factory, RingData.RESOURCE_FOLDER);
			AddFactory(typeof(Ring), typeof(RingData), s_resources);
		}

		/// <summary>
		/// Factory function from generic (ScriptableObject, PlunderSave).
		/// </summary>
		/// <param name="data">ScriptableObject.</param>
		/// <param name="save">Save state.</param>
		private static Ring Factory(ScriptableObject data, PlunderSave save)
		{
			// Logs and returns null on missing data, a non-RingData asset, or a save of a derived
			// type. A null save is accepted.
			Ring instance = null;
			if (data == null) Debug.LogError("Ring data missing");
			else if (data.GetType() != typeof(RingData)) Debug.LogError("Ring data mismatch: " + data.GetType().Name);
			else if (save != null && save.GetType() != typeof(PlunderSave)) Debug.LogError("Ring save mismatch: " + save.GetType().Name);
			else
			{
				instance = new Ring();
				instance.InitializeRing(data as RingData, save);
			}
			return instance;
		}

		/// <summary>
		/// Set up.
		/// </summary>
		/// <param name="data">RingData.</param>
		/// <param name="save">Save state.</param>
		private void InitializeRing(RingData data, PlunderSave save)
		{
			InitializePlunder(data.name, data.plunder);
			m_data = data;
			m_dataSlot = m_data;
		}

		/// <summary>
		/// Returns serialized state.
		/// </summary>
		public override PlunderSave GetSave()
		{
			// Variant is the data asset's name.
			return new PlunderSave
			{
				type = GetType().Name,
				variant = m_data.name
			};
		}

		/// <summary>
		/// Only slot is public. The other SlotInterface members are explicit and are reached
		/// through slotInterface, which returns this ring.
		/// </summary>
		public SlotData.Kind slot { get { return m_dataSlot.slot; } }
		string SlotInterface.slotKey { get { return m_dataSlot.slotKey; } }
		PlunderData.Origin SlotInterface.slotOrigin { get { return m_dataSlot.slotOrigin; } }
		int SlotInterface.slotCost { get { return m_dataSlot.slotCost; } }
		string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
		bool SlotInterface.IsSlotAvailable(int level) { return m_dataSlot.IsSlotAvailable(level); }
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{
			return m_dataSlot.GetSlotDisplay(level);
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{
			return m_dataSlot.GetSlotDetail(level, attributes);
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			return m_dataSlot.GetSlotValues(level, attributes);
		}

		public override SlotInterface slotInterface { get { return this; } }
		public override void AccumulateTraits(Attributes traits)
		{
			m_data.AccumulateTraits(traits);
		}
	}
}
