/*
 * Role asset for a stash. It holds display text, the tile ids for the open and closed states, a
 * sound and a use icon for the stash objects. Each placement is passed, with this asset, to
 * Stash.CreateInstance. DestroyInstances removes the stashes, and GetDraw shows the map sprite at
 * scale 1 and alpha 1.
 */
using QuareVia;
using FunTileCore;
using UnityEngine;

namespace Dungeon
{
    public class RoleStash : RoleBase
    {
        [SerializeField]
        string m_display = null;

        [SerializeField]
        Sprite m_sprite = null;

        [SerializeField]
        uint m_tileOpen = 0;

        [SerializeField]
        uint m_tileClosed = 0;

        [SerializeField]
        AudioClip m_audioClip = null;

        [SerializeField]
        Sprite m_useIcon = null;

        public string display { get { return m_display; } }
        public uint tileOpen { get { return m_tileOpen; } }
        public uint tileClosed { get { return m_tileClosed; } }
        public AudioClip audioClip { get { return m_audioClip; } }
        public Sprite useIcon { get { return m_useIcon; } }

        public override Sprite sprite { get { return m_sprite; } }
        public override string baseName { get { return name; } }

        public override void CreateInstance(RoleLocation location)
        {
            Stash.CreateInstance(location, this);
        }

        public override void DestroyInstances()
        {
            Stash.DestroyInstances();
        }

        public override TileData.Draw GetDraw()
        {
            return new TileData.Draw(sprite, 1.0f, 1.0f);
        }
    }
}
