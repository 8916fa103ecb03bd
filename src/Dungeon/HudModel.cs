/*
 * Keeps the in-dungeon heads-up display in step with the player. Initialize stores the player,
 * sets the fixed bar colours and which completion markers apply, then calls Refresh. Refresh
 * redraws hit points, level progress, potion uses, gold, rubies and ongoing effects, and can be
 * called again whenever these change. The Complete methods tick off single markers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuareVia;
using System.Collections.Generic;

namespace Dungeon {
	public class HudModel : MonoBehaviour {
		[SerializeField, Header("Experience")]
		Image						m_experienceBar;
		[SerializeField]		Text						m_experienceText;
		[SerializeField, Header("Hit Points")]
		Image						m_heartBar;
		[SerializeField]		Text						m_heartText;
		[SerializeField]		Text						m_potionText;
		[SerializeField, Header("Completion")]
		CompletionModel				m_starComplete;
		[SerializeField]		CompletionModel				m_lootComplete;
		[SerializeField]		CompletionModel				m_questComplete;
		[SerializeField]		CompletionModel				m_missionComplete;
		[SerializeField, Header("Tresure")]
		Text						m_goldText;
		[SerializeField]		Text						m_rubyText;
		[SerializeField, Header("Ongoing")]
		List<OngoingModel>			m_ongoing;

		Player						m_player;

		public void Initialize (Player player, int stars, bool loot, MissionTracker mission, QuestTracker quest)
		{
			m_player = player;

			// update safe aspects of display
			m_experienceBar.color = Color.yellow;
			TraitInfo info = TraitInfo.GetInfo (TraitInfo.Kind.HEALTH);
			m_heartBar.color = info.color;
			// The star marker applies only to an open dungeon below three stars: counts 0 to 2
			// give true, while 3 or -1 give false.
			m_starComplete.Initialize (stars >= 0 && stars < 3);
			m_lootComplete.Initialize (loot);
			m_questComplete.Initialize (quest != null);
			m_missionComplete.Initialize (mission != null);

			// get the player dependant items
			Refresh ();
		}
		public void Refresh ()
		{
			// skip if there's nothing to do
			if (m_player == null) {
				return;
			}

			// hero's hit points
			float hp = (float)m_player.hitPoints / (float)m_player.hitPointsMax;
			// The bar is scaled on x by the hit point ratio, so 30 of 40 draws it at 0.75 width.
			m_heartBar.rectTransform.localScale = new Vector3 (hp, 1, 1);
			m_heartText.text = string.Concat (m_player.hitPoints, "/", m_player.hitPointsMax);

			// level and experience display
			int nextExperience;
			int curExperience = VocationData.GetExperienceFromLevel (m_player.level, out nextExperience);
			float percent;
			string line = "Level " + m_player.level;
			// Progress is measured within the current level: with thresholds 100 and 200 and 150
			// experience, the bar is half full. A next threshold of 0 or less leaves it empty.
			if (nextExperience > 0) {
				percent = (float)(m_player.experience - curExperience)	/ (float)(nextExperience - curExperience);
			} else {
				percent = 0;
			}
			m_experienceBar.rectTransform.localScale = new Vector3 (percent, 1, 1);
			m_experienceText.text = line;

			// potion uses
			m_potionText.text = m_player.inventory.potion.uses.ToString ();

			// wealth
			m_goldText.text = m_player.inventory.treasure.gold.ToString ();
			m_rubyText.text = m_player.inventory.treasure.ruby.ToString ();

			// ongoing stuff
			AspectOngoing [] ongoing = m_player.ongoing;
			// Each slot shows the matching ongoing effect or is cleared with null; effects beyond
			// the slot count are not shown.
			for (int ii = 0; ii < m_ongoing.Count; ii++) {
				if (ii < ongoing.Length) {
					m_ongoing [ii].Initialize (ongoing [ii]);
				} else {
					m_ongoing [ii].Initialize (null);
				}
			}
		}

		public void CompleteStar ()
		{
			m_starComplete.Complete ();
		}
		public void CompleteLoot ()
		{
			m_lootComplete.Complete ();
		}
		public void CompleteMission ()
		{
			m_missionComplete.Complete ();
		}
		public void CompleteQuest ()
		{
			m_questComplete.Complete ();
		}
	}
}
