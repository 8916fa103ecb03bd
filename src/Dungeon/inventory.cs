/*
 * Tracks everything a player carries in one list per slot kind, where index 0 is the equipped
 * choice and the rest sit in the bag, plus a single stacked Potion, a Treasure purse and
 * READY_MAXIMUM readied action slots. Items enter through AddPlunder, which banks coins, stacks
 * potions, turns exact duplicates into cash or upgrades, or packs the item. Public callers such as
 * the constructor, AddDrop and BuyItem then react to its Acquire result. Whenever the item at
 * index 0 may change, CalculateTraitTunes rebuilds the shared Attributes and the player's skin is
 * refreshed. GetSave, SetReadySaves and GetReadySaves convert to and from PlayerSave records.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	public class Inventory
	{
		/// <summary>
		/// Number of countable items (those not of quest or mission origin) a slot list may hold
		/// before AddPlunder reports PACK_OVER. Items are still appended beyond it.
		/// </summary>
		public const int SLOT_MAXIMUM = 8;
		/// <summary>
		/// Size of m_readied; SetReadySaves and GetReadySaves always walk exactly this many slots.
		/// </summary>
		public const int READY_MAXIMUM = 4;

		/// <summary>
		/// AddPlunder outcome: NONE for rejected input, CASH for treasure or an item turned into
		/// money, PACK when appended, PACK_OVER when appended to a list already at SLOT_MAXIMUM,
		/// and UPGRADE when the held duplicate's UpgradeCondition returned true.
		/// </summary>
		private enum Acquire { NONE, CASH, PACK, PACK_OVER, UPGRADE }
		/// <summary>
		/// ENABLED lets AddPlunder convert items into CASH according to the player's sell settings.
		/// </summary>
		public enum AutoSell { DISABLED, ENABLED }
		private class CashOutData
		{
			private Drop m_newDrop;
			private List<Plunder> m_plunders;
			public CashOutData(Drop newDrop, List<Plunder> plunders) { m_newDrop = newDrop; m_plunders = plunders; }
			public Drop newDrop { get { return m_newDrop; } }
			public List<Plunder> plunders { get { return m_plunders; } }
		}

		private Player m_player;
		private Attributes m_attributes;

		// Convention is to store items in list where list[0] is equiped and all are in the bag
		private List<Plunder> m_potions = new List<Plunder>();
		/// <summary>
		/// The single potion stack, kept as m_potions[0]; potions are counted by uses, not by list
		/// entries.
		/// </summary>
		private Potion m_potion;
		private List<Plunder> m_helmets = new List<Plunder>();
		private List<Plunder> m_armors = new List<Plunder>();
		private List<Plunder> m_boots = new List<Plunder>();
		private List<Plunder> m_primaries = new List<Plunder>();
		private List<Plunder> m_offHands = new List<Plunder>();
		private List<Plunder> m_rings = new List<Plunder>();
		private List<Plunder> m_scrolls = new List<Plunder>();
		private List<Plunder> m_skills = new List<Plunder>();
		private List<Plunder> m_strongSkills = new List<Plunder>();
		private List<Plunder> m_questItems = new List<Plunder>();

		/// <summary>
		/// Only items from the scroll or skill slots can be stored here, as enforced by
		/// ReadyPlunder.
		/// </summary>
		private ReadySlot[] m_readied = new ReadySlot[Inventory.READY_MAXIMUM];
		private Treasure m_treasure;

		/// <summary>
		/// The empty potion is listed first so that CollectPotion always has a stack to add into.
		/// Saved plunder then goes through AddPlunder with auto-sell off, so saved potions and
		/// treasure merge into the starting objects and duplicates are dropped without payout.
		/// Readied slots are restored afterwards through SetReadySaves, which needs these items
		/// already in their lists.
		/// </summary>
		public Inventory(Player player, List<PlunderSave> save)
		{
			m_player = player;
			m_attributes = new Attributes();
			m_potion = Plunder.GetByData(Master.instance.emptyPotion) as Potion;
			m_potions.Add(m_potion);
			m_treasure = Plunder.GetByData(Master.instance.emptyTreasure) as Treasure;

			foreach(PlunderSave plunderSave in save)
			{
				Plunder plunder = Plunder.GetBySave(plunderSave);
				if(plunder != null)
				{
					List<Plunder> junk; FunSound.SoundClip junkSound;
					AddPlunder(plunder, Inventory.AutoSell.DISABLED, out junk, out junkSound);
				}
			}
			// Traits are computed once after all items are loaded rather than per item.
			CalculateTraitTunes();
		}

		public Potion potion { get { return m_potion; } }
		public Treasure treasure { get { return m_treasure; } }
		public Attributes attributes { get { return m_attributes; } }

		/// <summary>
		/// The potion and treasure go first as single entries. Each following list is written in
		/// order with index 0 first, so reloading through the constructor appends the items in the
		/// same order and keeps the same equipped choice.
		/// </summary>
		public List<PlunderSave> GetSave()
		{
			List<PlunderSave> save = new List<PlunderSave>();

			save.Add(m_potion.GetSave());
			save.Add(m_treasure.GetSave());
			foreach(Plunder plunder in m_helmets) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_armors) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_boots) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_primaries) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_offHands) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_rings) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_scrolls) save.Add(plunder.GetSave());
			foreach(Plunder plunder in m_questItems) save.Add(plunder.GetSave());
			return save;
		}

		/// <summary>
		/// Rebuilds each ready slot by matching the saved plunder against items already held, so
		/// the slot references the inventory's own object rather than a parsed copy. Saved entries
		/// beyond READY_MAXIMUM are ignored after a warning. Missing entries, unmatched items and
		/// items not available at the player's level leave that slot empty.
		/// </summary>
		public void SetReadySaves(List<ReadySave> save)
		{
			if(save.Count > Inventory.READY_MAXIMUM) Debug.LogWarning("Inventory save readied list too large: " + save.Count + ">" + Inventory.READY_MAXIMUM);

			for(int i=0;i<Inventory.READY_MAXIMUM;i++)
			{
				ReadySlot ready = new ReadySlot();
				ready.plunder = null;
				ready.action = null;
				ready.autoUse = false;

				if(i < save.Count)
				{
					ReadySave readySave = save[i];
					if(readySave.plunder != null)
					{
						// Parsed only for comparison with IsExactDuplicate; this object itself is
						// never stored.
						Plunder plunder = Plunder.GetBySave(readySave.plunder);
						if(plunder != null && plunder.slotInterface != null && plunder.slotInterface.IsSlotAvailable(m_player.level))
						{
							List<Plunder> selections = GetSlotChoices(plunder.slotInterface.slot);
							foreach(Plunder selection in selections)
							{
								if(plunder.IsExactDuplicate(selection))
								{
									if(selection is ActionInterface)
									{
										ready.plunder = selection;
										ready.action = selection as ActionInterface;
										ready.autoUse = readySave.autoUse;
									}
									else
									{
										Debug.LogWarning("Inventory save readied not action: " + plunder.name + "(" + plunder.slotInterface.slot + "[" + selections.Count + "])");
									}
									// Stops at the first exact duplicate even when it is not an
									// action, which leaves the slot empty.
									break;
								}
							}

							if(ready.plunder == null) Debug.LogWarning("Inventory save readied not found: " + plunder.name + "(" + plunder.slotInterface.slot + "[" + selections.Count + "])");
						}
						else
						{
							Debug.LogWarning("Inventory save readied invalid: " + readySave.plunder.type + "." + readySave.plunder.variant);
						}
					}
				}

				// Cleared slots also go through ReadyPlunder. A filled slot still faces its
				// slot-kind checks, and an entry that fails them is not stored.
				ReadyPlunder(i, ready);
			}
		}

		public List<ReadySave> GetReadySaves()
		{
			List<ReadySave> save = new List<ReadySave>();
			// One record per slot in index order, so reloading maps each record back to the same
			// index.
			for(int i=0;i<Inventory.READY_MAXIMUM;i++) save.Add(m_readied[i].GetSave());
			return save;
		}

		/// <summary>
		/// Returns true if any item in the listed slots reports processing this turn. The potion
		/// stack and the treasure are not ticked.
		/// </summary>
		public bool ProcessTurn(float turnDeltaTime)
		{
			// probably more processing than we really need, but its easier and more readable
			bool processed = false;
			processed |= ProcessTurn(turnDeltaTime, m_helmets);
			processed |= ProcessTurn(turnDeltaTime, m_armors);
			processed |= ProcessTurn(turnDeltaTime, m_boots);
			processed |= ProcessTurn(turnDeltaTime, m_primaries);
			processed |= ProcessTurn(turnDeltaTime, m_offHands);
			processed |= ProcessTurn(turnDeltaTime, m_rings);
			processed |= ProcessTurn(turnDeltaTime, m_scrolls);
			processed |= ProcessTurn(turnDeltaTime, m_skills);
			processed |= ProcessTurn(turnDeltaTime, m_questItems);
			processed |= ProcessTurn(turnDeltaTime, m_strongSkills);
			return processed;
		}

		/// <summary>
		/// Index 0 is the equipped item. selections receives the list size, which is 0, with a null
		/// result, for an empty or unknown slot.
		/// </summary>
		public Plunder GetSlotSelection(SlotData.Kind slot, out int selections)
		{
			List<Plunder> collection = GetSlotChoices(slot);
			selections = collection.Count;
			return (collection.Count > 0) ? collection[0] : null;
		}

		/// <summary>
		/// Returns the live list, so callers that modify it change the inventory directly. Unknown
		/// kinds get a new empty list that is not kept.
		/// </summary>
		public List<Plunder> GetSlotChoices(SlotData.Kind slot) { switch(slot)
		{
			case SlotData.Kind.HELMET: return m_helmets;
			case SlotData.Kind.ARMOR: return m_armors;
			case SlotData.Kind.BOOT: return m_boots;
			case SlotData.Kind.PRIMARY: return m_primaries;
			case SlotData.Kind.OFF_HAND: return m_offHands;
			case SlotData.Kind.RING: return m_rings;
			case SlotData.Kind.POTION: return m_potions;
			case SlotData.Kind.SCROLL: return m_scrolls;
			case SlotData.Kind.SKILL: return m_skills;
			case SlotData.Kind.QUEST_ITEM: return m_questItems;
			case SlotData.Kind.SKILL_STRONG: return m_strongSkills;
			default: return new List<Plunder>();
		}}

		/// <summary>
		/// An out-of-range index yields an empty slot instead of throwing.
		/// </summary>
		public ReadySlot GetReadySlot(int index)
		{
			if(index < 0 || index >= Inventory.READY_MAXIMUM)
			{
				Debug.LogError("GetReadySlot index invalid: " + index);
				ReadySlot dud = new ReadySlot(); dud.plunder = null; dud.action = null; dud.autoUse = false;
				return dud;
			}

			return m_readied[index];
		}

		/// <summary>
		/// A non-null plunder must belong to the requested slot kind. Potions are refused, and a
		/// null plunder returns false through the private overload.
		/// </summary>
		public bool SelectPlunder(SlotData.Kind slot, Plunder plunder)
		{
			if(plunder != null && plunder.slotInterface.slot != slot) { Debug.LogError("Selected gadget slot mismatch: " + plunder.slotInterface.slot + " != " + slot); return false; }

			switch(slot)
			{
				case SlotData.Kind.HELMET: return SelectPlunder(plunder, m_helmets);
				case SlotData.Kind.ARMOR: return SelectPlunder(plunder, m_armors);
				case SlotData.Kind.BOOT: return SelectPlunder(plunder, m_boots);
				case SlotData.Kind.PRIMARY: return SelectPlunder(plunder, m_primaries);
				case SlotData.Kind.OFF_HAND: return SelectPlunder(plunder, m_offHands);
				case SlotData.Kind.RING: return SelectPlunder(plunder, m_rings);
				case SlotData.Kind.SCROLL: return SelectPlunder(plunder, m_scrolls);
				case SlotData.Kind.SKILL: return SelectPlunder(plunder, m_skills);
				case SlotData.Kind.QUEST_ITEM: return SelectPlunder(plunder, m_questItems);
				case SlotData.Kind.SKILL_STRONG: return SelectPlunder(plunder, m_strongSkills);
				case SlotData.Kind.POTION: Debug.LogError("No potion selection"); break;
				default: Debug.LogError("Selected gadget unknown: " + slot); break;
			}

			return false;
		}

		/// <summary>
		/// Only scroll or skill items that carry an action may be readied. Clearing a slot also
		/// wipes its action and auto-use flag before it is stored, warning if either was set.
		/// </summary>
		public bool ReadyPlunder(int index, ReadySlot ready)
		{
			if(index < 0 || index >= Inventory.READY_MAXIMUM) { Debug.LogError("Readied index invalid: " + index); return false; }

			if(ready.plunder != null)
			{
				if(ready.action == null) { Debug.LogError("Readied action missing: " + ready.plunder.name); return false; }
				if(ready.plunder.slotInterface == null) { Debug.LogError("Readied gadget invalid: " + ready.plunder.name); return false; }
				if(ready.plunder.slotInterface.slot != SlotData.Kind.SCROLL && ready.plunder.slotInterface.slot != SlotData.Kind.SKILL) { Debug.LogError("Readied gadget slot invalid: " + ready.plunder.slotInterface.slot); return false; }
			}
			else
			{
				if(ready.action != null) Debug.LogWarning("Readied clear has action: " + index);
				if(ready.autoUse) Debug.LogWarning("Readied clear has auto use: " + index);
				ready.action = null;
				ready.autoUse = false;
			}

			m_readied[index] = ready;
			return true;
		}

		/// <summary>
		/// A drop, when given, overrides the plunder argument. On UPGRADE the picked-up item's
		/// value is paid out, traits are recomputed and the drop makes two moves. PACK and
		/// PACK_OVER recompute traits and make one move. CASH pays out anything but treasure and
		/// makes the other move. Every drop is then released, the sound played and the HUD
		/// refreshed.
		/// </summary>
		public void AddDrop(Inventory.AutoSell autoSell, Plunder plunder, Drop drop)
		{
			if(drop != null)
			{
				if(plunder != null && plunder != drop.plunder) Debug.LogWarning("AddPlunder punder mismatch");
				plunder = drop.plunder;
			}
			else if(plunder == null) return;

			List<Plunder> collection; FunSound.SoundClip soundClip;
			Acquire acquire = AddPlunder(plunder, autoSell, out collection, out soundClip);
			switch(acquire)
			{
				case Inventory.Acquire.UPGRADE:
				{
					CashOutPlunder(plunder);
					CalculateTraitTunes();
					m_player.SetBipedSkin();
					if(drop != null)
					{
						float zoomDistance = GameScene.instance.zoomDistance;
						drop.QueueMove(new Vector3(-zoomDistance, -zoomDistance, 0.0f));
						drop.QueueMove(new Vector3(-zoomDistance, zoomDistance, 0.0f));
					}
				}
				break;

				case Inventory.Acquire.PACK:
				case Inventory.Acquire.PACK_OVER:
				{
					CalculateTraitTunes();
					m_player.SetBipedSkin();
					if(drop != null)
					{
						float zoomDistance = GameScene.instance.zoomDistance;
						drop.QueueMove(new Vector3(-zoomDistance, -zoomDistance, 0.0f));
					}
				}
				break;

				case Inventory.Acquire.CASH:
				{
					// AddPlunder has already added treasure to the purse, so cashing it out here
					// would count it twice.
					if(!(plunder is Treasure)) CashOutPlunder(plunder);
					if(drop != null)
					{
						float zoomDistance = GameScene.instance.zoomDistance;
						drop.QueueMove(new Vector3(-zoomDistance, zoomDistance, 0.0f));
					}
				}
				break;
			}

			if(drop != null) drop.QueueRelease();
			if(soundClip != null) GameScene.instance.PlaySound(soundClip);
			GameScene.instance.UpdateHud();
		}

		/// <summary>
		/// Refuses when converted gold is below the item's slot cost. Auto-sell is off, so only a
		/// duplicate yields CASH. CASH and NONE return false without charging; the other results
		/// charge the slot cost.
		/// </summary>
		public bool BuyItem(Plunder plunder, out FunSound.SoundClip soundClip)
		{
			soundClip = null;
			if(plunder == null) return false;
			if(m_treasure.convertedGold < plunder.slotInterface.slotCost) { Debug.LogError("BuyItem too expensive"); return false; }

			List<Plunder> collection;
			Acquire acquire = AddPlunder(plunder, Inventory.AutoSell.DISABLED, out collection, out soundClip);
			if(acquire == Inventory.Acquire.CASH) { Debug.LogError("BuyItem inventory item exists"); return false; }
			if(acquire == Inventory.Acquire.UPGRADE) { Debug.LogError("BuyItem inventory upgraded item lost"); }
			else if(acquire == Inventory.Acquire.PACK || acquire == Inventory.Acquire.PACK_OVER)
			{
				CalculateTraitTunes();
				m_player.SetBipedSkin();
				if(acquire == Inventory.Acquire.PACK_OVER) Debug.LogError("BuyItem inventory over slot limit");
			}
			else { Debug.LogError("BuyItem inventory item upgraded"); return false; }

			m_treasure.Pay(plunder.slotInterface.slotCost);
			return true;
		}

		/// <summary>
		/// Matches by reference, not by IsExactDuplicate. The item's value goes to the purse and
		/// the item is cleared from every ready slot. Traits are recomputed because removing index
		/// 0 promotes the next item to equipped.
		/// </summary>
		public bool SellItem(Plunder plunder)
		{
			if(plunder == null) return false;

			List<Plunder> collection = GetSlotChoices(plunder.slotInterface.slot);
			for(int i=0;i<collection.Count;i++)
			{
				if(collection[i] == plunder)
				{
					CashOutPlunder(plunder);
					RemoveReadyPlunder(plunder);
					collection.RemoveAt(i);
					CalculateTraitTunes();
					m_player.SetBipedSkin();
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Results are ignored, so duplicates of items already held are dropped without payment.
		/// </summary>
		public void AddLevelEquipment(List<Plunder> equipment)
		{
			List<Plunder> junk; FunSound.SoundClip junkSound;
			foreach(Plunder plunder in equipment)
			{
				AddPlunder(plunder, Inventory.AutoSell.DISABLED, out junk, out junkSound);
			}
		}

		/// <summary>
		/// Tops the stack up to the minimum: 1 use with a minimum of 3 adds 2. A stack already at
		/// or above the minimum is left alone.
		/// </summary>
		public void SetMinimumPotions(int minimum)
		{
			if(m_potion.uses < minimum) m_potion.Add(minimum - m_potion.uses);
		}

		/// <summary>
		/// Removes by reference. If that empties the list, the slot's default item from SlotData is
		/// added so that the slot still has an equipped entry.
		/// </summary>
		public void RemoveUnusable(Plunder plunder)
		{
			if(plunder == null) return;

			SlotData.Kind kind = plunder.slotInterface.slot;
			SlotData slotData = SlotData.GetData(kind);

			List<Plunder> collection = GetSlotChoices(kind);
			bool modified = false;

			for(int i=collection.Count-1;i>=0;i--)
			{
				if(collection[i] == plunder)
				{
					RemoveReadyPlunder(plunder);
					collection.RemoveAt(i);
					modified = true;
					break;
				}
			}

			if(modified)
			{
				if(collection.Count < 1 && slotData != null && slotData.defaultItem != null)
				{
					Plunder unusable = Plunder.GetByData(slotData.defaultItem);
					if(unusable != null) collection.Add(unusable);
					else Debug.LogError("Could not create default item: " + slotData.defaultItem.name);
				}

				CalculateTraitTunes();
				m_player.SetBipedSkin();
			}
		}

		/// <summary>
		/// Treasure is banked and potions are stacked at once. For other kinds the matching list is
		/// scanned: an exact duplicate returns UPGRADE or CASH without being added. Auto-sell may
		/// then turn spells or common, +1 or +2 gadgets into CASH according to the player's
		/// settings. Otherwise the item is appended, and it becomes equipped only if the list was
		/// empty.
		/// </summary>
		private Acquire AddPlunder(Plunder plunder, Inventory.AutoSell autoSell, out List<Plunder> plunders, out FunSound.SoundClip soundClip)
		{
			plunders = null;
			soundClip = null;
			if(plunder == null) { Debug.LogError("AddPlunder item missing"); return Inventory.Acquire.NONE; }

			if(plunder is Treasure)
			{
				m_treasure.Add(plunder as Treasure);
				soundClip = GetGameSound(Master.Sounds.COIN_PICKUP);
				if(GameScene.instance != null) GameScene.instance.UpdateHud();
				return Acquire.CASH;
			}

			switch(plunder.slotInterface.slot)
			{
				case SlotData.Kind.POTION:
					CollectPotion(plunder);
					soundClip = GetGameSound(Master.Sounds.POTION_PICKUP);
					return Acquire.PACK;

				case SlotData.Kind.HELMET: plunders = m_helmets; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.ARMOR: plunders = m_armors; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.BOOT: plunders = m_boots; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.PRIMARY: plunders = m_primaries; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.OFF_HAND: plunders = m_offHands; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.RING: plunders = m_rings; soundClip = GetGameSound(Master.Sounds.RING_PICKUP); break;
				case SlotData.Kind.SCROLL: plunders = m_scrolls; soundClip = GetGameSound(Master.Sounds.SCROLL_PICKUP); break;
				case SlotData.Kind.SKILL: plunders = m_skills; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.QUEST_ITEM: plunders = m_questItems; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;
				case SlotData.Kind.SKILL_STRONG: plunders = m_strongSkills; soundClip = GetGameSound(Master.Sounds.ITEM_PICKUP); break;

				default: Debug.LogError("Unkown plunder type: " + plunder.GetType()); return Acquire.NONE;
			}

			int packed = 0;
			for(int i=0;i<plunders.Count;i++)
			{
				if(plunders[i].IsExactDuplicate(plunder))
				{
					// The coin sound replaces the pickup sound because a duplicate becomes money
					// in either outcome.
					soundClip = GetGameSound(Master.Sounds.COIN_PICKUP);
					if(plunders[i].UpgradeCondition(plunder)) return Acquire.UPGRADE;
					return Acquire.CASH;
				}

				PlunderData.Origin origin = plunders[i].slotInterface.slotOrigin;
				// Quest and mission items do not count toward the limit. For example, 8 entries
				// with one from a quest count as 7, so the next item still returns PACK.
				if(origin != PlunderData.Origin.QUEST && origin != PlunderData.Origin.MISSION) packed++;
			}

			if(autoSell == Inventory.AutoSell.ENABLED)
			{
				// A spell is a scroll, or a secondary item whose first assault is magic. Spells
				// follow only the sell-spells setting and never reach the gadget rules below.
				if((plunder is Scroll) || ((plunder is Secondary) && (plunder as AssaultInterface).GetAssaultData(0).attack == TraitInfo.Kind.MAGIC))
				{
					if(PlayerSettingModel.sellSpells) { soundClip = GetGameSound(Master.Sounds.COIN_PICKUP); return Acquire.CASH; }
				}
				else if(plunder is Gadget)
				{
					BoostData boost = ((Gadget)plunder).boost;
					if(boost == null && PlayerSettingModel.sellCommon) { soundClip = GetGameSound(Master.Sounds.COIN_PICKUP); return Acquire.CASH; }
					if(boost != null && boost.bonus == 1 && PlayerSettingModel.sellPlus1) { soundClip = GetGameSound(Master.Sounds.COIN_PICKUP); return Acquire.CASH; }
					if(boost != null && boost.bonus == 2 && PlayerSettingModel.sellPlus2) { soundClip = GetGameSound(Master.Sounds.COIN_PICKUP); return Acquire.CASH; }
				}
			}

			plunders.Add(plunder);
			// PACK_OVER means the list already held SLOT_MAXIMUM countable items before this one
			// was added.
			return (packed >= Inventory.SLOT_MAXIMUM) ? Acquire.PACK_OVER : Acquire.PACK;
		}

		/// <summary>
		/// Returns null when no Master instance exists; AddDrop then plays no sound.
		/// </summary>
		private FunSound.SoundClip GetGameSound(Master.Sounds sound) { if(Master.instance != null) return Master.instance.GetSound(sound); return null; }

		private void CashOutGadgetResult(SlotData.Kind slot, bool cancelled, Plunder plunder, object parameter)
		{
			// object is saved so that we can cash out a different item rather than the new one we just acquired
			CashOutData cashOutData = parameter as CashOutData;
			for(int i=0;i<cashOutData.plunders.Count;i++)
			{
				if(cashOutData.plunders[i] == plunder)
				{
					cashOutData.plunders[i] = cashOutData.newDrop.plunder; // replace item with newly acquired drop
					if(plunder == cashOutData.newDrop.plunder) Debug.LogError("New plunder already in inventory!"); // but this should not happen
					break; // replace plunder that is cashed out
				}
			}

			CashOutPlunder(plunder);
			m_player.SetBipedSkin();
			float zoomDistance = GameScene.instance.zoomDistance;
			if(plunder != cashOutData.newDrop.plunder) cashOutData.newDrop.QueueMove(new Vector3(-zoomDistance, -zoomDistance, 0.0f));
			cashOutData.newDrop.QueueMove(new Vector3(-zoomDistance, zoomDistance, 0.0f));
			cashOutData.newDrop.QueueRelease();
		}

		/// <summary>
		/// Puts the passed object at index 0 and moves the old equipped item into the matched
		/// position, so [A,B,C] with C selected becomes [C,B,A]. Returns false when the match is
		/// already at index 0, telling callers nothing changed.
		/// </summary>
		private bool SelectPlunder(Plunder plunder, List<Plunder> plunders)
		{
			if(plunder == null) return false;

			for(int m=plunders.Count,i=0;i<m;i++)
			{
				if(plunders[i].IsExactDuplicate(plunder))
				{
					if(i > 0)
					{
						plunders[i] = plunders[0];
						plunders[0] = plunder;
						CalculateTraitTunes();
						m_player.SetBipedSkin();
						return true;
					}
					return false;
				}
			}

			Debug.LogError("Selected plunder not found: " + plunder.name);
			return false;
		}

		/// <summary>
		/// Clears every ready slot that references this exact object, so no slot keeps pointing at
		/// an item that is no longer held.
		/// </summary>
		private void RemoveReadyPlunder(Plunder plunder)
		{
			if(plunder != null) for(int i=0;i<Inventory.READY_MAXIMUM;i++)
			{
				if(m_readied[i].plunder == plunder)
				{
					m_readied[i].plunder = null;
					m_readied[i].action = null;
					m_readied[i].autoUse = false;
				}
			}
		}

		/// <summary>
		/// Only the incoming potion's uses are kept; the incoming object is not stored.
		/// </summary>
		private void CollectPotion(Plunder plunder)
		{
			Potion potion = plunder as Potion;
			if(m_potion != null) m_potion.Add(potion.uses);
			else Debug.LogError("Inventory potion missing");
			if(GameScene.instance != null) GameScene.instance.UpdateHud();
		}

		/// <summary>
		/// The gold that GoldToRuby turns into rubies is subtracted again via RubyToGold, so only
		/// the leftover gold is added beside the rubies and that value is not paid twice.
		/// </summary>
		private void CashOutPlunder(Plunder plunder)
		{
			if(plunder != null)
			{
				int totalGold = Treasure.CashOutGold(plunder.slotInterface);
				int totalRubies = Treasure.GoldToRuby(totalGold);
				totalGold -= Treasure.RubyToGold(totalRubies);

				m_treasure.Add(totalGold, totalRubies);
				if(GameScene.instance != null) GameScene.instance.UpdateHud();
			}
		}

		/// <summary>
		/// Null entries are skipped, and every item is ticked even after an earlier one has
		/// reported processing.
		/// </summary>
		private bool ProcessTurn(float turnDeltaTime, List<Plunder> plunders)
		{
			bool processed = false;
			for(int i=0;i<plunders.Count;i++)
			{
				Plunder plunder = plunders[i];
				if(plunder != null) processed |= plunder.ProcessTurn(turnDeltaTime);
			}
			return processed;
		}

		/// <summary>
		/// Only index 0 of the equipment lists contributes; scrolls, skills, potions and quest
		/// items add no traits here. This must run after any change to which item sits at index 0.
		/// </summary>
		private void CalculateTraitTunes()
		{
			m_attributes.Clear();
			if(m_helmets.Count > 0) m_helmets[0].AccumulateTraits(m_attributes);
			if(m_armors.Count > 0) m_armors[0].AccumulateTraits(m_attributes);
			if(m_boots.Count > 0) m_boots[0].AccumulateTraits(m_attributes);
			if(m_rings.Count > 0) m_rings[0].AccumulateTraits(m_attributes);
			if(m_primaries.Count > 0) m_primaries[0].AccumulateTraits(m_attributes);
			if(m_offHands.Count > 0) m_offHands[0].AccumulateTraits(m_attributes);
		}
	}
}
