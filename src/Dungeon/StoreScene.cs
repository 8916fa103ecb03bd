/*
 * Runs the store screen, where the player refills potions, repairs gear, sells items and buys or
 * equips gear by slot kind. Start loads the player from the save and builds the category column:
 * refill, repair and sell first, then the configured m_lists. Choosing a category rebuilds a
 * pooled column of item rows through SetList. Choosing a row fills the detail panel and records
 * m_slotSelected, which the confirmation popups later act on. Each accepted action calls
 * SavePlayerPlunders, which saves, updates the gold and potion text, refreshes the three built-in
 * lists and rebuilds the visible list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuareVia;
using FunSound;
using FunTileCore;

namespace Dungeon
{
    public class StoreScene : MonoBehaviour
    {
        [SerializeField, Header("UI")]
        SceneModel m_sceneModel;
        [SerializeField]
        SceneHeadingModel m_headingModel;
        [SerializeField]
        InputButton m_equipButton;
        [SerializeField]
        Sprite m_refillIcon;
        [SerializeField]
        Sprite m_repairIcon;
        [SerializeField]
        Sprite m_sellIcon;

        [SerializeField, Header("Player")]
        Text m_potionDisplay;
        [SerializeField]
        Text m_goldDisplay;

        [SerializeField, Header("Items")]
        RectTransform m_listContainer;
        [SerializeField]
        RectTransform m_itemContainer;
        [SerializeField]
        Scrollbar m_itemScrollbar;
        [SerializeField]
        SlotListModel m_listPrefab;
        [SerializeField]
        SlotItemModel m_itemPrefab;
        [SerializeField]
        SlotDetailModel m_detailModel;
        [SerializeField]
        Sprite m_repairAllSprite;
        [SerializeField]
        Sprite m_sellAllSprite;

        [SerializeField, Header("Lists")]
        List<ScriptableObject> m_lists;

        [SerializeField, Header("Popups")]
        PopupOneModel m_confirmPopup;

        [SerializeField, Header("Audio")]
        AudioClip m_buttonClip;
        [SerializeField]
        SoundSource m_audioSource;
        [SerializeField]
        SoundClip m_themeSound;

        /// <summary>
        /// Created in Start from the saved player and used by every action in the scene.
        /// </summary>
        Player m_player;
        List<SlotListModel> m_listItems = new List<SlotListModel>();
        /// <summary>
        /// The category model currently outlined, or null if none matched the last selection.
        /// </summary>
        SlotListModel m_listSelected;
        /// <summary>
        /// Vertical step between category rows, taken from the prefab height minus 8.
        /// </summary>
        float m_nextListY;

        /// <summary>
        /// Pool of item rows, reused by index across list rebuilds. Rows past the current list are
        /// hidden, not destroyed.
        /// </summary>
        List<SlotItemModel> m_slotItems = new List<SlotItemModel>();
        /// <summary>
        /// Set by DoSlotSelect and read by the accept handlers after a popup closes, so it must
        /// still point at the row the popup was opened for.
        /// </summary>
        SlotItemModel m_slotSelected;
        float m_nextItemY;

        RefillList m_refillList;
        RepairList m_repairList;
        SellList m_sellList;
        /// <summary>
        /// Non-null only while an equippable row is selected; ButtonEquip acts on it.
        /// </summary>
        SlotInterface m_equipObj;

        void Awake()
        {
            // Registers cleanup for when the scene stack shuts this scene down.
            m_sceneModel.Initialize(ShutdownHandler);
        }

        void Start()
        {
            PlayerSave playerSave = Master.instance.GetPlayerSave();

            // Without a save there is no player to show, so the scene is popped at once.
            if (playerSave == null)
            {
                InterfaceStack.PopScene();
                return;
            }

            m_headingModel.Initialize("Refill, Repair, Buy and Sell", CanExitStore);

            m_player = Player.Create(new RoleLocation(-100, -100, 0), playerSave);

            Potion potion = m_player.inventory.potion;
            int minumumPotions = Master.instance.minimumPotions;

            // Tops potions up to the configured minimum: a minimum of 3 with 1 use left adds 2.
            if (potion.uses < minumumPotions)
            {
                potion.Add(minumumPotions - potion.uses);
            }

            RectTransform rect = m_listPrefab.GetComponent<RectTransform>();

            // Rows are placed 8 units closer than their height, so a 60-high prefab gives rows at
            // 0, -52 and -104.
            m_nextListY = rect.rect.height - 8;

            rect = m_itemPrefab.GetComponent<RectTransform>();

            m_nextItemY = rect.rect.height - 8;

            // These three lists are built from the player's current inventory, so they must be
            // created after the potion top-up.
            m_refillList = new RefillList(m_refillIcon, m_player);
            m_repairList = new RepairList(m_repairIcon, m_player, m_repairAllSprite);
            m_sellList = new SellList(m_sellIcon, m_player, m_sellAllSprite);

            SetDisplayPlayer();
            SetCategories(m_refillList, m_repairList, m_sellList);

            Master.instance.PlayTheme(m_themeSound);
        }

        void Update()
        {
        }

        public void ButtonEquip()
        {
            if (m_equipObj == null)
            {
                Debug.LogError("Store equip object missing");
                return;
            }

            // SelectPlunder gets the cast to Plunder, which is null when the selected object is
            // not a Plunder instance.
            if (m_player.inventory.SelectPlunder(m_equipObj.slot, m_equipObj as Plunder))
            {
                Debug.Log("Store equip: " + m_equipObj.slotDisplayName);
                SavePlayerPlunders();

                if (m_listSelected != null)
                {
                    SetList(m_listSelected.slotObj);
                    // SavePlayerPlunders has already rebuilt the list; this rebuild also sends the
                    // scroll back to the top.
                    m_itemScrollbar.value = 1.0f;
                }
                else
                {
                    Debug.LogError("Store equip refresh failed");
                }
            }
        }

        /// <summary>
        /// Gate for leaving the store. It checks only the configured m_lists kinds, not refill,
        /// repair or sell. It blocks exit while any of those kinds holds more counted items than
        /// Inventory.SLOT_MAXIMUM.
        /// </summary>
        bool CanExitStore()
        {
            foreach (ScriptableObject listItem in m_lists)
            {
                if (listItem is SlotListInterface)
                {
                    SlotListInterface slotList = listItem as SlotListInterface;

                    if (GetSlotCheckCount(slotList.slot) > Inventory.SLOT_MAXIMUM)
                    {
                        // Both popup callbacks are the empty handler, so the popup only informs
                        // and the player stays in the store.
                        m_confirmPopup.Open("Too Many Items!", "You have more than " + Inventory.SLOT_MAXIMUM + " of at least one item type. You must sell extras before exiting the store.", ToManyItemsCancelled, Color.green, "Continue", PopupModel.Close.YES, ToManyItemsCancelled, PopupModel.Close.YES);
                        return false;
                    }
                }
            }

            return true;
        }

        void ToManyItemsCancelled()
        {
        }

        /// <summary>
        /// Counts the player's items of one kind toward the slot limit. Quest and mission rewards
        /// are left out, so they never block buying or exiting.
        /// </summary>
        int GetSlotCheckCount(SlotData.Kind slot)
        {
            List<Plunder> slotPlunders = m_player.inventory.GetSlotChoices(slot);
            int slotCount = 0;

            for (int i = 0; i < slotPlunders.Count; i++)
            {
                PlunderData.Origin origin = slotPlunders[i].slotInterface.slotOrigin;

                if (origin != PlunderData.Origin.QUEST && origin != PlunderData.Origin.MISSION)
                {
                    slotCount++;
                }
            }

            return slotCount;
        }

        void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
        {
            // Clears the scene's Things and the theme before the next scene loads.
            Thing.DestroyThings();
            Master.instance.StopTheme();
        }

        void SetDisplayPlayer()
        {
            m_potionDisplay.text = m_player.inventory.potion.uses.ToString();
            m_goldDisplay.text = string.Format("{0:n0}", m_player.inventory.treasure.convertedGold);
        }

        /// <summary>
        /// Adds category rows in a fixed order: refill, repair and sell, then each configured list.
        /// Each row sits at index times the negative step. An invalid configured entry is logged
        /// and takes no row.
        /// </summary>
        void SetCategories(RefillList refillList, RepairList repairList, SellList sellList)
        {
            int index = 0;
            SlotListModel listModel = Instantiate(m_listPrefab);

            listModel.Initialize(m_listContainer, (float)(index++) * -m_nextListY);
            m_listItems.Add(listModel);
            listModel.Refresh(refillList, OnListSelect);

            listModel = Instantiate(m_listPrefab);
            listModel.Initialize(m_listContainer, (float)(index++) * -m_nextListY);
            m_listItems.Add(listModel);
            listModel.Refresh(repairList, OnListSelect);

            listModel = Instantiate(m_listPrefab);
            listModel.Initialize(m_listContainer, (float)(index++) * -m_nextListY);
            m_listItems.Add(listModel);
            listModel.Refresh(sellList, OnListSelect);

            foreach (ScriptableObject listItem in m_lists)
            {
                if (listItem is SlotListInterface)
                {
                    SlotListInterface slotList = listItem as SlotListInterface;

                    listModel = Instantiate(m_listPrefab);
                    listModel.Initialize(m_listContainer, (float)(index++) * -m_nextListY);
                    m_listItems.Add(listModel);
                    listModel.Refresh(slotList, OnListSelect);
                }
                else
                {
                    Debug.LogError("Store list invalid: " + listItem.name);
                }
            }

            // Container height fits all rows plus an 8-unit margin: 5 rows with a 52 step gives
            // 268.
            m_listContainer.sizeDelta = new Vector2(0, index * m_nextListY + 8);

            if (m_listItems.Count > 0)
            {
                // RESET forces the first category's items to be built even if its row already
                // counts as selected.
                DoListSelect(m_listItems[0].slotObj, BoolReset.RESET);
            }
            else
            {
                SetList(null);
            }

            m_itemScrollbar.value = 1.0f;
        }

        void OnListSelect(SlotListInterface slotObj)
        {
            DoListSelect(slotObj, BoolReset.SKIP);
        }

        /// <summary>
        /// Outlines the row whose list matches slotObj and clears the rest. A row that was already
        /// outlined is not a new selection. Items are rebuilt on a new selection or a RESET, but
        /// the scroll only returns to the top on a new selection. A RESET refresh after a sale
        /// therefore keeps the scroll position.
        /// </summary>
        void DoListSelect(SlotListInterface slotObj, BoolReset reset)
        {
            bool newSelect = true;

            m_listSelected = null;

            foreach (SlotListModel listModel in m_listItems)
            {
                if (listModel.slotObj == slotObj)
                {
                    m_listSelected = listModel;

                    if (!listModel.outlined)
                    {
                        listModel.SetOutline(true);
                    }
                    else
                    {
                        newSelect = false;
                    }
                }
                else
                {
                    listModel.SetOutline(false);
                }
            }

            if (newSelect || reset == BoolReset.RESET)
            {
                SetList(slotObj);
            }

            if (newSelect)
            {
                m_itemScrollbar.value = 1.0f;
            }
        }

        /// <summary>
        /// Fills the item column for one category. index counts the rows used, so SetListSize can
        /// hide the rest of the pool. itemSelect and indexSelect record the first row that may be
        /// the default selection. Refill, repair and sell each read their own list object. Any
        /// other non-null list is a slot kind, shown as owned items and then items for sale.
        /// </summary>
        void SetList(SlotListInterface list)
        {
            SlotInterface itemSelect = null;
            int indexSelect = -1;
            int index = 0;
            bool hasEquip = false;

            if (list == m_refillList)
            {
                List<RefillList.Entry> refills = m_refillList.refills;

                for (int i = 0; i < refills.Count; i++)
                {
                    RefillList.Entry entry = refills[i];
                    SlotItemModel itemModel = GetSlotItem(index);
                    Potion potion = entry.plunder as Potion;

                    // Only potions get a buy row here. Other entries still use a row index and can
                    // become the default selection.
                    if (potion != null)
                    {
                        itemModel.RefreshBuy(m_player.inventory.treasure, entry.plunder.slotInterface, OnSlotSelect, OnSlotBuy);
                    }
                    else
                    {
                        Debug.LogError("Refill model not potion or secondary: " + entry.plunder.name);
                    }

                    if (itemSelect == null)
                    {
                        itemSelect = entry.plunder.slotInterface;
                        indexSelect = index;
                    }

                    index++;
                }
            }
            else if (list == m_repairList)
            {
                List<RepairList.Entry> repairs = m_repairList.repairs;

                for (int i = 0; i < repairs.Count; i++)
                {
                    RepairList.Entry repair = repairs[i];
                    SlotItemModel itemModel = GetSlotItem(index);

                    itemModel.RefreshRepair(m_player.inventory.treasure, repair, OnSlotSelect, OnSlotRepair);

                    if (itemSelect == null)
                    {
                        itemSelect = repair.slot;
                        indexSelect = index;
                    }

                    index++;
                }
            }
            else if (list == m_sellList)
            {
                List<SellList.Entry> items = m_sellList.items;

                for (int i = 0; i < items.Count; i++)
                {
                    SellList.Entry model = items[i];
                    SlotItemModel itemModel = GetSlotItem(index);

                    // The row is given the position within the sell list, with the SellAll entry
                    // at 0 when present.
                    itemModel.RefreshSell(model.slot, i, OnSlotSelect, OnSlotSell);

                    if (itemSelect == null)
                    {
                        itemSelect = model.slot;
                        indexSelect = index;
                    }

                    index++;
                }
            }
            else if (list != null)
            {
                // Marks this as a slot-kind list, so the final selection goes through
                // OnEquipSelect and can enable the equip button.
                hasEquip = true;

                SlotData data = SlotData.GetData(list.slot);
                List<Plunder> plunders = m_player.inventory.GetSlotChoices(list.slot);

                for (int i = 0; i < plunders.Count; i++)
                {
                    Plunder plunder = plunders[i];
                    SlotItemModel itemModel = GetSlotItem(index);

                    // When the kind has a default item and only one is owned, that one is shown as
                    // unsellable, so the player keeps at least one.
                    if (data == null || data.defaultItem == null || plunders.Count > 1)
                    {
                        itemModel.RefreshSell(plunder.slotInterface, i, OnEquipSelect, OnSlotSell);
                    }
                    else
                    {
                        itemModel.RefreshLabel(BoolVisible.SHOW, BoolActive.INACTIVE, plunder.slotInterface, OnEquipSelect, "Cannot sell last");
                    }

                    if (itemSelect == null)
                    {
                        itemSelect = plunder.slotInterface;
                        indexSelect = index;
                    }

                    index++;
                }

                // gold buy
                List<SlotInterface> slots = list.GetListItems(plunders);

                // Orders for-sale items by cost, then by name. Costs 50 "B", 50 "A" and 20 "C"
                // give C, A, B.
                slots.Sort(delegate (SlotInterface slotA, SlotInterface slotB)
                {
                    if (slotA.slotCost < slotB.slotCost)
                        return -1;

                    if (slotA.slotCost > slotB.slotCost)
                        return 1;

                    return slotA.name.CompareTo(slotB.name);
                });

                foreach (SlotInterface slot in slots)
                {
                    SlotItemModel itemModel = GetSlotItem(index);

                    // Common items, and items that the folio check accepts, can be bought. Only
                    // these can become the default selection.
                    if (slot.slotOrigin == PlunderData.Origin.COMMON || Master.instance.CheckFolioPlunder(slot))
                    {
                        itemModel.RefreshBuy(m_player.inventory.treasure, slot, OnEquipSelect, OnSlotBuy);

                        if (itemSelect == null)
                        {
                            itemSelect = slot;
                            indexSelect = index;
                        }

                        index++;
                    }
                    else if (slot.slotOrigin == PlunderData.Origin.QUEST)
                    {
                        itemModel.RefreshLabel(BoolVisible.SHOW, BoolActive.ACTIVE, slot, OnSlotSelect, "Quest Reward".ColorText(Color.red));
                        index++;
                    }
                    else if (slot.slotOrigin == PlunderData.Origin.MISSION)
                    {
                        itemModel.RefreshLabel(BoolVisible.SHOW, BoolActive.ACTIVE, slot, OnSlotSelect, "Mission Reward".ColorText(Color.red));
                        index++;
                    }
                    else if (slot.slotOrigin == PlunderData.Origin.CUSTOM)
                    {
                        itemModel.RefreshLabel(BoolVisible.SHOW, BoolActive.ACTIVE, slot, OnSlotSelect, "Custom Drop".ColorText(Color.magenta));
                        // An item with any other origin gets no row. The row it activated is
                        // reused by the next item or hidden by SetListSize, because index did not
                        // advance.
                        index++;
                    }
                }
            }

            // Hides the pooled rows that this list did not use.
            SetListSize(index);

            if (hasEquip)
            {
                // With no rows, itemSelect is null and indexSelect is -1, so the equip button ends
                // up disabled.
                OnEquipSelect(itemSelect, indexSelect);
            }
            else
            {
                OnSlotSelect(itemSelect, indexSelect);
            }
        }

        /// <summary>
        /// Returns the pooled row for index, reactivating it, or creates a new one at that
        /// position. Row positions are fixed at creation, so pool index and screen slot always
        /// match.
        /// </summary>
        SlotItemModel GetSlotItem(int index)
        {
            SlotItemModel itemModel;

            if (index < m_slotItems.Count)
            {
                itemModel = m_slotItems[index];
                itemModel.gameObject.SetActive(true);
            }
            else
            {
                itemModel = Instantiate(m_itemPrefab);

                itemModel.Initialize(m_player, m_itemContainer, (float)index * -m_nextItemY);

                m_slotItems.Add(itemModel);
            }

            return itemModel;
        }

        void SetListSize(int index)
        {
            // Sizes the scroll content to the rows in use: 3 rows with a 52 step gives 164.
            m_itemContainer.sizeDelta = new Vector2(0, index * m_nextItemY + 8);

            for (; index < m_slotItems.Count; index++)
            {
                m_slotItems[index].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Selection from refill, repair, sell or label rows, which can never be equipped.
        /// </summary>
        void OnSlotSelect(SlotInterface slotObj, int slotIndex)
        {
            DoSlotSelect(slotObj, BoolReset.SKIP);
            m_equipButton.targetInteractable = false;
            m_equipObj = null;
        }

        void OnEquipSelect(SlotInterface slotObj, int slotIndex)
        {
            DoSlotSelect(slotObj, BoolReset.SKIP);

            // A slotIndex of -1 comes from an empty list. Scroll and skill kinds are excluded
            // because they cannot be equipped.
            if (slotIndex >= 0 && slotObj != null && slotObj.slot != SlotData.Kind.SCROLL && slotObj.slot != SlotData.Kind.SKILL) // scrolls cannot be equiped
            {
                m_equipButton.targetInteractable = true;
                m_equipObj = slotObj;
            }
            else
            {
                m_equipButton.targetInteractable = false;
                m_equipObj = null;
            }
        }

        /// <summary>
        /// Matches rows by object reference, outlines the match and clears the others. The detail
        /// panel is rebuilt only for a new selection or a RESET, so clicking an already outlined
        /// row leaves the panel as it is.
        /// </summary>
        void DoSlotSelect(SlotInterface slotObj, BoolReset reset)
        {
            bool newSelect = true;

            m_slotSelected = null;

            foreach (SlotItemModel slotItem in m_slotItems)
            {
                if (slotObj == slotItem.slotObj)
                {
                    m_slotSelected = slotItem;

                    if (!slotItem.outlined)
                    {
                        slotItem.SetOutline(true);
                    }
                    else
                    {
                        newSelect = false;
                    }
                }
                else
                {
                    slotItem.SetOutline(false);
                }
            }

            if (newSelect || reset == BoolReset.RESET)
            {
                m_detailModel.Initialize(m_player.level, m_player.GetAttributes(), slotObj);
            }
        }

        void OnSlotSell(SlotInterface slotObj)
        {
            DoSlotSelect(slotObj, BoolReset.SKIP);

            // Only owned plunder or the SellAll row can be sold; the gold shown comes from
            // Treasure.CashOutGold.
            if (m_slotSelected != null && (m_slotSelected.slotObj is Plunder || m_slotSelected.slotObj is SellAll))
            {
                int cashOut = Treasure.CashOutGold(slotObj);

                m_confirmPopup.Open("Sell Item", "Do you wish to sell " + slotObj.slotDisplayName + " for " + cashOut + " gold?", SellAccepted, Color.red, "Sell For Gold", PopupModel.Close.YES, PopupExit, PopupModel.Close.YES);
            }
            else
            {
                Debug.LogError("Sell slot invalid");
            }
        }

        void SellAccepted()
        {
            if (m_slotSelected == null)
            {
                Debug.LogError("Sell accept slot invalid");
            }
            else if (m_slotSelected.slotObj is SellAll)
            {
                // The SellAll entry is in this list, but it is not a Plunder, so the null check
                // skips it and only real items are sold.
                List<SellList.Entry> list = m_sellList.items;

                for (int i = 0; i < list.Count; i++)
                {
                    SellList.Entry model = list[i];
                    Plunder plunder = model.slot as Plunder;

                    if (plunder != null && m_player.inventory.SellItem(plunder) == false)
                    {
                        Debug.LogError("Sell all failed: " + model.slot.name);
                    }
                }

                // Saves and refreshes once after the whole batch, not after each item.
                SavePlayerPlunders();

                SoundClip clip = Master.instance.GetSound(Master.Sounds.COIN_PICKUP);

                m_audioSource.Play(clip);
            }
            else if (m_player.inventory.SellItem(m_slotSelected.slotObj as Plunder))
            {
                SavePlayerPlunders();

                SoundClip clip = Master.instance.GetSound(Master.Sounds.COIN_PICKUP);

                m_audioSource.Play(clip);
            }
            else
            {
                Debug.LogError("Sell accept slot not found: " + m_slotSelected.name);
            }
        }

        void OnSlotBuy(SlotInterface slotObj)
        {
            DoSlotSelect(slotObj, BoolReset.SKIP);

            if (slotObj != null && m_slotSelected != null)
            {
                // Uses >= here, whereas CanExitStore uses >. If the limit were 5, buying is
                // blocked at five counted items, while exiting is blocked only at six.
                if (GetSlotCheckCount(slotObj.slot) >= Inventory.SLOT_MAXIMUM)
                {
                    m_confirmPopup.Open("No Room", "You have the maximum of these items. You must sell one to buy another.", PopupCancelled, Color.green, "Continue", PopupModel.Close.YES, PopupExit, PopupModel.Close.YES);
                }
                else
                {
                    m_confirmPopup.Open("Buy Item", "Do you wish to buy " + slotObj.slotDisplayName + " for " + slotObj.slotCost + " gold?", BuyAccepted, Color.green, "Spend Gold", PopupModel.Close.YES, PopupExit, PopupModel.Close.YES);
                }
            }
            else
            {
                Debug.LogError("Buy slot invalid");
            }
        }

        void BuyAccepted()
        {
            if (m_slotSelected == null)
            {
                Debug.LogError("Buy accept slot null");
            }
            else
            {
                Plunder plunder = m_slotSelected.slotObj as Plunder;

                // Items for sale may be data assets rather than Plunder instances; GetByData turns
                // one into a plunder that can be bought.
                if (plunder == null && m_slotSelected.slotObj is ScriptableObject)
                {
                    plunder = Plunder.GetByData(m_slotSelected.slotObj as ScriptableObject);

                    if (plunder == null)
                    {
                        Debug.LogError("Buy plunder instance failed: " + m_slotSelected.name);
                        return;
                    }
                }
                else if (plunder == null)
                {
                    Debug.LogError("Buy accept slot invalid");
                    return;
                }

                SoundClip clip;

                // A failed purchase does nothing further here: nothing is saved and no sound
                // plays.
                if (m_player.inventory.BuyItem(plunder, out clip))
                {
                    m_itemScrollbar.value = 1.0f;
                    // Records the purchase with Master, whose CheckFolioPlunder decides in SetList
                    // whether non-common items can be bought.
                    Master.instance.AddFolioPlunder(plunder);
                    SavePlayerPlunders();

                    if (clip != null && m_audioSource != null)
                    {
                        m_audioSource.Play(clip);
                    }
                }
            }
        }

        void OnSlotRepair(SlotInterface slotObj)
        {
            DoSlotSelect(slotObj, BoolReset.SKIP);

            if (m_slotSelected != null && (m_slotSelected.slotObj is Gadget || m_slotSelected.slotObj is RepairAll))
            {
                string name = m_slotSelected.slotObj.slotDisplayName;
                // Single gadgets use their own repair cost; the RepairAll row uses its slotCost.
                int cost = m_slotSelected.slotObj is Gadget ? (m_slotSelected.slotObj as Gadget).repairCost : (m_slotSelected.slotObj as RepairAll).slotCost;

                m_confirmPopup.Open("Repair Item", "Do you wish to repair " + name + " for " + cost + " gold?", RepairAccepted, Color.green, "Spend Gold", PopupModel.Close.YES, PopupExit, PopupModel.Close.YES);
            }
            else
            {
                Debug.LogError("Repair slot invalid");
            }
        }

        void RepairAccepted()
        {
            if (m_slotSelected == null)
            {
                Debug.LogError("Repair accept slot invalid");
            }
            else if (m_slotSelected.slotObj is RepairAll)
            {
                RepairAll repairAll = m_slotSelected.slotObj as RepairAll;

                // The whole repair-all price is paid up front. Each gadget in the repair list is
                // then restored, and entries that are not gadgets are skipped.
                if (m_player.inventory.treasure.Pay(repairAll.slotCost))
                {
                    List<RepairList.Entry> list = m_repairList.repairs;

                    for (int i = 0; i < list.Count; i++)
                    {
                        RepairList.Entry model = list[i];
                        Gadget gadget = model.slot as Gadget;

                        if (gadget != null && gadget.RepairCondition() == false)
                        {
                            Debug.LogError("Repair all failed: " + gadget.name);
                        }
                    }

                    SavePlayerPlunders();

                    SoundClip clip = Master.instance.GetSound(Master.Sounds.REPAIR);

                    m_audioSource.Play(clip);
                }
                else
                {
                    Debug.LogError("Repair accept too expensive: " + m_slotSelected.name);
                }
            }
            else if (m_slotSelected.slotObj is Gadget)
            {
                Gadget gadget = m_slotSelected.slotObj as Gadget;

                // Payment comes first, so a failed repair after paying is only logged.
                if (m_player.inventory.treasure.Pay(gadget.repairCost))
                {
                    if (gadget.RepairCondition() == false)
                    {
                        Debug.LogError("Repair failed: " + gadget.name);
                    }

                    SavePlayerPlunders();

                    SoundClip clip = Master.instance.GetSound(Master.Sounds.REPAIR);

                    m_audioSource.Play(clip);
                }
                else
                {
                    Debug.LogError("Repair accept too expensive: " + m_slotSelected.name);
                }
            }
        }

        /// <summary>
        /// Accept callback of the "No Room" popup; it only plays the button sound.
        /// </summary>
        void PopupCancelled()
        {
            Master.instance.PlayUi(m_buttonClip);
        }

        /// <summary>
        /// Close callback shared by the confirmation popups; closing takes no action.
        /// </summary>
        void PopupExit()
        {
        }

        /// <summary>
        /// Must run after every inventory change, in this order: store the save, write it out,
        /// update the gold and potion text, refresh the three built-in lists, then rebuild the
        /// current category with RESET. It dereferences m_listSelected, so a category must be
        /// selected.
        /// </summary>
        void SavePlayerPlunders()
        {
            Master.instance.SetPlayerSave(m_player.GetSave());
            Master.instance.WriteGameSave();

            SetDisplayPlayer();

            m_refillList.Refresh(m_player);
            m_repairList.Refresh(m_player, m_repairAllSprite);
            m_sellList.Refresh(m_player, m_sellAllSprite);

            DoListSelect(m_listSelected.slotObj, BoolReset.RESET);
        }
    }
}
