using QuareVia;

namespace SpriteTile
{
	// a cursor into the collider grid of a tile layer: calls given a position move the cursor there
	public class ColliderCell
	{
		private TileLayer m_layer = null;
		private Int2 m_pos = Int2.ZERO;
		
		public ColliderCell(TileLayer layer, Int2 pos)
		{
			m_layer = layer;
			m_pos = pos;
		}
		
		public Int2 pos { get { return m_pos; } }
		
		public void SetPos(Int2 pos)
		{
			m_pos = pos;
		}
		
		/// <summary>
		/// Off the map this returns the layer's all-bits value, so such cells read as blocking on
		/// every bit.
		/// </summary>
		public ushort GetCollider()
		{
			return m_layer.GetColliders(m_pos);
		}
		
		public ushort GetCollider(Int2 pos)
		{
			m_pos = pos;
			return GetCollider();
		}
		
		public void SetCollider(ushort mask)
		{
			m_layer.SetColliders(m_pos, mask, true);
		}
		
		public void SetCollider(Int2 pos, ushort mask)
		{
			m_pos = pos;
			SetCollider(mask);
		}
		
		/// <summary>
		/// Clears the mask bits, where SetCollider sets them; off the map nothing changes.
		/// </summary>
		public void ResetCollider(Int2 pos, ushort mask)
		{
			m_pos = pos;
			m_layer.SetColliders(m_pos, mask, false);
		}
	}
}
