/*
 * Drives an arachnid's three sprite renderers on top of the shared AnimationModel animation.
 * SetLayer moves all three to one sorting layer, and SetSkin copies the head, body and legs
 * sprites from an ArachnidSkin asset.
 */
using UnityEngine;

namespace Dungeon {
	public class ArachnidModel : AnimationModel {
		[Header("Sprites"), SerializeField] private SpriteRenderer m_head;
		[SerializeField] private SpriteRenderer m_body;
		[SerializeField] private SpriteRenderer m_legs;
		
		public void SetLayer(string layer) {
			m_head.sortingLayerName = layer;
			m_body.sortingLayerName = layer;
			m_legs.sortingLayerName = layer;
		}
		
		public void SetSkin(ArachnidSkin skin) {
			m_head.sprite = skin.head;
			m_body.sprite = skin.body;
			m_legs.sprite = skin.legs;
		}
	}
	
	/// <summary>
	/// Sprite set edited in the inspector; SetSkin reads all three sprites from it.
	/// </summary>
	[System.Serializable]
	public class ArachnidSkin {
		public Sprite head { get { return m_head; } }
		public Sprite body { get { return m_body; } }
		public Sprite legs { get { return m_legs; } }
		
		[SerializeField] private Sprite m_head;
		[SerializeField] private Sprite m_body;
		[SerializeField] private Sprite m_legs;
	}
}
