/*
 * Role asset for a door tile. It holds the map sprite, a separate door sprite, left and right
 * flags, a sound and a use icon, all exposed for the door objects. Placing the role passes the
 * location and this asset to Door.CreateInstance, and teardown calls Door.DestroyInstances.
 * GetDraw returns the map sprite at scale 1 and alpha 1.
 */
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleDoor : RoleBase
    {
        [SerializeField]
        Sprite m_sprite = null;

        [SerializeField]
        Sprite m_doorSprite = null;

        [SerializeField]
        bool m_left = false;

        [SerializeField]
        bool m_right = false;

        [SerializeField]
        AudioClip m_audioClip = null;

        [SerializeField]
        Sprite m_useIcon = null;

        public Sprite doorSprite { get { return m_doorSprite; } }
        public bool left { get { return m_left; } }
        public bool right { get { return m_right; } }
        public AudioClip audioClip { get { return m_audioClip; } }
        public Sprite useIcon { get { return m_useIcon; } }

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return name; } }

        public override void CreateInstance(RoleLocation location)
        {
            Door.CreateInstance(location, this);
        }

        public override void DestroyInstances()
        {
            Door.DestroyInstances();
        }

        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, 1.0f, 1.0f);
        }
    }
}
