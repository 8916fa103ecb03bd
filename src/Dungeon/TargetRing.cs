/*
 * Draws a coloured target marker from two pooled copies of the master target sprite under a
 * piece's render parent: one on the floor layer and one high on the item layer. It starts dimmed.
 * SetEnable sets the alpha of the given colour to 0.5 or 0.25, and Release returns both sprites to
 * the pool.
 */
using QuareVia;
using UnityEngine;

namespace Dungeon
{
    public class TargetRing
    {
        private const string TARGET_LOWER_LAYER = "Floor";
        private const int TARGET_LOWER_ORDER = 1;
        private const string TARGET_UPPER_LAYER = "Item";
        /// <summary>
        /// The high order draws the upper copy above items on the same layer.
        /// </summary>
        private const int TARGET_UPPER_ORDER = 1000;

        private Color m_color;
        private SpriteCache m_lowerSprite;
        private SpriteCache m_upperSprite;

        public TargetRing(Color color, ContainerCache renderParent)
        {
            m_color = color;

            // lower sprite
            m_lowerSprite = SpriteCache.SpritePool.TakeFrom("TargetLo", renderParent);
            if (m_lowerSprite != null)
            {
                // The tint starts white and is replaced with the ring colour by SetEnable.
                m_lowerSprite.Set(Master.instance.targetSprite, SpriteTile.TileLayer.defaultMaterial, Color.white, TARGET_LOWER_LAYER, TARGET_LOWER_ORDER);
                m_lowerSprite.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
            }

            // upper sprite
            m_upperSprite = SpriteCache.SpritePool.TakeFrom("TargetHi", renderParent);
            if (m_upperSprite != null)
            {
                m_upperSprite.Set(Master.instance.targetSprite, SpriteTile.TileLayer.defaultMaterial, Color.white, TARGET_UPPER_LAYER, TARGET_UPPER_ORDER);
                m_upperSprite.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
            }

            // SetEnable writes to both sprites without null checks, so both pool takes must
            // succeed, and SetEnable must not be called after Release.
            SetEnable(false);
        }

        public void Release()
        {
            if (m_lowerSprite != null)
            {
                m_lowerSprite.Release();
                m_lowerSprite = null;
            }
            if (m_upperSprite != null)
            {
                m_upperSprite.Release();
                m_upperSprite = null;
            }
        }

        public void SetEnable(bool enable)
        {
            Color enableColor = m_color;
            // Replaces the colour's own alpha: 0.5 when enabled, 0.25 when dimmed.
            enableColor.a = (enable) ? 0.5f : 0.25f;
            m_lowerSprite.color = enableColor;
            m_upperSprite.color = enableColor;
        }
    }
}
