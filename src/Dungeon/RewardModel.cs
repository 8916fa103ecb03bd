/*
 * Shows one Reward in the panel, or hides every element when given null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dungeon
{
	public class RewardModel : MonoBehaviour
	{
		[SerializeField]
		private Text m_description;
		[SerializeField]
		private Image m_plunderIcon;
		[SerializeField]
		private Text m_plunderName;
		[SerializeField]
		private Text m_experience;
		public void Initialize(Reward reward)
		{
			if(reward != null)
			{
				m_description.text = reward.description;
				m_description.enabled = true;
				// A reward without plunder still shows its description and experience.
				if(reward.plunder != null)
				{
					m_plunderIcon.sprite = reward.plunder.uiSprite;
					m_plunderIcon.enabled = true;
					if(reward.plunder is Treasure)
					{
						// Treasure shows its converted gold with group separators, so 1234 reads
						// "1,234 Gold" under an English culture. Any other plunder shows its
						// slot's display name.
						m_plunderName.text = (reward.plunder as Treasure).convertedGold.ToString("N0") + " Gold";
					}
					else
					{
						m_plunderName.text = reward.plunder.slotInterface.slotDisplayName;
					}
					m_plunderName.enabled = true;
				}
				else
				{
					m_plunderIcon.enabled = false;
					m_plunderName.enabled = false;
				}
				// For example, 50 experience reads "EXP 50".
				m_experience.text = "EXP " + reward.experience;
				m_experience.enabled = true;
			}
			else
			{
				m_description.enabled = false;
				m_plunderIcon.enabled = false;
				m_plunderName.enabled = false;
				m_experience.enabled = false;
			}
		}
	}
}
