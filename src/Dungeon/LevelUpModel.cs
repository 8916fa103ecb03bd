/*
 * Shows the level-up popup for a player's current level. The details text and any newly granted
 * skill come from the vocation data. A skill shows its name, icon and ready label; otherwise the
 * heading reads "Skills Raised" and the icon and label are hidden. The max-level note appears at
 * or above the level cap.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon {
	public class LevelUpModel : PopupModel {
		[SerializeField, Header ("UI")]
		Text						m_details;
		[SerializeField]		Text						m_skillName;
		[SerializeField]		Image						m_skillIcon;
		[SerializeField]		Text						m_skillReady;
		[SerializeField]		Text						m_maxLevel;

		public void Open (Player player)
		{
            PlunderData skillData;
			m_details.text = player.vocationData.GetLevelAdjustments (player.level, out skillData);
			InitializePopup ("Level " + player.level, null, Close.YES);
            if (skillData != null) {
                m_skillName.text = skillData.GetDisplayName (null);
                m_skillIcon.sprite = skillData.uiSprite;
                m_skillIcon.enabled = true;
                m_skillReady.enabled = true;
            } else {
                m_skillName.text = "Skills Raised";
                m_skillIcon.enabled = false;
                m_skillReady.enabled = false;
            }
			m_maxLevel.enabled = player.level >= Player.PLAYER_LEVEL_MAX;
			DoOpen ();
		}
	}
}
