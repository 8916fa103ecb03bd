/*
 * Shows identified plunder as two linked lists: category rows built from m_lists, and item rows
 * for the selected category, with a detail panel for the chosen item. Start measures the row steps
 * from the prefabs and calls SetCategories, which builds the category rows and force-selects the
 * first. Each category selection rebuilds the pooled item rows through SetList and then selects
 * the first item. Selecting a row that is already outlined does nothing unless forced with RESET.
 * The theme plays from Start and stops in the shutdown handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;
using FunSound;

namespace Dungeon
{
	public class PlunderScene : MonoBehaviour
	{
		//----------------------------------------------------------------
		#region Members
		
		[HeaderAttribute("UI")][SerializeField]
		private SceneModel m_sceneModel;
		
		[SerializeField]
		private SceneHeadingModel m_headingModel;
		
		[HeaderAttribute("Items")][SerializeField]
		private RectTransform m_listContainer;
		
		[SerializeField]
		private RectTransform m_itemContainer;
		
		[SerializeField]
		private Scrollbar m_itemScrollbar;
		
		[SerializeField]
		private SlotListModel m_listPrefab;
		
		[SerializeField]
		private SlotItemModel m_itemPrefab;
		
		[SerializeField]
		private SlotDetailModel m_detailModel;
		
		[HeaderAttribute("Lists")][SerializeField]
		private List<ScriptableObject> m_lists;
		
		[HeaderAttribute("Audio")][SerializeField]
		private SoundClip m_themeSound;
		
		private List<SlotListModel> m_listItems = new List<SlotListModel>();
		private List<SlotItemModel> m_slotItems = new List<SlotItemModel>();
		
		private float m_nextListY;
		private float m_nextItemY;

		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region MonoBehaviour
		
		void Awake()
		{
			m_sceneModel.Initialize(ShutdownHandler);
		}
		
		void Start()
		{
			m_headingModel.Initialize("Identifed Plunder Folio");
			
			RectTransform list = m_listPrefab.GetComponent<RectTransform>();
		    // Steps are the prefab heights less 8, so adjacent rows overlap by 8; a 58-high
		    // category row gives a step of 50.
		    m_nextListY = list.rect.height - 8;

			RectTransform item = m_itemPrefab.GetComponent<RectTransform>();
		    m_nextItemY = item.rect.height - 8;
			
			SetCategories();
			
			Master.instance.PlayTheme(m_themeSound);
		}
		
		void Update()
		{
			if(InterfaceStack.inTransition)
				return;
		}
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Methods
		
		private void ShutdownHandler(InterfaceStack.StackMode mode, string nextScene)
		{
			Master.instance.StopTheme();
		}
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Methods
        
		private void SetCategories()
		{
			int index = 0;
			
			foreach(ScriptableObject listObj in m_lists)
			{
				// Assets that do not implement SlotListInterface are logged and skipped without
				// taking a row position, so the valid categories stay contiguous.
				SlotListInterface slotList = listObj as SlotListInterface;
				
				if(slotList != null)
				{
					SlotListModel item = GameObject.Instantiate(m_listPrefab);
					
					item.Initialize(m_listContainer, (float)index * -m_nextListY);
					m_listItems.Add(item);
					
					item.Refresh(slotList, OnListSelect);
					
					index++;
				}
				else
					Debug.LogError("Plunder list invalid: " + listObj.name);
			}
			
			m_listContainer.sizeDelta = new Vector2(0.0f, ((float)index * m_nextListY) + 8);
			
			// RESET forces the first category's items to be built whatever its outline state; with
			// no valid categories, the item list is emptied instead.
			if(m_listItems.Count > 0)
				DoListSelect(m_listItems[0].slotObj, BoolReset.RESET);
			else
				SetList(null);
		}

		private void OnListSelect(SlotListInterface slotObj)
		{
			DoListSelect(slotObj, BoolReset.SKIP);
		}
		
		private void DoListSelect(SlotListInterface slotObj, BoolReset reset)
		{
			bool activate = true;
			
			foreach(SlotListModel listItem in m_listItems)
			{
				if(slotObj == listItem.slotObj)
				{
					if(!listItem.outlined)
						listItem.SetOutline(true);
					else
						activate = false;
				}
				else
					listItem.SetOutline(false);
			}
			
			// Reselecting the outlined category skips the rebuild, which keeps the current item
			// selection and scroll position.
			if(activate || reset == BoolReset.RESET)
				SetList(slotObj);
		}
		
		private void SetList(SlotListInterface list)
		{
			SlotInterface firstItem = null;
			int firstIndex = -1;
			int index = 0;
			
			if(list != null)
			{
				List<SlotInterface> items = list.GetListItems(null);
				
				// Sorts by slotCost ascending, and items with equal cost are ordered by name.
				items.Sort(
					delegate(SlotInterface slotA, SlotInterface slotB)
					{
						if(slotA.slotCost < slotB.slotCost)
							return -1;
						if(slotA.slotCost > slotB.slotCost)
							return 1;
						
						return slotA.name.CompareTo(slotB.name);
					}
				);
				
				foreach(SlotInterface item in items)
				{
					SlotItemModel sobj = GetSlotItem(index);
					
					BoolVisible showCost = BoolVisible.SHOW;
					// The cost text, such as G:1,500 for 1500 under a comma-grouping culture,
					// stays only in the Owned and Common labels; the origin labels replace it.
					string custom = UnityExt.ColorText("G:" + item.slotCost.ToString("N0"), Color.yellow);
					string context = custom;
					
					// Ownership is checked first, so an owned item reads Owned whatever its
					// origin; only the Monster origin also hides the cost display.
					if(Master.instance.CheckFolioPlunder(item))
					{
						context = UnityExt.ColorText("Owned\n", Color.green) + custom;
					}
					else if(item.slotOrigin == PlunderData.Origin.QUEST)
					{
						context = UnityExt.ColorText("Quest Reward", Color.red);
					}
					else if(item.slotOrigin == PlunderData.Origin.MISSION)
					{
						context = UnityExt.ColorText("Mission Reward", Color.red);
					}
					else if(item.slotOrigin == PlunderData.Origin.CUSTOM)
					{
						context = UnityExt.ColorText("Custom Drop", Color.magenta);
					}
					else if(item.slotOrigin == PlunderData.Origin.MONSTER)
					{
						showCost = BoolVisible.HIDE;
						context = UnityExt.ColorText("Monster Only", Color.gray);
					}
					else
					{
						context = UnityExt.ColorText("Common\n", Color.white) + custom;
					}
					
					sobj.RefreshLabel(showCost, BoolActive.ACTIVE, item, OnSlotSelect, context);
					
					// After sorting, the first item is the lowest-cost one, and it becomes the
					// initial selection.
					if(firstItem == null)
					{
						firstItem = item;
						firstIndex = index;
					}
					
					index++;
				}
			}

			SetListSize(index);
			// firstIndex is passed along, but OnSlotSelect does not use it; with an empty list the
			// detail panel is initialized with null.
			OnSlotSelect(firstItem, firstIndex);
			m_itemScrollbar.value = 1.0f;
		}

		private SlotItemModel GetSlotItem(int index)
		{
			SlotItemModel item;
			
			// Pooled rows are reused by index, and a new one is created with a null first argument
			// and placed at -index × step.
			if(index < m_slotItems.Count)
			{
				item = m_slotItems[index];
				item.gameObject.SetActive(true);
			}
			else
			{
				item = GameObject.Instantiate(m_itemPrefab);
				item.Initialize(null, m_itemContainer, (float)index * -m_nextItemY);
				
				m_slotItems.Add(item);
			}
			
			return item;
		}
		
		private void SetListSize(int index)
		{
			// The container height is rows × step plus 8, and pooled rows from index onward are
			// hidden.
			m_itemContainer.sizeDelta = new Vector2(0.0f, ((float)index * m_nextItemY) + 8);
			
			for(; index < m_slotItems.Count; index++)
				m_slotItems[index].gameObject.SetActive(false);		
		}
		
		private void OnSlotSelect(SlotInterface slotObj, int slotIndex)
		{
			DoSlotSelect(slotObj, BoolReset.SKIP);
		}
		
		private void DoSlotSelect(SlotInterface slotObj, BoolReset reset)
		{
			bool activate = true;
			
			foreach(SlotItemModel sobj in m_slotItems)
			{
				if(slotObj == sobj.slotObj)
				{
					if(!sobj.outlined)
						sobj.SetOutline(true);
					else
						activate = false;
				}
				else
					sobj.SetOutline(false);
			}
			
			// The detail panel reloads only for a newly outlined row; tapping the current one
			// again leaves it as it is.
			if(activate || reset == BoolReset.RESET)
				m_detailModel.Initialize(0, null, slotObj);
		}

		//----------------------------------------------------------------
		#endregion
	}
}
