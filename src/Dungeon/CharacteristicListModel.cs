/*
 * Defines the display data for a characteristic and a vertical scrolling list that snaps to one
 * selected item. Initialize must run before AddItem, because it measures the view and item heights
 * used to place each item and size the content. Ending a drag picks the item nearest the scroll
 * offset. Update then eases the content toward that item and highlights it. SetSelectedIndex
 * reports selection changes to the handler.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuareVia;

namespace Dungeon
{
  /// <summary>
  /// Serialized display data for one characteristic: label text plus icon, overlay and backing
  /// sprites.
  /// </summary>
  [System.Serializable]
  public struct CharacteristicData
  {
    [SerializeField]
    private string m_display;

    [SerializeField]
    private Sprite m_icon;

    [SerializeField]
    private Sprite m_overlay;

    [SerializeField]
    private Sprite m_backing;

    public string display { get { return m_display; } }
    public Sprite icon { get { return m_icon; } }
    public Sprite overlay { get { return m_overlay; } }
    public Sprite backing { get { return m_backing; } }
  }

  public class CharacteristicListModel : MonoBehaviour
  {
    public delegate void SelectHandler(CharacteristicListModel model);

    [Header("UI")]
    [SerializeField]
    private Text m_headingText;

    [SerializeField]
    private RectTransform m_viewTransform;

    [SerializeField]
    private ScrollRect m_scrollRect;

    [SerializeField]
    private RectTransform m_itemsTransform;

    [SerializeField, Header("Display")]
    private float m_itemSpacing;

    [SerializeField]
    private float m_scrollRate;

    [SerializeField, Header("Items")]
    private CharacteristicModel m_itemPrefab;

    private SelectHandler m_selectHandler;
    private float m_viewHeight;
    private float m_itemHeight;
    private List<CharacteristicModel> m_items = new List<CharacteristicModel>();
    /// <summary>
    /// -1 means no selection. AddItem sets it to 0.
    /// </summary>
    private int m_selectedItem = -1;
    /// <summary>
    /// The last index drawn as highlighted, kept so HighlightSelected refreshes the items only when
    /// the selection moves.
    /// </summary>
    private int m_highlightedItem = -1;
    private bool m_dragging;

    public int selection { get { return m_selectedItem; } }

    public void Initialize(string heading, SelectHandler handler)
    {
      m_selectHandler = handler;
      m_headingText.text = heading;
      m_viewHeight = m_viewTransform.rect.height;
      // The prefab's height plus m_itemSpacing gives the step between items.
      m_itemHeight = m_itemPrefab.GetComponent<RectTransform>().rect.height;

      m_itemsTransform.sizeDelta = Vector2.zero;
    }

    public void AddItem(CharacteristicData data)
    {
      CharacteristicModel item =
        GameObject.Instantiate<CharacteristicModel>(m_itemPrefab);

      item.Initialize(BoolActive.INACTIVE, data);

      item.transform.SetParent(m_itemsTransform.transform);
      // Each item sits one step below the previous one, starting half a view height down so the
      // first item is centred. For example, with view 400, item 80 and spacing 20, the third item
      // sits at -200 - 2*100 = -400.
      item.transform.localPosition =
        new Vector3(
          0.0f,
          (0.5f * -m_viewHeight) - (m_items.Count * (m_itemHeight + m_itemSpacing)),
          0.0f);
      item.transform.localScale = Vector3.one;

      m_items.Add(item);
      // Content height is one view plus one step per extra item, so the content scrolls until the
      // last item is centred. With the numbers above, three items give 400 + 2*100 = 600.
      m_itemsTransform.sizeDelta = new Vector2(
        0.0f,
        m_viewHeight + (m_items.Count - 1) * (m_itemHeight + m_itemSpacing));

      // Adding any item resets the selection to the first one.
      m_selectedItem = 0;
      HighlightSelected();
    }

    public void SetSelectedIndex(int index)
    {
      int selection = m_selectedItem;

      if (m_items.Count > 0)
      {
        // Out-of-range indices are logged, then clamped to the nearest valid item.
        if (index < 0 || index >= m_items.Count)
          Debug.LogError("Characteristic list set index out of range: " + index);

        m_selectedItem = Mathf.Clamp(index, 0, m_items.Count - 1);
      }
      else
      {
        Debug.LogError("Characteristic list empty for set index: " + index);
        m_selectedItem = -1;
      }

      HighlightSelected();

      // The handler fires only when the selection actually changed.
      if (m_selectHandler != null && selection != m_selectedItem)
        m_selectHandler(this);
    }

    public void BeginDragEvent(UnityEngine.EventSystems.BaseEventData data)
    {
      m_dragging = true;
    }

    public void EndDragEvent(UnityEngine.EventSystems.BaseEventData data)
    {
      m_dragging = false;

      int selectionIndex = -1;

      if (m_items.Count > 0)
      {
        // Item i is centred when the scroll offset equals i steps, so the item with the smallest
        // distance wins. For example, offset 230 with a 100 step picks item 2, at distance 30.
        float yPosition = m_itemsTransform.anchoredPosition.y;
        float closestDistance = 0.0f;

        for (int i = 0; i < m_items.Count; ++i)
        {
          float difference =
            Mathf.Abs(yPosition - (i * (m_itemHeight + m_itemSpacing)));

          if (selectionIndex < 0 || difference < closestDistance)
          {
            selectionIndex = i;
            closestDistance = difference;
          }
        }
      }

      // With no items this passes -1, which logs an error and leaves no selection.
      SetSelectedIndex(selectionIndex);
    }

    private void HighlightSelected()
    {
      if (m_highlightedItem != m_selectedItem)
      {
        m_highlightedItem = m_selectedItem;

        for (int i = 0; i < m_items.Count; ++i)
        {
          CharacteristicModel item = m_items[i];
          item.Refresh(
            i == m_selectedItem ? BoolActive.ACTIVE : BoolActive.INACTIVE);
        }
      }
    }

    private void Update()
    {
      if (!m_dragging && m_items.Count > 0)
      {
        float yPosition = m_itemsTransform.anchoredPosition.y;
        float selectionPosition =
          m_selectedItem * (m_itemHeight + m_itemSpacing);
        float difference = selectionPosition - yPosition;
        // Outside this band the content moves by the gap times m_scrollRate times the frame time,
        // so it slows as it nears the item. Inside the band it snaps exactly. For example, rate 10
        // at 0.02 s gives 0.2, so a gap of 100 closes by 20 this frame.
        float offset = m_scrollRate * Time.deltaTime;

        if (difference < -offset || difference > offset)
        {
          m_itemsTransform.anchoredPosition =
            new Vector2(0.0f, yPosition + (difference * offset));
        }
        else
        {
          m_itemsTransform.anchoredPosition =
            new Vector2(0.0f, selectionPosition);
        }

        HighlightSelected();
      }
    }
  }
}
