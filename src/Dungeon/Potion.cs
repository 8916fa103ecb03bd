using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// Potion item.
	/// </summary>
	public class Potion : Plunder, SlotInterface
	{
		/// <summary>
		/// Initialized to factory function.
		/// </summary>
		private static PlunderResource<Potion, PotionData> s_resources = null;

		/// <summary>
		/// Data template.
		/// </summary>
		private PotionData m_data = null;
		/// <summary>
		/// The same object as m_data, held as SlotInterface because PotionData implements those
		/// members explicitly.
		/// </summary>
		private SlotInterface m_dataSlot = null;

		/// <summary>
		/// Remaining uses.
		/// </summary>
		private int m_uses = 0;

		/// <summary>
		/// Created only by the factory.
		/// </summary>
		private Potion() { }

		/// <summary>
		/// Remaining uses.
		/// </summary>
		public int uses { get { return m_uses; } }

		/// <summary>
		/// Called at application startup by Master.
		/// </summary>
		public static void SetupFactory()
		{
			s_resources = new PlunderResource<Potion, PotionData>(Factory, PotionData.RESOURCE_FOLDER);
			AddFactory(typeof(Potion), typeof(PotionData), s_resources);
		}

		/// <summary>
		/// Factory function from generic (ScriptableObject, PlunderSave).
		/// </summary>
		/// <param name="data">ScriptableObject.</param>
		/// <param name="save">Save state.</param>
		private static Potion Factory(ScriptableObject data, PlunderSave save)
		{
			Potion instance = null;
			// Requires the exact data type, so subclasses are rejected. Any mismatch is logged and
			// returns null. A null save is allowed and starts from base uses.
			if (data == null) Debug.LogError("Potion data missing");
			else if (data.GetType() != typeof(PotionData)) Debug.LogError("Potion data mismatch: " + data.GetType().Name);
			else if (save != null && save.GetType() != typeof(PlunderSave)) Debug.LogError("Potion save mismatch: " + save.GetType().Name);
			else
			{
				instance = new Potion();
				instance.InitializePotion(data as PotionData, save);
			}
			return instance;
		}

		/// <summary>
		/// Set up.
		/// </summary>
		/// <param name="data">PotionData.</param>
		/// <param name="save">Save state.</param>
		private void InitializePotion(PotionData data, PlunderSave save)
		{
			InitializePlunder(data.name, data.plunder);
			m_data = data;
			m_dataSlot = m_data;
			// Saved uses take precedence over the template's base uses.
			if (save != null) m_uses = save.uses;
			else m_uses = m_data.baseUses;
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
				uses = m_uses
			};
		}

		SlotData.Kind SlotInterface.slot { get { return m_dataSlot.slot; } }
		string SlotInterface.slotKey { get { return m_dataSlot.slotKey; } }
		PlunderData.Origin SlotInterface.slotOrigin { get { return m_dataSlot.slotOrigin; } }
		/// <summary>
		/// Cost per use grows with player level: base 10, level 2, 3 uses gives (10 + 20) * 3 = 90.
		/// Without a player save it is 10 * 3 = 30, and no uses gives 0.
		/// </summary>
		int SlotInterface.slotCost
		{
			get
			{	// bonus to cost for each remaining use
				PlayerSave player = Master.instance.GetPlayerSave();
				int cost = m_dataSlot.slotCost;
				if (player != null)
				{
					int level = player.CalculateLevel();
					cost += m_dataSlot.slotCost * level;
				}
				return cost * m_uses;
			}
		}
		string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
		bool SlotInterface.IsSlotAvailable(int level) { return m_dataSlot.IsSlotAvailable(level); }
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{	// tweak rate display to be specific to this potion
			SlotDisplay slot = m_dataSlot.GetSlotDisplay(level);
			// PotionData builds a new SlotDisplay on every call, so overwriting rate affects only
			// this result.
			slot.rate = "#" + m_uses;
			return slot;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// list heal effect with cost adjusted by level
			SlotDetail slot = new SlotDetail(m_data.plunder.GetDisplayName(null));
			// Per-use cost is base * (level + 1), the same figure slotCost multiplies by the uses.
			slot.SetHeal(m_uses, m_dataSlot.slotCost * (level + 1));
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			return m_dataSlot.GetSlotValues(level, attributes);
		}

		public override SlotInterface slotInterface { get { return this; } }
		/// <summary>
		/// Any potion counts as a duplicate, so potions are merged by adding uses rather than kept
		/// separately.
		/// </summary>
		public override bool IsExactDuplicate(Plunder plunder)
		{	// match any potion regardless of origin or level
			return plunder is Potion;
		}

		/// <summary>
		/// Add uses to this potion.
		/// </summary>
		/// <param name="potion">Potion.</param>
		public void Add(Potion potion) { Add(potion.uses); }
		/// <summary>
		/// Uses are summed with no upper bound.
		/// </summary>
		public void Add(int uses) { m_uses += uses; }
	}

	/// <summary>
	/// Potion data.
	/// </summary>
	public class PotionData : ScriptableObject, SlotInterface
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/Potions";

		[SerializeField]
		private PlunderData m_plunder = null;
		
		[SerializeField, Header("Usage")]
		private Sprite m_healIcon = null;
		[SerializeField]
		private int m_baseUses = 0;

		/// <summary>
		/// Plunder data.
		/// </summary>
		public PlunderData plunder { get { return m_plunder; } }
		/// <summary>
		/// Starting/drop uses.
		/// </summary>
		public int baseUses { get { return m_baseUses; } }

		SlotData.Kind SlotInterface.slot { get { return m_plunder.slot; } }
		string SlotInterface.slotKey { get { return null; } } // never blocked
		PlunderData.Origin SlotInterface.slotOrigin { get { return PlunderData.Origin.COMMON; } }
		int SlotInterface.slotCost { get { return m_plunder.baseCost; } }
		string SlotInterface.slotDisplayName { get { return m_plunder.GetDisplayName(null); } }
		bool SlotInterface.IsSlotAvailable(int level) { return true; } // always available; show at all times
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{	// use plunder icon and heal icon as rate
			SlotDisplay slot;
			slot = new SlotDisplay();
			slot.icon = m_plunder.uiSprite;
			slot.material = Master.instance.uiMaterial;
			slot.fill = 1f;
			slot.aspect = null;
			slot.rate = "#" + m_baseUses;
			return slot;

		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// list heal effect of base uses (level unknown so always list level 0 cost)
			SlotDetail slot = new SlotDetail(m_plunder.GetDisplayName(null));
			// Level 0 cost: slotCost here is the plain base cost, which matches base * (0 + 1).
			slot.SetHeal(m_baseUses, ((SlotInterface)this).slotCost);
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			List<SlotValueData> values = new List<SlotValueData>();
			values.Add(new SlotValueData(m_healIcon, string.Empty));
			return values;
		}

		/// <summary>
		/// Set potion parameters.
		/// </summary>
		/// <param name="uses">Uses.</param>
		public void Initialize(int uses)
		{
			m_baseUses = uses;
			// Renames through the referenced PlunderData asset, so anything sharing that asset
			// sees the new name. 1 gives "Potion"; 0 or 3 give "0 Potions" or "3 Potions".
			if (m_baseUses != 1) m_plunder.SetDisplay(m_baseUses + " Potions", null);
			else m_plunder.SetDisplay("Potion", null);
		}

		string SlotInterface.name { get { return base.name; } }
	}
}
