/*
 * Shows one selectable entry in a list of slot lists, as a name and an icon. Initialize places the
 * row under the list. Refresh stores the entry and its select callback, then shows the entry or a
 * blank, unclickable row. OnListButton hands the stored entry to that callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon
{
	public class SlotListModel : MonoBehaviour
	{
		//---------------------------------------------------------------------

		public delegate void SelectHandler(SlotListInterface slotObj);

		//---------------------------------------------------------------------

		[SerializeField] [Header("UI")] private RectTransform	m_rectTransform;

		[Header("Display")]
		[SerializeField] private InputButton	m_itemButton;
		[SerializeField] private Outline		m_outline;
		[SerializeField] private Image			m_image;
		[SerializeField] private Text			m_label;

		//---------------------------------------------------------------------

		private SlotListInterface	m_slotObj;
		private SelectHandler 		m_onSelect;

		//---------------------------------------------------------------------

		public SlotData.Kind slot
		{
			// Needs a non-null entry from Refresh, or it dereferences null.
			get { return m_slotObj.slot; }
		}

		public SlotListInterface slotObj
		{
			get { return m_slotObj; }
		}

		public bool outlined
		{
			get { return m_outline.enabled; }
		}

		//---------------------------------------------------------------------

		public void Initialize(RectTransform list, float offset)
		{
			m_rectTransform.SetParent(list, false);
			m_rectTransform.localPosition = new Vector2(0f, offset);

			// Hack
			var size = m_rectTransform.sizeDelta;
			// A zero x size lets a row with stretched anchors match the list width.
			size.x = 0f;
			m_rectTransform.sizeDelta = size;

			m_rectTransform.localScale = new Vector3(1f, 1f, 1f);

			// Clears the old callback so an unrefreshed row logs instead of calling a stale
			// handler.
			m_onSelect = null;
		}

		public void Refresh(SlotListInterface slot, SelectHandler onSelect)
		{
			m_slotObj = slot;
			m_onSelect = onSelect;
			if (m_slotObj != null)
			{
				m_itemButton.targetInteractable = true;
				m_outline.enabled = false;

				m_label.text = m_slotObj.listName;
				m_image.sprite = m_slotObj.listIcon;
				// The fill is reset to full so a partial fill from other uses of the image does
				// not carry over.
				m_image.fillAmount = 1f;
				m_image.enabled = true;
			}
			else
			{
				// The callback is still stored for a null entry, but the button is made
				// non-interactive.
				m_itemButton.targetInteractable = false;
				m_outline.enabled = false;

				m_label.text = String.Empty;
				m_image.enabled = false;
			}
		}

		public void SetOutline(bool outlined)
		{
			m_outline.enabled = outlined;
		}

		public void OnListButton()
		{
			// Passes the entry, which may be null, and logs when no callback is set.
			if (m_onSelect != null)
				m_onSelect(m_slotObj);
			else
				Debug.LogError("Slot list selection delegate missing: " + (m_slotObj != null ? m_slotObj.name : "<null>"));
		}
	}
}
