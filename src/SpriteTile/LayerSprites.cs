/*
 * The display for one map cell: a pooled container holding one pooled sprite per layer name, each
 * starting empty and inactive. SetSprite fills or hides one depth and picks the opaque or default
 * material. The container's position, scale and active flag move or hide the whole cell.
 */
using UnityEngine;
using QuareVia;

namespace SpriteTile
{
	public class LayerSprites
	{
		private const int TILE_ORDER = 0;

		private ContainerCache m_container = null;
		private SpriteCache[] m_caches = null;
		
		public LayerSprites(string[] layers, Vector3 scale, ContainerCache container)
		{
			m_container = ContainerCache.ContainerPool.TakeFrom("Cell", container);
			m_container.Set(Vector3.zero, Vector3.zero, scale, BoolActive.ACTIVE);
			
			m_caches = new SpriteCache[layers.Length];
			for(int i = 0; i < layers.Length; i++)
			{
				SpriteCache cache = SpriteCache.SpritePool.TakeFrom(layers[i], m_container);
				cache.Set(null, TileLayer.defaultMaterial, Color.white, layers[i], TILE_ORDER);
				cache.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.INACTIVE);
				m_caches[i] = cache;
			}
		}
		
		public bool active
		{
			get { return m_container.active; }
			set { m_container.active = value; }
		}
		
		public Vector3 position
		{
			get { return m_container.position; }
			set { m_container.position = value; }
		}
		
		public Vector3 scale
		{
			get { return m_container.scale; }
			set { m_container.scale = value; }
		}
		
		/// <summary>
		/// A depth outside the layer range is ignored. A null sprite only deactivates that depth
		/// and leaves its previous sprite and material in place.
		/// </summary>
		public void SetSprite(int depth, Sprite sprite, float rotation, bool opaque)
		{
			if(depth >= 0 && depth < m_caches.Length)
			{
				if(sprite != null)
				{
					SpriteCache cache = m_caches[depth];
					cache.sprite = sprite;
					cache.material = (opaque ?
						TileLayer.opaqueMaterial : TileLayer.defaultMaterial);
					cache.eulerAngles = new Vector3(0f, 0f, rotation);
					cache.active = true;
				}
				else
				{
					m_caches[depth].active = false;
				}
			}
		}
		
		/// <summary>
		/// Applies the tint to every depth, including inactive ones.
		/// </summary>
		public void SetTint(Color tint)
		{
			for(int i = 0; i < m_caches.Length; i++)
			{
				m_caches[i].color = tint;
			}
		}
	}
}
