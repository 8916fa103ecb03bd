/*
 * Builds a browsable folio of monsters: Start reads the entries from the assigned list, sorts
 * them, fills a pooled column of rows and selects the first entry. Selecting a row outlines it,
 * spawns that monster's model on the rig object and fills the detail panel with the entry and its
 * folio save. ShareMonster hides its button, captures the screen in a coroutine, hands the image
 * to the share utility and shows the button again. The theme plays from Start and stops in the
 * shutdown handler that Awake registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;
using FunSound;

namespace Dungeon
{
	public class MonsterScene : MonoBehaviour
	{
		//----------------------------------------------------------------
		#region Members
		
		[SerializeField][HeaderAttribute("UI")]
		private Camera m_menuCamera;
		
		[SerializeField]
		private SceneModel m_sceneModel;
		
		[SerializeField]
		private SceneHeadingModel m_headingModel;
		
		[SerializeField]
		private InputButton m_shareButton;
		
		[HeaderAttribute("Items")][SerializeField]
		private RectTransform m_itemContainer;
		
		[SerializeField]
		private Scrollbar m_itemScrollbar;
		
		[SerializeField]
		private MonsterItemModel m_itemPrefab;
		
		[SerializeField]
		private SlotDetailModel m_detailModel;
		
		[SerializeField]
		private RectTransform m_unknownObject;
		
		[SerializeField]
		private GameObject m_floorObject;
		
		[SerializeField]
		private GameObject m_rigObject;
		
		[HeaderAttribute("Lists")][SerializeField]
		private ScriptableObject m_list;
		
		[HeaderAttribute("Audio")][SerializeField]
		private SoundClip m_themeSound;
		
		private List<MonsterItemModel> m_monsterItems = new List<MonsterItemModel>();

		private MonsterEntry m_monsterEntry;
		
		private MonsterInterface m_monsterInstance;
		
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
			m_headingModel.Initialize("Monster Encounter Folio");
			
			// Places the floor at z 50 and the monster rig at z 0, both at the x and y the menu
			// camera maps the placeholder's position to.
			Vector3 unknownPos = m_unknownObject.position;
			
			Vector3 worldPos = m_menuCamera.ScreenToWorldPoint(unknownPos);
			worldPos.z = 50.0f;
			m_floorObject.transform.position = worldPos;
			worldPos.z = 0.0f;
			m_rigObject.transform.position = worldPos;

			RectTransform item = m_itemPrefab.GetComponent<RectTransform>();
			// The row step is the prefab height less 8, so neighbouring rows overlap by 8; with a
			// 108-high prefab, rows sit at 0, -100, -200 and so on.
			m_nextItemY = item.rect.height - 8;
			
		    // If the assigned asset does not implement MonsterListInterface, the cast gives null
		    // and SetList shows an empty list.
		    SetList(m_list as MonsterListInterface);
			
			Master.instance.PlayTheme(m_themeSound);
			
			m_shareButton.gameObject.SetActive(true);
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
		
		public void ShareMonster()
		{
			m_shareButton.gameObject.SetActive(false);
			StartCoroutine("ShareScreen");
		}
		
		//----------------------------------------------------------------
		#endregion
		//----------------------------------------------------------------
		#region Routines
		
		private IEnumerator ShareScreen()
		{
			// Capturing at the end of the frame reads the pixels after rendering, when the share
			// button hidden in ShareMonster is no longer drawn.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			
			Texture2D screenShot = new Texture2D(Screen.width, Screen.height);
			
			screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			screenShot.Apply();

			UM_ShareUtility.ShareMedia("Dungeoneers Academy", "Look what I found deep underground!", screenShot);
			Destroy(screenShot);
			
			m_shareButton.gameObject.SetActive(true);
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
		#region Routines
        
		private void SetList(MonsterListInterface list)
		{
			MonsterEntry firstItem = null;
			int index = 0;
			
			if(list != null)
			{
				List<MonsterEntry> items = list.GetListItems();
				
				// Orders by experience ascending, and entries with equal experience are ordered by
				// their full display name.
				items.Sort(
					delegate(MonsterEntry itemA, MonsterEntry itemB)
					{
						if(itemA.experience < itemB.experience)
							return -1;
						if(itemA.experience > itemB.experience)
							return 1;
						
						string nameA = itemA.template.displayName.Full(itemA.template.species);
						string nameB = itemB.template.displayName.Full(itemB.template.species);
						
						return nameA.CompareTo(nameB);
					}
				);
				
				foreach(MonsterEntry item in items)
				{
					MonsterItemModel mobj = GetMonsterItem(index);
					
					// A monster already in the folio is labelled Seen whatever its rarity; any
					// other is Common or Rare according to the template's scarce flag.
					if(Master.instance.CheckFolioMonster(item))
						mobj.RefreshLabel(BoolVisible.SHOW, item, OnSlotSelect, UnityExt.ColorText("Seen", Color.green));
					else if(!item.template.scarce)
						mobj.RefreshLabel(BoolVisible.SHOW, item, OnSlotSelect, UnityExt.ColorText("Common", Color.white));
					else
						mobj.RefreshLabel(BoolVisible.SHOW, item, OnSlotSelect, UnityExt.ColorText("Rare", Color.red));
					
					if(firstItem == null)
						firstItem = item;
					
					index++;
				}
			}

			// Sizes the container for the rows used and hides leftover pooled rows; with an empty
			// list the selection gets null, which releases any shown model and returns before the
			// detail panel is touched.
			SetListSize(index);
			OnSlotSelect(firstItem);
			m_itemScrollbar.value = 1.0f;
		}

		private MonsterItemModel GetMonsterItem(int index)
		{
			MonsterItemModel item;
			
			// Rows are pooled: indexes that already exist are reactivated in place, and only a new
			// index instantiates a prefab at y = -index × step.
			if(index < m_monsterItems.Count)
			{
				item = m_monsterItems[index];
				item.gameObject.SetActive(true);
			}
			else
			{
				item = GameObject.Instantiate(m_itemPrefab);
				item.Initialize(m_itemContainer, (float)index * -m_nextItemY);
				
				m_monsterItems.Add(item);
			}
			
			return item;
		}
		
		private void SetListSize(int index)
		{
			// The height is rows × step plus 8 for the last row's overlap; 5 rows with a step of
			// 100 give 508.
			m_itemContainer.sizeDelta = new Vector2(0.0f, ((float)index * m_nextItemY) + 8);
			
			for(; index < m_monsterItems.Count; index++)
				m_monsterItems[index].gameObject.SetActive(false);		
		}
		
		private void OnSlotSelect(MonsterEntry monster)
		{
			DoSlotSelect(monster, BoolReset.SKIP);
		}
		
		private void DoSlotSelect(MonsterEntry monster, BoolReset reset)
		{
			bool activate = true;
			
			foreach(MonsterItemModel mobj in m_monsterItems)
			{
				// Tapping the row that is already outlined clears activate, so the same monster is
				// not spawned again; every other row loses its outline.
				if(monster == mobj.monster)
				{
					if(!mobj.outlined)
						mobj.SetOutline(true);
					else
						activate = false;
				}
				else
					mobj.SetOutline(false);
			}
			
			if(activate || reset == BoolReset.RESET)
			{
				// The previous model is released before a new one is made, so only one monster
				// stands on the rig at a time.
				if(m_monsterInstance != null)
				{
					m_monsterEntry = null;
					m_monsterInstance.Release();
					m_monsterInstance = null;
				}
				
				if(monster == null)
					return;
				
				m_monsterEntry = monster;
				m_monsterInstance = m_monsterEntry.template.Instantiate(m_monsterEntry, null);
				
				AnimationModel model = (m_monsterInstance != null) ? m_monsterInstance.model : null;
				
				if(model != null)
				{
			        // Parenting to the rig with zero local position and zero world rotation puts
			        // the model on the rig's spot, then it is set up at the template's scale.
			        model.transform.parent = m_rigObject.transform;
			        model.transform.localPosition = Vector3.zero;
			        model.transform.eulerAngles = Vector3.zero;
					
					model.Initialize(m_monsterEntry.template.scale, 0.0f, HandleAnimationEvent);
				}
				
				MonsterFolioSave save = Master.instance.GetFolioMonster(m_monsterEntry);				
				m_unknownObject.gameObject.SetActive(false);

				m_detailModel.Initialize(m_monsterEntry, save);
			}
		}
		
		private void HandleAnimationEvent(string eventName)
		{
			if(eventName == "Step")
			{
			}
			else if(eventName == "AttackPeak")
			{
			}
			else if(eventName == "AttackEnd")
			{
			}
		}

		//----------------------------------------------------------------
		#endregion
	}
}
