using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	/// <summary>
	/// Scroll item.
	/// </summary>
	public class Scroll : Plunder, SlotInterface, ActionInterface, AssaultInterface
	{
		/// <summary>
		/// Initialized to factory function.
		/// </summary>
		private static PlunderResource<Scroll, ScrollData> s_resources = null;

		/// <summary>
		/// Data template.
		/// </summary>
		private ScrollData m_data = null;
		/// <summary>
		/// The same object as m_data, typed as SlotInterface, because ScrollData implements those
		/// members explicitly and they are only reachable through the interface.
		/// </summary>
		private SlotInterface m_dataSlot = null;

		/// <summary>
		/// Remaining uses.
		/// </summary>
		private int m_uses = 0;

		/// <summary>
		/// Created only by the factory.
		/// </summary>
		private Scroll() { }

		/// <summary>
		/// Remaining uses.
		/// </summary>
		public int uses { get { return m_uses; } }

		/// <summary>
		/// Called at application startup by Master.
		/// </summary>
		public static void SetupFactory()
		{
			s_resources = new PlunderResource<Scroll, ScrollData>(Factory, ScrollData.RESOURCE_FOLDER);
			AddFactory(typeof(Scroll), typeof(ScrollData), s_resources);
		}

		/// <summary>
		/// Factory function from generic (ScriptableObject, PlunderSave).
		/// </summary>
		/// <param name="data">ScriptableObject.</param>
		/// <param name="save">Save state.</param>
		private static Scroll Factory(ScriptableObject data, PlunderSave save)
		{
			Scroll instance = null;
			// Only the exact ScrollData type is accepted, so subclasses are rejected. The save
			// must be null or exactly PlunderSave. On any mismatch the error is logged and null is
			// returned.
			if (data == null) Debug.LogError("Scroll data missing");
			else if (data.GetType() != typeof(ScrollData)) Debug.LogError("Scroll data mismatch: " + data.GetType().Name);
			else if (save != null && save.GetType() != typeof(PlunderSave)) Debug.LogError("Scroll save mismatch: " + save.GetType().Name);
			else
			{
				instance = new Scroll();
				instance.InitializeScroll(data as ScrollData, save);
			}
			return instance;
		}

		/// <summary>
		/// Set up.
		/// </summary>
		/// <param name="data">ScrollData.</param>
		/// <param name="save">Save state.</param>
		private void InitializeScroll(ScrollData data, PlunderSave save)
		{
			InitializePlunder(data.name, data.plunder);
			m_data = data;
			m_dataSlot = m_data;
			// A loaded scroll keeps its saved uses. A new one starts with the template's base
			// uses.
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
		/// The cost includes the refill value of the remaining uses, so it drops as uses are spent.
		/// </summary>
		int SlotInterface.slotCost { get { return m_data.plunder.baseCost + m_data.RefillUseCost(m_uses); } }
		string SlotInterface.slotDisplayName { get { return m_dataSlot.slotDisplayName; } }
		bool SlotInterface.IsSlotAvailable(int level) { return m_dataSlot.IsSlotAvailable(level); }
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{	// update remaining uses
			SlotDisplay slot = m_dataSlot.GetSlotDisplay(level);
			// Overrides the template's base-use count with the uses left, e.g. "#3".
			slot.rate = "#" + m_uses;
			return slot;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// add attack effect to plunder detail text with uses and refill cost
			SlotDetail slot = new SlotDetail(this, ((SlotInterface)this).slotCost);
			slot.SetAttack(m_data.assault, null, SlotDetail.CoolDown.HIDE, m_uses, m_data.baseUses);
			slot.SetDamage(m_data.assault.damage, attributes, null);
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			return m_dataSlot.GetSlotValues(level, attributes);
		}

		bool ActionInterface.selfAction { get { return false; } }
		SlotDisplay ActionInterface.GetActionDisplay(int level) { return ((SlotInterface)this).GetSlotDisplay(level); }
		bool ActionInterface.ActionAvailable(Character actor, Attributes actorStats, Piece target, Attributes targetStats, out AssaultRollData rollData, out AssaultDamageData damageData)
		{
			// Requires an assaultable target and at least one use left. Otherwise both out values
			// are returned as defaults.
			if (target != null && target.assaultable && m_uses > 0)
			{
				float distance = actor.mapPosition.PathDistanceTo(target.mapPosition);
				if (m_data.assault.AssaultInRange(target, distance))
				{
					rollData = m_data.assault.CalculateAttack(this, actor.level, actorStats, targetStats);
					damageData = m_data.assault.damage.CalculateDamage(actorStats, null, null, targetStats);
					return true;
				}
			}
			rollData = new AssaultRollData();
			damageData = new AssaultDamageData();
			return false;
		}
		Piece.Action ActionInterface.UseAction(Character actor, Piece target)
		{
			if (target == null || !target.assaultable) Debug.LogError("Scroll target invalid: " + name);
			else if (m_uses < 1) Debug.LogError("Scroll has no uses left: " + name);
			else
			{
				// The use is spent before the assault runs. At zero, a player's inventory drops
				// the scroll, but this last assault is still handled.
				-- m_uses;
				if (uses <= 0 && actor is Player) (actor as Player).inventory.RemoveUnusable(this);
				return actor.HandleAssaultAction(target, this);
			}
			return Piece.Action.NONE;
		}

		BoostData AssaultInterface.boostData { get { return null; } }
		AssaultSkill AssaultInterface.GetSkillBoost(int level) { return null; }
		AssaultData AssaultInterface.GetAssaultData(int level) { return m_data.assault; }
		bool AssaultInterface.GetAnimation(out string animation, out bool showTrail)
		{
			if (!string.IsNullOrEmpty(m_data.animation))
			{	// play animation when used
				animation = m_data.animation;
				showTrail = m_data.showTrail;
				return true;
			}
			animation = string.Empty;
			showTrail = false;
			return false;
		}
		void AssaultInterface.AssaultComplete() { }
		
		public override SlotInterface slotInterface { get { return this; } }
		public override bool UpgradeCondition(Plunder plunder)
		{
			// Only raises this scroll's uses to a duplicate's higher count. An equal or lower
			// count returns false without change, and a non-duplicate logs an error.
			if (plunder is Scroll && IsExactDuplicate(plunder))
			{
				Scroll scroll = plunder as Scroll;
				if (scroll.m_uses > m_uses)
				{	// adjusts this scroll's count to be no less
					m_uses = scroll.m_uses;
					return true;
				}
			}
			else Debug.LogError("Scroll upgrade mismatch: " + plunder.name);
			return false;
		}
	}

	/// <summary>
	/// Scroll data.
	/// </summary>
	public class ScrollData : ScriptableObject, SlotInterface
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/Scrolls";
		
		[SerializeField]
		private PlunderData m_plunder = null;
		
		[SerializeField, Header("Projectile")]
		private AssaultData m_projectile = null;
		
		[SerializeField, Header("Scroll")]
		private int m_baseUses = 0;
		[SerializeField]
		private float m_damageCost = 0f;
		
		[SerializeField, Header("Biped")]
		private string m_animation = null; // name of animation state
		[SerializeField]
		private bool m_showTrail = false; // show weapon trail during animation

		/// <summary>
		/// Plunder data.
		/// </summary>
		public PlunderData plunder { get { return m_plunder; } }
		/// <summary>
		/// Projectile data.
		/// </summary>
		public AssaultData assault { get { return m_projectile; } }
		/// <summary>
		/// Starting uses.
		/// </summary>
		public int baseUses { get { return m_baseUses; } }

		/// <summary>
		/// Effect animation.
		/// </summary>
		public string animation { get { return m_animation; } }
		/// <summary>
		/// Effect trail.
		/// </summary>
		public bool showTrail { get { return m_showTrail; } }

		SlotData.Kind SlotInterface.slot { get { return m_plunder.slot; } }
		string SlotInterface.slotKey { get { return GetType().Name + ":" + base.name; } }
		PlunderData.Origin SlotInterface.slotOrigin { get { return PlunderData.Origin.COMMON; } }
		/// <summary>
		/// The template is priced as a full scroll, refill value of all base uses included.
		/// </summary>
		int SlotInterface.slotCost { get { return m_plunder.baseCost + RefillUseCost(m_baseUses); } }
		string SlotInterface.slotDisplayName { get { return m_plunder.GetDisplayName(null); } }
		bool SlotInterface.IsSlotAvailable(int level) { return true; } // always available; show at all times
		SlotDisplay SlotInterface.GetSlotDisplay(int level)
		{	// use plunder icon and damage aspect as bonus
			SlotDisplay slot;
			slot = new SlotDisplay();
			slot.icon = m_plunder.uiSprite;
			slot.material = Master.instance.uiMaterial;
			slot.fill = 1f;
			AspectInfo aspect = m_projectile.damage.aspect;
			if (aspect != null && aspect.slotDisplay) slot.aspect = aspect.iconSprite;
			else slot.aspect = null;
			// The template has no spent state, so it shows base uses.
			slot.rate = "#" + baseUses;
			return slot;
		}
		string SlotInterface.GetSlotDetail(int level, Attributes attributes)
		{	// list attack effect of base uses against basic enemy and refill cost
			SlotDetail slot = new SlotDetail(this, ((SlotInterface)this).slotCost);
			slot.SetAttack(m_projectile, null, SlotDetail.CoolDown.HIDE, m_baseUses, m_baseUses);
			slot.SetDamage(m_projectile.damage, attributes, null);
			return slot.text;
		}
		List<SlotValueData> SlotInterface.GetSlotValues(int level, Attributes attributes)
		{
			return m_projectile.damage.GetDamageValues(attributes, null);
		}

		/// <summary>
		/// Gets the cost of refilling unexpended uses.
		/// </summary>
		/// <returns>The use cost.</returns>
		/// <param name="uses">Remaining uses.</param>
		public int RefillUseCost(int uses)
		{
			// Returns zero when base uses are below 1. Otherwise rawDamage × damageCost × uses is
			// rounded half up for non-negative values: 10 × 0.25 × 3 = 7.5 gives 8.
			if (m_baseUses < 1) return 0;
			return (int)((m_projectile.damage.rawDamage * m_damageCost * uses) + .5f);
		}

		string SlotInterface.name { get { return base.name; } }
	}

	/// <summary>
	/// A list of scroll variants for instantiation.
	/// </summary>
	public class ScrollList : ScriptableObject, SlotListInterface
	{
		public const string RESOURCE_FOLDER = "Dungeon/Plunders/Scrolls";

		[SerializeField]
		private SlotData.Kind m_slot;
		[SerializeField]
		private string m_listName = null;
		[SerializeField]
		private Sprite m_listIcon = null;
		[SerializeField]
		private List<ScrollData> m_scrolls = null;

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
			// Only the first item's slot is checked, so the inventory is taken to hold a single
			// slot kind. A null or empty inventory skips the check.
			if (inventory != null && inventory.Count > 0 && inventory[0].slotInterface.slot != m_slot)
			{
				Debug.LogError("ScrollList slot mismatch: " + inventory[0].slotInterface.slot);
				return list;
			}
			foreach (ScrollData data in m_scrolls)
			{
				bool dupe = false;
				if (inventory != null)
				{
					foreach (Plunder plunder in inventory)
					{
						// Matching is by name only, so any owned copy hides the entry regardless
						// of its remaining uses.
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
