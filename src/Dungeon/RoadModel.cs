/*
 * Road junction on a region map. Initialize spawns its RoadView, passes it the junction name, road
 * data and click callback, and registers it as this junction's view. It then checks the road
 * against the region.
 */
using UnityEngine;
using QuareVia;

namespace Dungeon
{
	public class RoadModel : JunctionModel
	{
		public delegate void SelectHandler(string junctionName, RoadData data);
		[SerializeField]
		[Header("Road")]
		private RoadData m_road;
		private RoadView m_view;
		public RoadData road
		{
			get { return m_road; }
		}
		public void Initialize(RegionData region, RoadView roadPrefab, SelectHandler selectHandler)
		{
			m_view = Instantiate(roadPrefab);
			m_view.Initialize(transform, name, m_road, selectHandler);
			InitializeJunction(m_view);
			m_road.ValidateRegion(region);
		}
		protected override void ShowEditorView(bool show)
		{
			base.ShowEditorView(show);
			if(!Application.isPlaying && m_editorView != null)
			{
				m_editorView.SetLabel(m_road != null ? m_road.name : "no road");
			}
		}
	}
}
