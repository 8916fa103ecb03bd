/*
 * Draws a horizontal bar from two pooled sprites: a background under the given parent and a
 * coloured fill sprite parented to that background. Acquire is the only way to build one, and
 * SetFill and SetColor update it afterwards. Release returns the background to the pool and drops
 * both references. After that, the bar reports uninitialized and logs errors when used.
 */
using QuareVia;
using UnityEngine;

namespace Dungeon
{
    public class StatBar
    {
        const string STAT_LAYER = "Top";
        const int STAT_BACK_ORDER = 1;
        const int STAT_BAR_ORDER = 2;

        /// <summary>
        /// A fill of 1 stretches the fill sprite to this x scale; 0.5 gives 1.8125.
        /// </summary>
        const float BAR_FRACTION = 3.625f;

        SpriteCache m_stat;
        SpriteCache m_bar;
        float m_fill;

        private StatBar() { }

        public bool initialized { get { return m_stat != null && m_bar != null; } }
        public ContainerCache container { get { Usable(); return m_stat; } }

        public ContainerCache parent
        {
            set { if (Usable()) m_stat.parent = value; }
            get { Usable(); return m_stat.parent; }
        }

        public static StatBar Acquire(Vector3 pos, Color color, ContainerCache parent)
        {
            StatBar statBar = new StatBar();
            statBar.Initialize(pos, color, parent);

            return statBar;
        }

        /// <summary>
        /// Logs a warning if already set up but carries on, creating only a missing sprite and then
        /// resetting the fill's colour and level.
        /// </summary>
        void Initialize(Vector3 pos, Color color, ContainerCache parent)
        {
            if (initialized)
            {
                Debug.LogWarning("StatBar already initialized");
            }

            if (m_stat == null)
            {
                m_stat = SpriteCache.SpritePool.TakeFrom("Stat", parent);
                m_stat.Set(Master.instance.statBackSprite, SpriteTile.TileLayer.defaultMaterial, Color.white, STAT_LAYER, STAT_BACK_ORDER);
                m_stat.Set(pos, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
            }

            if (m_stat != null && m_bar == null)
            {
                m_bar = SpriteCache.SpritePool.TakeFrom("Bar", m_stat);
                // Fixed local offset of the fill inside the background.
                m_bar.Set(new Vector3(-0.453f, 0f, 0f), Vector3.zero, Vector3.one, BoolActive.ACTIVE);
            }

            if (m_bar != null)
            {
                m_bar.Set(Master.instance.statBarSprite, SpriteTile.TileLayer.defaultMaterial, color, STAT_LAYER, STAT_BAR_ORDER);

                m_fill = 0f;
                // Starts empty at x scale 0. Because m_fill is also 0, a later SetFill(0) skips
                // the update.
                m_bar.scale = new Vector3(0, 1f, 1f);
            }
        }

        /// <summary>
        /// Only the background is released. The fill sprite was taken as its child, and its
        /// reference is just cleared.
        /// </summary>
        public void Release()
        {
            if (!initialized)
            {
                Debug.LogWarning("StatBar already uninitialized");
            }

            if (m_stat != null)
            {
                m_stat.Release();
                m_stat = null;
                m_bar = null;
            }
        }

        public void SetColor(Color color)
        {
            if (initialized && m_bar != null)
            {
                m_bar.color = color;
            }
        }

        /// <summary>
        /// Clamps to 0..1 and rescales only when the value changes. For example, 1.4 becomes 1 and
        /// sets the x scale to 3.625.
        /// </summary>
        public void SetFill(float fill)
        {
            if (initialized)
            {
                fill = Mathf.Clamp(fill, 0f, 1f);

                if (m_fill != fill)
                {
                    m_fill = fill;
                    m_bar.scale = new Vector3(m_fill * BAR_FRACTION, 1f, 1f);
                }
            }
            else
            {
                Debug.LogError("StatBar uninitialized");
            }
        }

        /// <summary>
        /// Returns false and logs an error when the bar is uninitialized.
        /// </summary>
        bool Usable()
        {
            if (initialized)
            {
                return true;
            }

            Debug.LogError("StatBar uninitialized");
            return false;
        }
    }
}
