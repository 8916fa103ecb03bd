/*
 * An immutable pair of a tile's sprite and opaque flag; TileLayer builds one for each tile-set
 * entry.
 */
using UnityEngine;

namespace SpriteTile
{
	public class LayerTile
	{
		private Sprite m_sprite = null;
		private bool m_opaque = false;
		
		public LayerTile(Sprite sprite, bool opaque)
		{
			m_sprite = sprite;
			m_opaque = opaque;
		}
		
		public Sprite sprite { get { return m_sprite; } }
		public bool opaque { get { return m_opaque; } }
	}
}
