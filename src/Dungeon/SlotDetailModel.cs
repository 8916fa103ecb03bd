/*
 * Shows detail text in a UI Text. The text comes from a slot's own GetSlotDetail, from a monster
 * entry's title, record, debug details and description, or from a plain string, where null becomes
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
	public class SlotDetailModel : MonoBehaviour
	{
		[SerializeField]
		private Text m_detailText;
		
		public void Initialize(int level, Attributes attributes, SlotInterface slot)
		{
			// A null slot clears the panel through the string overload.
			Initialize(slot != null ? slot.GetSlotDetail(level, attributes) : null);
		}
		
		public void Initialize(MonsterEntry entry, MonsterFolioSave save)
		{
			SlotDetail detail = new SlotDetail(entry.template.displayName.Full(entry.template.species));
			
			if(save != null)
			{
				detail.SetText("Victories", save.allVictories.ToString());
				detail.SetText("Defeats", save.allDefeats.ToString());
			}
			// Debug details are added only in development builds.
			if(Debug.isDebugBuild)
				entry.GetDebugDetails(detail);
			
			detail.SetSection(string.Empty);
			detail.SetParagraph(entry.template.description, Color.white);
			Initialize(detail.text);
		}
		
		public void Initialize(string text)
		{
			m_detailText.text = text != null ? text : string.Empty;
		}
	}
}
