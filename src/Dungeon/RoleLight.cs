/*
 * Role asset for a light source, with a nested Location that owns one light sprite at a map cell.
 * Each Location registers itself in a static list and draws into a shared Lights container taken
 * from the pool on first use. The static Update takes the active map rectangle and animates every
 * registered light inside it. Each animation step moves the sprite within offsetMax of its cell
 * and picks a colour between colorA and colorB, repeating after a random delay of delayMin to
 * delayMax calls. DestroyInstances empties the list and drops the container reference, so the next
 * Location takes a new one.
 */
using System.Collections.Generic;
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleLight : RoleBase
    {
        const string LIGHT_LAYER = "Torch";
        const int LIGHT_ORDER = 0;

        [SerializeField]
        Sprite m_sprite = null;

        [SerializeField]
        float m_scale = 0f;

        [SerializeField]
        Color m_colorA = Color.white;

        [SerializeField]
        Color m_colorB = Color.white;

        [SerializeField]
        float m_alpha = 0f;

        [SerializeField]
        int m_delayMin = 0;

        [SerializeField]
        int m_delayMax = 0;

        [SerializeField]
        float m_offsetMax = 0f;

        private static ContainerCache s_lightContainer= null;

        public float scale { get { return m_scale; } }
        public Color colorA { get { return m_colorA; } }
        public Color colorB { get { return m_colorB; } }
        public float alpha { get { return m_alpha; } }
        public int delayMin { get { return m_delayMin; } }        
        public int delayMax { get { return m_delayMax; } }        
        public float offsetMax { get { return m_offsetMax; } }

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return name; } }

        public override void CreateInstance(RoleLocation location)
        {
        }

        public override void DestroyInstances()
        {
            s_locations.Clear();

            s_lightContainer = null;
        }

        /// <summary>
        /// Scale and alpha come from the asset, unlike the other roles, which draw at 1.
        /// </summary>
        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, scale, alpha);
        }

        public static void Update(Int2 activeMin, Int2 activeMax)
        {
            foreach (Location location in s_locations)
            {
                location.Animate(activeMin, activeMax);
            }
        }

        static List<Location> s_locations = new List<Location>();

        /// <summary>
        /// One placed light. Its constructor does all the setup and adds it to s_locations.
        /// </summary>
        class Location
        {
            RoleLight m_role;

            Int2 m_mapPos;
            Vector3 m_spritePos;
            float m_rotation;

            SpriteCache m_spriteCache = null;
            TransformCache m_transformCache = TransformCache.reset;

            int m_animDelay = 0;

            public Location(RoleLocation location, RoleLight role)
            {
                if (s_lightContainer == null)
                {
                    s_lightContainer = ContainerCache.ContainerPool.TakeFrom("Lights", null);
                    s_lightContainer.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
                }

                m_mapPos = location.position;
                m_role = role;
                m_rotation = location.rotation;

                m_spritePos = new Vector3(m_mapPos.x, m_mapPos.y, 0f);

                // The sprite is named from the role's base name and cell, for example the base
                // name followed by " 3/7" for cell (3, 7).
                m_spriteCache = SpriteCache.SpritePool.TakeFrom(m_role.baseName + " " + m_mapPos.x + "/" + m_mapPos.y, s_lightContainer);
                m_spriteCache.Set(m_role.sprite, SpriteTile.TileLayer.defaultMaterial, m_role.colorA, LIGHT_LAYER, LIGHT_ORDER);
                // Placed at the cell, rotated on z by the location's rotation, with uniform scale
                // from the asset.
                m_spriteCache.Set(m_spritePos, new Vector3(0, 0, m_rotation), new Vector3(m_role.scale, m_role.scale, 1f), BoolActive.ACTIVE);

                // Captures the transform once, so Animate replaces only the position and reuses
                // this rotation and scale.
                m_spriteCache.Get(ref m_transformCache);

                s_locations.Add(this);
            }

            public void Animate(Int2 activeMin, Int2 activeMax)
            {
                // Cells outside the inclusive active rectangle stay frozen, and their delay does
                // not count down.
                if (m_mapPos.x < activeMin.x || m_mapPos.x > activeMax.x || m_mapPos.y < activeMin.y || m_mapPos.y > activeMax.y)
                {
                    return;
                }

                // The delay starts at 0, so the first in-range call animates. After that, a delay
                // of 3 skips two calls and animates on the third.
                if (--m_animDelay > 0)
                {
                    return;
                }

                // Integer Random.Range excludes its upper bound, so the +1 makes delayMax
                // reachable: 2 and 4 give 2, 3 or 4.
                m_animDelay = Random.Range(m_role.delayMin, m_role.delayMax + 1);

                float offsetX = m_role.offsetMax, offsetY = m_role.offsetMax;
                // Offsets are applied to the original cell position, so the light moves around its
                // cell instead of drifting away.
                float offsetRangeX = Random.Range(-offsetX, offsetX);
                float offsetRangeY = Random.Range(-offsetY, offsetY);

                m_transformCache.position = new Vector3(m_spritePos.x + offsetRangeX, m_spritePos.y + offsetRangeY, 0f);
                m_spriteCache.Set(m_transformCache);

                // One random value for all three channels keeps the colour on the line from colorA
                // to colorB; 0.5 gives their midpoint. Alpha is always the asset's alpha, not
                // either colour's alpha.
                float rand = Random.value;
                Color colorA = m_role.colorA;
                Color colorB = m_role.colorB;
                Color color = new Color(
                    (colorB.r - colorA.r) * rand + colorA.r,
                    (colorB.g - colorA.g) * rand + colorA.g,
                    (colorB.b - colorA.b) * rand + colorA.b,
                    m_role.alpha);

                m_spriteCache.color = color;
            }
        }
    }
}
