/*
 * Abstract component for a role. Subclasses supply the sprite, base name and draw data, create
 * instances at a RoleLocation and destroy them. texture follows the sprite.
 */
using UnityEngine;
using System;
using QuareVia;

namespace FunTileCore
{
    [Serializable]
    public abstract class RoleBase : MonoBehaviour
    {
        public Texture texture { get { return (sprite != null) ? sprite.texture : null; } }
        abstract public Sprite sprite { get; }
        abstract public string baseName { get; }
        abstract public void CreateInstance(RoleLocation location);
        abstract public void DestroyInstances();
        abstract public TileData.Draw GetDraw();
    }
}
