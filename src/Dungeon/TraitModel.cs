/*
 * A UI row for one trait. Initialize copies the icon, label and colour from the trait's info once,
 * and Refresh rewrites only the number.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
	public class TraitModel : MonoBehaviour
	{
		[SerializeField] private Image m_iconImage = null;
		[SerializeField] private Text m_labelText = null;
		[SerializeField] private Text m_valueText = null;
		
		public TraitInfo.Kind trait { get { return m_trait; } }
		
		public void Initialize(TraitInfo.Kind kind)
		{
			m_trait = kind;
			TraitInfo info = TraitInfo.GetInfo(kind);
			m_iconImage.sprite = info.iconSprite;
			m_labelText.text = info.label;
			m_labelText.color = info.color;
		}
		
		public void Refresh(int value)
		{
			m_valueText.text = value.ToString();
		}
		
		/// <summary>
		/// Stays NONE until Initialize is called.
		/// </summary>
		private TraitInfo.Kind m_trait = TraitInfo.Kind.NONE;
	}
}
