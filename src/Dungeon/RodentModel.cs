/*
 * Draws a rodent from three sprite renderers, head, body and tail, that are always changed
 * together. SetLayer moves all three to one sorting layer, and SetSkin copies a RodentSkin's three
 * sprites onto them. RodentSkin is a serializable set of those sprites exposed through read-only
 * properties.
 */
using UnityEngine;

namespace Dungeon
{
    public class RodentModel : AnimationModel
    {
        [Header("Sprites")]
        [SerializeField] private SpriteRenderer m_head;
        [SerializeField] private SpriteRenderer m_body;
        [SerializeField] private SpriteRenderer m_tail;

        public void SetLayer(string layer)
        {
            m_head.sortingLayerName = layer;
            m_body.sortingLayerName = layer;
            m_tail.sortingLayerName = layer;
        }

        public void SetSkin(RodentSkin skin)
        {
            m_head.sprite = skin.head;
            m_body.sprite = skin.body;
            m_tail.sprite = skin.tail;
        }
    }

    [System.Serializable]
    public class RodentSkin
    {
        public Sprite head { get { return m_head; } }
        public Sprite body { get { return m_body; } }
        public Sprite tail { get { return m_tail; } }

        [SerializeField] private Sprite m_head;
        [SerializeField] private Sprite m_body;
        [SerializeField] private Sprite m_tail;
    }
}
