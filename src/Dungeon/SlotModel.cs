/*
 * Defines the data passed from a slot to the UI and SlotModel, a single clickable slot widget.
 * Initialize records the player, the slot kind, the empty-slot text, the callback and an opaque
 * parameter, then calls Refresh. Refresh can be called again to show a different plunder. It
 * writes the slot's SlotDisplay and SlotValueData into the image, rate text and SlotValueModel
 * widget pairs. OnButton returns the shown slot and the stored parameter to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using QuareVia;
using System;
using System.Collections.Generic;

namespace Dungeon
{
	public struct SlotDisplay
	{
		public Sprite icon { get; set; }
		public Material material { get; set; }
		public float fill { get; set; }
		public Sprite aspect { get; set; }
		public string rate { get; set; }
	}

	/// <summary>
	/// A read-only pair of one value's icon and text, produced by the slot and copied into a
	/// SlotValueModel.
	/// </summary>
	public struct SlotValueData
	{
		private Sprite m_icon;
		private string m_text;

		public SlotValueData(Sprite icon, string text)
		{
			m_icon = icon;
			m_text = text;
		}

		public Sprite icon
		{
			get { return m_icon; }
		}

		public string text
		{
			get { return m_text; }
		}
	}

	/// <summary>
	/// Serializable, so a list of these icon and text pairs can be set up in the inspector.
	/// </summary>
	[Serializable]
	public struct SlotValueModel
	{
		[SerializeField] private Image m_icon;
		[SerializeField] private Text m_value;

		public Image icon
		{
			get { return m_icon; }
		}

		public Text value
		{
			get { return m_value; }
		}
	}

	public class SlotModel : MonoBehaviour
	{
		//---------------------------------------------------------------------

		public delegate void SelectHandler(SlotInterface slotObj, System.Object parameter);

		//---------------------------------------------------------------------

		[SerializeField] [Header("UI")] private RectTransform	m_rectTransform;

		[SerializeField] [Header("Button")]  private InputButton m_button;

		[SerializeField] [Header("Display")]
		private Outline m_outline;

		[SerializeField] private Image		m_image;
		[SerializeField] private Text		m_label;
		[SerializeField] private Image		m_disabled;

		[SerializeField] [Header("Details")]
		private Text m_rate;

		[SerializeField] private List<SlotValueModel> m_values;

		//---------------------------------------------------------------------

		private Player			m_player;
		/// <summary>
		/// The kind stays fixed after Initialize even when the shown plunder changes, so owners can
		/// re-query what belongs in this slot.
		/// </summary>
		private SlotData.Kind	m_slot;
		private string			m_emptyText;
		private SlotInterface	m_slotObj;
		private SelectHandler	m_onSelect;
		/// <summary>
		/// Returned unchanged to the select callback on each click.
		/// </summary>
		private System.Object	m_parameter;

		//---------------------------------------------------------------------

		public SlotData.Kind slot
		{
			get { return m_slot; }
		}

		public SlotInterface slotObj
		{
			get { return m_slotObj; }
		}

		public InputButton button
		{
			get { return m_button; }
		}

		//---------------------------------------------------------------------

		public void InitializeInList(RectTransform list, float offset)
		{
			m_rectTransform.SetParent(list, false);
			// The slot is inset 8 units right and down from the given offset, so an offset of -40
			// places it at (8, -48).
			m_rectTransform.localPosition = new Vector2(8f, offset - 8f);
			m_rectTransform.localScale = new Vector3(1f, 1f, 1f);
		}

		public void Initialize(Player		player,
							   BoolActive	active,
							   SlotData.Kind slot,
							   Plunder		plunder,
							   string		emptyText,
							   SelectHandler onSelect,
							   System.Object parameter)
		{
			m_player = player;
			m_slot = slot;
			m_emptyText = emptyText;
			// Scroll and skill slots skip the kind check. A mismatch is only logged, and the
			// plunder is shown anyway.
			if (plunder != null && slot != SlotData.Kind.SCROLL && slot != SlotData.Kind.SKILL && plunder.slotInterface.slot != slot)
				Debug.LogError("Slot kind mismatch: " + plunder.slotInterface.slot + " != " + slot);
			
			m_onSelect = onSelect; 
			m_parameter = parameter;

			Refresh(active, plunder);
		}

		public void Refresh(BoolActive active, Plunder plunder)
		{
			m_slotObj = (plunder != null ? plunder.slotInterface : null);
			if (m_slotObj != null)
			{
				if (active == BoolActive.ACTIVE)
				{
					// An active slot stays clickable, but it shows the overlay when the slot is
					// unavailable at the player's level. This needs a non-null player.
					m_disabled.gameObject.SetActive(m_slotObj.IsSlotAvailable(m_player.level) == false);
					m_button.targetInteractable = true;
				}
				else
				{
					m_disabled.gameObject.SetActive(true);
					m_button.targetInteractable = false;
				}
				
				m_outline.enabled = false;

				SlotDisplay display = m_slotObj.GetSlotDisplay(m_player.level);
				m_image.sprite = display.icon;
				m_image.material = display.material;
				m_image.fillAmount = display.fill;
				m_image.enabled = true;

				// The text label is used only for empty slots.
				m_label.enabled = false;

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

				// Needs a player, because its level and attributes feed the values.
				List<SlotValueData> values = m_slotObj.GetSlotValues(m_player.level, m_player.GetAttributes());

				int index = 0;
				// Stops at the shorter list. Extra values are dropped, and spare widgets are
				// hidden by the next loop.
				for (; index < values.Count && index < m_values.Count; index++)
				{
					SlotValueData value = values[index];
					SlotValueModel model = m_values[index];
					model.icon.sprite = value.icon;
					model.icon.enabled = true;
					model.value.text = value.text;
					model.value.enabled = true;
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
				m_disabled.gameObject.SetActive(true);
				// An empty slot stays clickable when ACTIVE, so a callback can still offer
				// something to fill it.
				m_button.targetInteractable = (active == BoolActive.ACTIVE);
				m_outline.enabled = false;

				m_image.enabled = false;
				// A null or empty emptyText hides the label, leaving the slot blank.
				if (!String.IsNullOrEmpty(m_emptyText))
				{
					m_label.text = m_emptyText;
					m_label.enabled = true;
				}
				else
				{
					m_label.enabled = false;
				}

				m_rate.enabled = false;

				foreach (SlotValueModel model in m_values)
				{
					model.icon.enabled = false;
					model.value.enabled = false;
				}

				// This log fires only when a plunder was given but has no slot interface.
				if (plunder != null)
					Debug.LogError("Slot plunder interface missing: " + plunder.name);
			}
		}

		public void SetOutline(bool outlined)
		{
			m_outline.enabled = outlined;
		}

		public void OnButton()
		{
			if (m_onSelect != null)
				m_onSelect(m_slotObj, m_parameter);
			else
				Debug.LogError("Slot selection delegate missing: " + (m_slotObj != null ? m_slotObj.name : "<null>"));
		}

		//---------------------------------------------------------------------

		private string GetTraitText(int trait)
		{
			// Returns "-" for 0, "+5" for 5 and "-3" for -3.
			if (trait == 0) return "-";
			return (trait > 0 ? "+" : String.Empty) + trait.ToString();
		}
	}
}
