using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// Quest item.
	/// </summary>
	public class QuestItem : Plunder, SlotInterface
	{
		/// <summary>
		/// Initialized to factory function.
		/// </summary>
		private static PlunderResource<QuestItem, QuestItemData> s_resources = null;

		/// <summary>
		/// Data template.
		/// </summary>
		/// <value>The data.</value>
		private QuestItemData m_data = null;
		/// <summary>
		/// Template slot.
		/// </summary>
		private SlotInterface m_dataSlot = null;

		/// <summary>
		/// Created only by the factory.
		/// </summary>
		private QuestItem() { }

		/// <summary>
		/// Template access.
		/// </summary>
		public QuestItemData data { get { return m_data; } }

		/// <summary>
		/// Called at application startup by Master.
		/// </summary>
		public static void SetupFactory()
		{
			s_resources = new PlunderResource<QuestItem, QuestItemData>(Factory, QuestItemData.RESOURCE_FOLDER);
			AddFactory(typeof(QuestItem), typeof(QuestItemData), s_resources);
		}

		/// <summary>
		/// Factory function from generic (ScriptableObject, PlunderSave).
		/// </summary>
		/// <param name="data">ScriptableObject.</param>
		/// <param name="save">Save state.</param>
		private static QuestItem Factory(ScriptableObject data, PlunderSave save)
		{
			QuestItem instance = null;
			// Exact type match only. Mismatches are logged and return null.
			if (data == null) Debug.LogError("QuestItem data missing");
			else if (data.GetType() != typeof(QuestItemData)) Debug.LogError("QuestItem data mismatch: " + data.GetType().Name);
			else if (save != null && save.GetType() != typeof(PlunderSave)) Debug.LogError("QuestItem save mismatch: " + save.GetType().Name);
			else
			{
				instance = new QuestItem();
				instance.InitializeQuestItem(data as QuestItemData, save);
			}
			return instance;
		}

		/// <summary>
		/// Set up.
		/// </summary>
		/// <param name="data">QuestItemData.</param>
		/// <param name="save">Save state.</param>
		private void InitializeQuestItem(QuestItemData data, PlunderSave save)
		{
			InitializePlunder(data.name, data.plunder);
			m_data = data;
			// The save is ignored: quest items keep no per-instance state, and GetSave always
			// writes 0 uses.
			m_dataSlot = m_data;
		}

		/// <summary>
		/// Returns serialized state.
		/// </summary>
		public override PlunderSave GetSave()
		{
			return new PlunderSave
			{
				type = GetType().Name,
				variant = m_data.name,
				uses = 0 // reserved
			};
		}

		SlotData.Kind SlotInterface.slot { get { return m_dataSlot.slot; } }
		string SlotInterface.slotKey { get { return m_dataSlot.slotKey; } } // only one instance
		PlunderData.Origin SlotInterface.slotOrigin { get { return m_dataSlot.slotOrigin; } }
		/// <summary>
		/// Reads the base cost directly; this is the same value the data's slotCost returns.
		/// </summary>
		int SlotInterface.slotCost { get { return m_data.plunder.baseCost; } }
		string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
		bool SlotInterface.IsSlotAvailable(int level) { return m_dataSlot.IsSlotAvailable(level); }
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{
			SlotDisplay slot = m_dataSlot.GetSlotDisplay(level);
			// Quest items show no rate or count.
			slot.rate = string.Empty;
			return slot;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// inherit slot detail showing plunder details only
			SlotDetail slot = new SlotDetail(this, ((SlotInterface)this).slotCost);
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			return m_dataSlot.GetSlotValues(level, attributes);
		}

		public override SlotInterface slotInterface { get { return this; } }
		/// <summary>
		/// Always logs and refuses, since a quest item never meets an upgrade.
		/// </summary>
		public override bool UpgradeCondition(Plunder plunder)
		{	// quest items always unique, never duplicated
			Debug.LogError("QuestItem upgrade unexpected");
			return false;
		}
	}

	/// <summary>
	/// QuestItem data.
	/// </summary>
	public class QuestItemData : ScriptableObject, SlotInterface
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/QuestItems";
		
		[SerializeField]
		private PlunderData m_plunder = null;
		
		/// <summary>
		/// Plunder data.
		/// </summary>
		public PlunderData plunder { get { return m_plunder; } }

		SlotData.Kind SlotInterface.slot { get { return m_plunder.slot; } }
		/// <summary>
		/// The key is the type name plus the asset name, e.g. "QuestItemData:" followed by the
		/// asset's name, so each asset has its own key.
		/// </summary>
		string SlotInterface.slotKey { get { return GetType().Name + ":" + base.name; } }
		/// <summary>
		/// Shown as "Quest Reward" in the plunder scene unless already owned.
		/// </summary>
		PlunderData.Origin SlotInterface.slotOrigin { get { return PlunderData.Origin.QUEST; } }
		int SlotInterface.slotCost { get { return m_plunder.baseCost; } }
		string SlotInterface.slotDisplayName { get { return m_plunder.GetDisplayName(null); } }
		bool SlotInterface.IsSlotAvailable(int level) { return true; } // always available; show at all times
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{	// plunder information flows directly to the slot
			SlotDisplay slot;
			slot = new SlotDisplay();
			slot.icon = m_plunder.uiSprite;
			slot.material = Master.instance.uiMaterial;
			slot.fill = 1f;
			slot.aspect = null;
			slot.rate = string.Empty;
			return slot;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// show plunder details only via SlotDetail
			SlotDetail slot = new SlotDetail(this, ((SlotInterface)this).slotCost);
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			return new List<SlotValueData>();
		}

		string SlotInterface.name { get { return base.name; } }
	}
}
