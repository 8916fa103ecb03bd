/*
 * Shows one row of a slot list, with a Buy, Refill, Repair or Sell action or just a text label.
 * Initialize places the row under the list and stores the player. One of the public Refresh*
 * methods then decides the label, whether the row is active and which callbacks apply, and passes
 * them to the private Refresh. Refresh stores the slot, index and callbacks and fills the icon,
 * name, rate and value widgets. OnItemButton and OnActionButton later hand the stored slot back
 * through those callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
	public class SlotItemModel : MonoBehaviour
	{
		//---------------------------------------------------------------------

		public delegate void ActionHandler(SlotInterface slotObj);
		/// <summary>
		/// The slot index is -1 for every refresh except RefreshSell, which passes the caller's
		/// index through.
		/// </summary>
		public delegate void SelectHandler(SlotInterface slotObj, int slotIndex);

		//---------------------------------------------------------------------

		[SerializeField] [Header("UI")] private RectTransform		m_rectTransform;

		[Header("Actions")]
		[SerializeField] private InputButton	m_itemButton;

		[SerializeField] private InputButton	m_actionButton;
		[SerializeField] private Image			m_actionButtonImage;
		[SerializeField] private Text			m_actionButtonText;
		[SerializeField] private Text			m_actionLabelText;

		[Header("Display")]
		[SerializeField] private Text			m_displayName;
		[SerializeField] private Outline		m_outline;
		[SerializeField] private Image			m_image;
		[SerializeField] private Image			m_disabled;

		[Header("Details")]
		[SerializeField] private Text 				m_rate;
		[SerializeField] private List<SlotValueModel>	m_values;

		[Header("Sprites")]
		[SerializeField] private Sprite			m_greenButton;
		[SerializeField] private Sprite			m_redButton;

		//---------------------------------------------------------------------

		private Player			m_player;
		/// <summary>
		/// These four fields are set only by Refresh and read by the button handlers, so a click
		/// always reports the slot of the latest refresh.
		/// </summary>
		private SlotInterface	m_slotObj;
		private int				m_slotIndex;
		private SelectHandler	m_onSelect;
		private ActionHandler	m_onAction;

		//---------------------------------------------------------------------

		public SlotData.Kind slot
		{
			// Reads through the stored slot, so it needs a refresh with a non-null slot first;
			// with none stored it dereferences null.
			get { return m_slotObj.slot; }
		}

		public SlotInterface slotObj
		{
			get { return m_slotObj; }
		}

		public bool outlined
		{
			get { return m_outline.enabled; }
		}

		//---------------------------------------------------------------------

		public void Initialize(Player player, RectTransform list, float offset)
		{
			m_player = player;
			// Passing false keeps the row's local layout values rather than preserving its world
			// position under the new parent.
			m_rectTransform.SetParent(list, false);
			m_rectTransform.localPosition = new Vector2(0f, offset);

			// Hack
			var size = m_rectTransform.sizeDelta;
			// A sizeDelta x of 0 makes the width equal the horizontal anchor span, so a row with
			// stretched anchors takes the list's width.
			size.x = 0f;
			m_rectTransform.sizeDelta = size;

			m_rectTransform.localScale = new Vector3(1f, 1f, 1f);

			// Drops any earlier select callback, so a click before the first refresh logs an error
			// instead of calling a stale handler.
			m_onSelect = null;
		}

		public void RefreshLabel(BoolVisible blackout,
								 BoolActive disable,
								 SlotInterface slot,
								 SelectHandler onSelect,
								 string label)
		{
			// The action callback is always null here, so the text appears as a plain label and no
			// action button is shown.
			Refresh(blackout, disable, slot, -1, onSelect, label, null);
		}

		public void RefreshBuy(Treasure treasure,
							   SlotInterface slot,
							   SelectHandler onSelect,
							   ActionHandler onAction)
		{
			// Equal cost and gold counts as affordable. With cost 1500 and 1500 gold the row shows
			// "Buy 1,500" on a green button. With 1499 gold it shows "Cost 1,500" as a label with
			// the disabled overlay.
			if (slot.slotCost <= treasure.convertedGold)
			{
				Refresh(BoolVisible.SHOW, BoolActive.ACTIVE, slot, -1, onSelect, "Buy " + String.Format("{0:n0}", slot.slotCost), onAction);
				// The sprite is set after Refresh because Refresh never touches the action button
				// image.
				m_actionButtonImage.sprite = m_greenButton;
			}
			else
			{
				Refresh(BoolVisible.SHOW, BoolActive.INACTIVE, slot, -1, onSelect, "Cost " + String.Format("{0:n0}", slot.slotCost), null);
			}
		}

		public void RefreshRefill(Treasure treasure,
								  int refillCost,
								  SlotInterface slot,
								  SelectHandler onSelect,
								  ActionHandler onAction)
		{
			// Same affordability rule as buying, but the text reads "Refill" whether or not the
			// player can pay.
			if (refillCost <= treasure.convertedGold)
			{
				Refresh(BoolVisible.SHOW, BoolActive.ACTIVE, slot, -1, onSelect, "Refill " + String.Format("{0:n0}", refillCost), onAction);
				m_actionButtonImage.sprite = m_greenButton;
			}
			else
			{
				Refresh(BoolVisible.SHOW, BoolActive.INACTIVE, slot, -1, onSelect, "Refill " + String.Format("{0:n0}", refillCost), null);
			}
		}

		public void RefreshRepair(Treasure treasure,
								  RepairList.Entry entry,
								  SelectHandler onSelect,
								  ActionHandler onAction)
		{
			Color condColor;
			// Condition 80 and above is green, 50 to 79 is yellow, and lower is pale red. For
			// example, cost 1200 at 65% gives "Repair 1,200 " followed by a yellow, size 16
			// "(65%)".
			if (entry.condition >= 80) condColor = Color.green;
			else if (entry.condition >= 50) condColor = Color.yellow;
			else condColor = new Color(1f, 0.5f, 0.5f);

			var label = "Repair " + String.Format("{0:n0} ", entry.cost);
			// A negative condition leaves the percentage off the label entirely.
			if (entry.condition >= 0)
				label += ("(" + entry.condition.ToString() + "%)").ColorText(condColor).SizeText(16);

			if (entry.cost <= treasure.convertedGold)
			{
				Refresh(BoolVisible.SHOW, BoolActive.ACTIVE, entry.slot, -1, onSelect, label, onAction);
				m_actionButtonImage.sprite = m_greenButton;
			}
			else
			{
				Refresh(BoolVisible.SHOW, BoolActive.INACTIVE, entry.slot, -1, onSelect, label, null);
			}
		}

		public void RefreshSell(SlotInterface slot,
								int slotIndex,
								SelectHandler onSelect,
								ActionHandler onAction)
		{
			// Selling needs no gold, so the row is always active with a red button and carries the
			// real slot index.
			var goldValue = Treasure.CashOutGold(slot);
			Refresh(BoolVisible.SHOW, BoolActive.ACTIVE, slot, slotIndex, onSelect, "Sell " + String.Format("{0:n0}", goldValue), onAction);
			m_actionButtonImage.sprite = m_redButton;
		}

		public void SetOutline(bool outlined)
		{
			m_outline.enabled = outlined;
		}

		public void OnItemButton()
		{
			// A missing callback is logged rather than thrown, so the click is ignored.
			if (m_onSelect != null)
				m_onSelect(m_slotObj, m_slotIndex);
			else
				Debug.LogError("Slot selection delegate missing: " + (m_slotObj != null ? m_slotObj.name : "<null>"));
		}

		public void OnActionButton()
		{
			if (m_onAction != null)
				m_onAction(m_slotObj);
			else
				Debug.LogError("Slot action delegate missing: " + (m_slotObj != null ? m_slotObj.name : "<null>"));
		}

		//---------------------------------------------------------------------

		void Update()
		{
			// Odd bug / fix from Unity.  When showing the item in the list, unit and weapon sprites come out black

			if (m_image.enabled)
			{
				// Per the comment above, toggling the Image off and on each frame while it is
				// shown works around sprites rendering black.
				m_image.enabled = false;
				m_image.enabled = true;
			}
		}

		private void Refresh(BoolVisible blackout,
							 BoolActive disable,
							 SlotInterface slot,
							 int slotIndex,
							 SelectHandler onSelect,
							 string action,
							 ActionHandler onAction)
		{
			// State is stored before the null check, so even an empty row clears the callbacks
			// from its last use.
			m_slotObj = slot;
			m_slotIndex = slotIndex;
			m_onSelect = onSelect;
			m_onAction = onAction;
			if (m_slotObj != null)
			{
				m_itemButton.targetInteractable = true;
				m_outline.enabled = false;

				// An action callback gets a clickable button. Without one, the same text goes to
				// the static label and the button is hidden.
				if (m_onAction != null)
				{
					m_actionButton.gameObject.SetActive(true);
					m_actionButtonText.text = action;
					m_actionLabelText.gameObject.SetActive(false);
				}
				else
				{
					m_actionLabelText.gameObject.SetActive(true);
					m_actionLabelText.text = action;
					m_actionButton.gameObject.SetActive(false);
				}

				// The grey overlay appears only for INACTIVE. The row stays clickable either way.
				m_disabled.gameObject.SetActive(disable == BoolActive.INACTIVE);

				// With no player, level 0 is used for the display.
				SlotDisplay display = m_slotObj.GetSlotDisplay(m_player != null ? m_player.level : 0);
				m_image.sprite = display.icon;
				m_image.material = display.material;
				m_image.fillAmount = display.fill;
				m_image.enabled = true;

				int index = 0;
				// With blackout hidden, the name becomes a placeholder and the icon a black
				// silhouette. The index stays 0, so the loop below clears every value widget.
				if (blackout == BoolVisible.SHOW)
				{
					m_displayName.text = m_slotObj.slotDisplayName;
					m_image.color = Color.white;

					if (!String.IsNullOrEmpty(display.rate))
					{
						m_rate.text = display.rate;
						m_rate.color = Color.white;
						m_rate.enabled = true;
					}
					else
					{
						m_rate.enabled = false;
					}

					List<SlotValueData> values;
					if (m_player != null)
						values = m_slotObj.GetSlotValues(m_player.level, m_player.GetAttributes());
					else
						values = m_slotObj.GetSlotValues(0, null);
					// Fills only as many widgets as both lists allow. With 3 values and 5 widgets,
					// widgets 0 to 2 are filled and 3 to 4 are cleared below.
					for (; index < values.Count && index < m_values.Count; index++)
					{
						SlotValueData value = values[index];
						SlotValueModel model = m_values[index];
						model.icon.sprite = value.icon;
						model.icon.enabled = true;
						model.value.text = value.text;
						model.value.enabled = true;
					}
				}
				else
				{
					m_displayName.text = "UNKNOWN NAME";
					m_image.color = Color.black;

					m_rate.enabled = false;
				}

				// Clear the empty values
				for (; index < m_values.Count; index++)
				{
					SlotValueModel model = m_values[index];
					model.icon.enabled = false;
					model.value.enabled = false;
				}
			}
			else
			{
				// With no slot, the row cannot be selected and the action text can only appear as
				// a label.
				m_disabled.gameObject.SetActive(true);
				m_itemButton.targetInteractable = false;
				m_outline.enabled = false;

				m_displayName.text = "UNKNOWN NAME";
				m_actionLabelText.gameObject.SetActive(true);
				m_actionLabelText.text = action;
				m_actionButton.gameObject.SetActive(false);

				m_image.enabled = false;

				m_rate.enabled = false;

				foreach (SlotValueModel model in m_values)
				{
					model.icon.enabled = false;
					model.value.enabled = false;
				}
			}
		}

		/// <summary>
		/// Formats a signed trait: 0 gives "-", 5 gives "+5", and -3 gives "-3".
		/// </summary>
		private string GetTraitText(int trait)
		{
			if (trait == 0) return "-";
			return (trait > 0 ? "+" : String.Empty) + trait.ToString();
		}
	}
}
