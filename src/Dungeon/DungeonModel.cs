/*
 * Places one dungeon on the map as a junction. Initialize creates the marker view from a prefab,
 * gives it the star count, dungeon data and select callback, registers it as the junction view,
 * then checks the dungeon against its region.
 */
using QuareVia;
using UnityEngine;

namespace Dungeon {
	public class DungeonModel : JunctionModel {
		public delegate void SelectHandler (int stars, DungeonData data);

		[SerializeField, Header ("Dungeon")] DungeonData	m_dungeon;
		DungeonView m_view;

		public DungeonData				dungeon { get { return m_dungeon; } }
		public string					dungeonLocation { get { return m_dungeon.name; } }
		public int						dungeonLevel { get { return m_dungeon.arena.levelMin; } }

		public void Initialize (RegionData region, DungeonView viewPrefab, int stars, SelectHandler selectHandler)
		{
			m_view = GameObject.Instantiate (viewPrefab);
			m_view.Initialize (transform, stars, m_dungeon, selectHandler);
			InitializeJunction (m_view);

			m_dungeon.ValidateRegion (region);
		}

		protected override void ShowEditorView (bool show)
		{
			base.ShowEditorView (show);

			if (Application.isPlaying == false && m_editorView != null) {
				// Outside play mode the helper label names the dungeon, or warns when none is
				// assigned.
				m_editorView.SetLabel (m_dungeon != null ? m_dungeon.name : "no dungeon");
			}
		}
	}
}
