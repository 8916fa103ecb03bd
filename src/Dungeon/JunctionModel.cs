/*
 * Makes a map junction a node in a graph of neighbouring junctions. InitializeJunction attaches a
 * view, and Refresh and SetHere pass straight to it. In the editor, OnDrawGizmos shows the helper
 * label and draws each link green when both ends list each other, red otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuareVia;

namespace Dungeon {
	public class JunctionModel : MonoBehaviour {
		[SerializeField, Header ("Junction")]
		List<JunctionModel>		m_neighbors;
		protected EditorView	m_editorView;
		JunctionView			m_junctionView;

		public int neighborCount { get { return m_neighbors.Count; } }

		public void InitializeJunction (JunctionView junctionView)
		{
			m_junctionView = junctionView;
			ShowEditorView (false);
		}
		public void Refresh ()
		{
			m_junctionView.Refresh ();
		}
		public void AddChildren (List<JunctionModel> junctions)
		{
			// Depth-first walk that adds every junction reachable from here to the list. The
			// Contains check stops cycles, and this junction itself is added only if some path
			// leads back to it.
			for (int ii = 0; ii < m_neighbors.Count; ii++) {
				JunctionModel junction = m_neighbors [ii];
				if (junctions.Contains (junction) == false) {
					junctions.Add (junction);
					junction.AddChildren (junctions);
				}
			}
		}
		public void SetHere (bool here)
		{
			m_junctionView.SetHere (here);
		}
		public JunctionModel GetNeighbor (int index)
		{
			if (index >= 0 && index < m_neighbors.Count) {
				return m_neighbors [index];
			} else {
				return (null);
			}
		}

		protected virtual void ShowEditorView (bool show)
		{
			if (m_editorView == null) {
				// The search includes inactive children, and the result is cached for later calls.
				m_editorView = GetComponentInChildren <EditorView> (true);
			}
			if (m_editorView != null) {
				m_editorView.Show (show && Application.isPlaying == false);
			}
		}
		void OnDrawGizmos ()
		{
			if (Application.isPlaying) {
				return;
			}

			ShowEditorView (true);
			// The loop runs backward so that removing a self-link does not skip the next entry.
			for (int ii = m_neighbors.Count - 1; ii >= 0; ii--) {
				JunctionModel neighbor = m_neighbors [ii];
				if (neighbor == null) {
					continue;
				}
				if (neighbor != this) {
					Color color = neighbor.DebugHasLink (this) ? Color.green : Color.red;
					Debug.DrawLine (transform.position, neighbor.transform.position, color);
				} else {
					m_neighbors.RemoveAt (ii);
				}
			}
		}
		bool DebugHasLink (JunctionModel junction)
		{
			if (m_neighbors.Count > 0) {
				return m_neighbors.Contains (junction);
			} else {
				return (false);
			}
		}
	}
}
