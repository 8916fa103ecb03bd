/*
 * Draws one dungeon marker and reports clicks on it. Initialize parents the view under the model's
 * transform, stores the star count, dungeon data and callback, then calls Refresh. Refresh picks
 * the star sprites, the quest and mission badges, and the open or closed dungeon sprite with
 * matching button colours. OnButton sends the stored stars and data back through the callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon {
	public class DungeonView : JunctionView {
		[SerializeField, Header ("Dungeon")] Image			m_dungeon;
		[SerializeField]		Image						m_star1;
		[SerializeField]		Image						m_star2;
		[SerializeField]		Image						m_star3;
		[SerializeField]		Image						m_questIcon;
		[SerializeField]		Text						m_questIndex;
		[SerializeField]		Image						m_missionIcon;
		[SerializeField]		Text						m_missionIndex;
		[SerializeField]		InputButton					m_input;

		int						m_stars;
		DungeonData				m_selectData;
		DungeonModel.SelectHandler	m_selectHandler;

		public void Initialize(Transform parent, int stars, DungeonData selectData, DungeonModel.SelectHandler selectHandler)
		{
			InitializeJunction(parent);

			m_stars = stars;
			m_selectData = selectData;
			m_selectHandler = selectHandler;
			
			Refresh ();
		}
		public override void Refresh ()
		{
			// The star sprites follow a fixed pattern: 1 star lights only the middle image, 2
			// light the outer two, 3 light all three, and 0 or a negative count lights none.
			m_star1.sprite = m_stars > 1 ? Master.instance.mapStarOnSprite : Master.instance.mapStarOffSprite;
			m_star1.enabled = true;
			m_star2.sprite = m_stars == 1 || m_stars > 2 ? Master.instance.mapStarOnSprite : Master.instance.mapStarOffSprite;
			m_star2.enabled = true;
			m_star3.sprite = m_stars > 1 ? Master.instance.mapStarOnSprite : Master.instance.mapStarOffSprite;
			m_star3.enabled = true;
			QuestNode quest = QuestNode.GetAvailableQuest (m_selectData);
			MissionItem mission = MissionList.GetActiveMission (m_selectData);
			if (quest != null) {
				m_questIcon.enabled = true;
				// Indices are shown one-based, so index 0 reads as 1.
				m_questIndex.text = (quest.index + 1).ToString ();
				m_questIndex.enabled = true;
				// With both badges present the quest badge moves 20 units left and the mission
				// badge 20 right; a lone badge sits at x 0.
				if (mission != null) {
					VectorSetX (m_questIcon.transform, -20);
					VectorSetX (m_questIndex.transform, -20);
				} else {
					VectorSetX (m_questIcon.transform, 0);
					VectorSetX (m_questIndex.transform, 0);
				}
			} else {
				m_questIcon.enabled = false;
				m_questIndex.enabled = false;
			}
			if (mission != null) {
				m_missionIcon.enabled = true;
				m_missionIndex.text = (mission.index + 1).ToString ();
				m_missionIndex.enabled = true;
				if (quest != null) {
					VectorSetX (m_missionIcon.transform, 20);
					VectorSetX (m_missionIndex.transform, 20);
				} else {
					VectorSetX (m_missionIcon.transform, 0);
					VectorSetX (m_missionIndex.transform, 0);
				}
			} else {
				m_missionIcon.enabled = false;
				m_missionIndex.enabled = false;
			}
			ColorBlock colors = m_input.uiButton.colors;
			// A negative star count marks a closed dungeon. It gets the closed sprite, and its
			// button uses the disabled colour even in the normal and highlighted states.
			if (m_stars >= 0) {
				m_dungeon.sprite = Master.instance.GetDungeonOpenSprite (m_selectData.arena.levelMin);
				colors.normalColor = Color.white;
				colors.highlightedColor = Color.white;
			} else {
				m_dungeon.sprite = Master.instance.GetDungeonClosedSprite (m_selectData.arena.levelMin);
				colors.normalColor = colors.disabledColor;
				colors.highlightedColor = colors.disabledColor;
			}
			m_input.uiButton.colors = colors;
		}

		public void OnButton ()
		{
			// Logs an error and skips the callback when the image or the handler is unset.
			if (m_dungeon == null) {
				Debug.LogError ("DungeonView data missing");
			} else if (m_selectHandler == null) {
				Debug.LogError ("DungeonView has no delegate");
			} else {
				m_selectHandler (m_stars, m_selectData);
			}
		}
    }
}
