using UnityEngine;
using FunTileCore;

namespace Dungeon
{
    /// <summary>
    /// Owner of the level's tile layer: builds it, keeps its cameras' tiles in view, unloads it.
    /// </summary>
    public class TileManager : MonoBehaviour
    {
        SpriteTile.TileLayer m_tileLayer = null;

        /// <summary>
        /// Level tile layer.
        /// </summary>
        public SpriteTile.TileLayer tileLayer { get { return m_tileLayer; } }

        /// <summary>
        /// Build the layer of a level: cells and colliders now, sprites and roles on TileLayer.Initialize.
        /// border: cells cached round each camera's view. lineCount: nothing reads it (0 for a dungeon, MapLayer.BLOB for a road).
        /// </summary>
        public void InitializeLevel(TileStack stack, float scale, Camera[] cameras, int border, int lineCount)
        {
            m_tileLayer = new SpriteTile.TileLayer(stack, scale, cameras, border);
        }

        /// <summary>
        /// Remove the roles' instances and the tile sprites.
        /// </summary>
        public void UnloadLevel()
        {
            m_tileLayer.stack.UninitializeRoles();
            m_tileLayer.Release();
            m_tileLayer = null;
        }

        /// <summary>
        /// Follow camera moves.
        /// </summary>
        void Update()
        {
            if (m_tileLayer != null)
            {
                m_tileLayer.UpdateCameras();
            }
        }
    }
}
