/*
 * Copies each drawn submap of a TileStack (every one but the last, which holds roles) into
 * editable maps. It builds a per-cell collider bitmask from tiles flagged as using a collider and
 * creates one LayerCamera per Unity camera. Initialize then caches sprites and spawns role
 * instances in role order. SetCell keeps the map copy, the collider bits and every camera's sprite
 * in step. Cells off the map read as empty, with the border tile on the top depth, and as fully
 * blocked for colliders.
 */
using UnityEngine;
using FunTileCore;
using QuareVia;

namespace SpriteTile
{
	public class TileLayer
	{
		/// <summary>
		/// All 16 bits are set, so any mask test on an off-map cell finds a hit.
		/// </summary>
		private const ushort OUTSIDE_COLLIDERS = 0xFFFF; // off the map every cell blocks
		
		private static Material s_defaultMaterial = null;
		private static Material s_opaqueMaterial = null;
		
		private TileStack m_stack = null;
		private TileMap[] m_maps = null; // copies of the drawn submaps (all but "Roles"), changed by SetCell
		private ushort[] m_colliders = null; // bit n: tile with collider on depth n; bits 12-15 set by the game
		private LayerTile[] m_tiles = null;
		private string[] m_mapLayers = null;
		private Int2 m_mapSize = Int2.ZERO;
		private LayerCamera[] m_cameras = null;
		private ContainerCache m_container = null;
		private Vector3 m_offset = Vector3.zero;
		
		private int m_border = 0;
		/// <summary>
		/// With TILE_EMPTY, border cells show nothing until SetBorder is called.
		/// </summary>
		private uint m_borderTile = TileData.TILE_EMPTY;
		private float m_borderRotation = 0f;
		
		public TileLayer(TileStack stack, float scale, Camera[] cameras, int border)
		{
			m_stack = stack;
			m_mapSize = new Int2(stack.cellWidth, stack.cellHeight);
			
			TileSet tileSet = stack.tileSet;
			// Indexed by tile id; GetTile returns null for ids past the end.
			m_tiles = new LayerTile[tileSet.tileCount];
			for(int i = 0; i < m_tiles.Length; i++)
			{
				TileSet.Tile tile = tileSet.GetTileData(i);
				m_tiles[i] = new LayerTile(tile.sprite, tile.useNonTransparent);
			}
			
			// The last submap holds roles and is not drawn; Initialize reads it at index mapDepth.
			m_maps = new TileMap[stack.submapCount - 1];
			m_mapLayers = new string[m_maps.Length];
			// Row-major order: with a width of 10, cell (3,2) is at index 23.
			m_colliders = new ushort[m_mapSize.x * m_mapSize.y];
			for(int depth = 0; depth < m_maps.Length; depth++)
			{
				m_maps[depth] = stack.GetSubmap(depth).GetBlock(0, 0, m_mapSize.x - 1, m_mapSize.y - 1);
				m_mapLayers[depth] = m_maps[depth].name;
				for(int y = 0; y < m_mapSize.y; y++)
				{
					for(int x = 0; x < m_mapSize.x; x++)
					{
						if(UsesCollider(m_maps[depth].GetTile(x, y)))
						{
							// Depth d sets bit d, so a collider tile on depth 2 adds mask 4.
							m_colliders[x + y * m_mapSize.x] |= (ushort)(1 << depth);
						}
					}
				}
			}
			
			m_cameras = new LayerCamera[cameras.Length];
			for(int i = 0; i < cameras.Length; i++)
			{
				// Every camera gets the same scale and border.
				m_cameras[i] = new LayerCamera(this, scale, cameras[i], border);
			}
		}
		
		public static Material defaultMaterial
		{
			get
			{
				// Created on first use and shared through a static field by every layer.
				if(s_defaultMaterial == null) { s_defaultMaterial = new Material(Shader.Find("Sprites/Default")); }
				return s_defaultMaterial;
			}
		}
		
		public static Material opaqueMaterial
		{
			get
			{
				if(s_opaqueMaterial == null) { s_opaqueMaterial = new Material(Shader.Find("Unlit/Texture")); }
				return s_opaqueMaterial;
			}
		}
		
		public TileStack stack { get { return m_stack; } }
		public Int2 mapSize { get { return m_mapSize; } }
		public int mapDepth { get { return m_maps.Length; } }
		public string[] mapLayers { get { return m_mapLayers; } }
		public ContainerCache container { get { return m_container; } }
		public Vector3 offset { get { return m_offset; } }
		
		// cells off the map, up to border cells away, show tile
		public void SetBorder(int border, uint tile, float rotation)
		{
			m_border = border;
			m_borderTile = tile;
			m_borderRotation = rotation;
		}
		
		// sprites for the cameras, then the roles of the "Roles" submap (they read and write cells and colliders)
		public void Initialize()
		{
			m_container = ContainerCache.ContainerPool.TakeFrom("TileLayer");
			m_container.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
			foreach(LayerCamera layerCamera in m_cameras)
			{
				// The flags passed here differ from ForceUpdate, which passes true first.
				layerCamera.CacheSprites(false, false);
			}
			
			RoleSet roleSet = m_stack.roleSet;
			// Without a role set, only the sprites are set up.
			if(roleSet == null) { return; }
			TileMap roles = m_stack.GetSubmap(mapDepth);
			// Roles go in role order, with a full map scan each, so every instance of one role
			// exists before the next role starts.
			for(int order = 0; order < roleSet.roleCount; order++)
			{
				uint role = roleSet.GetOrderRole(order);
				RoleBase roleBase = roleSet.GetRoleBase(role);
				if(roleBase == null) { continue; }
				for(int y = 0; y < m_mapSize.y; y++)
				{
					for(int x = 0; x < m_mapSize.x; x++)
					{
						TileMap.Cell cell = roles.GetCell(x, y);
						if(cell.tile == role)
						{
							roleBase.CreateInstance(new RoleLocation(x, y, cell.rotation));
						}
					}
				}
			}
		}
		
		public void Release()
		{
			if(m_container != null)
			{
				// Nulling the container makes a second Release do nothing.
				m_container.Release();
				m_container = null;
			}
		}
		
		// recache and redraw every camera's view
		public void ForceUpdate()
		{
			foreach(LayerCamera layerCamera in m_cameras)
			{
				layerCamera.CacheSprites(true, false);
				layerCamera.UpdateCamera();
				layerCamera.RefreshSprites();
			}
		}
		
		public void UpdateCameras()
		{
			foreach(LayerCamera layerCamera in m_cameras)
			{
				layerCamera.UpdateCamera();
			}
		}
		
		public LayerCamera GetCamera(int index)
		{
			return m_cameras[index];
		}
		
		public LayerTile GetTile(uint tile)
		{
			// Ids at or past the tile count give null.
			return (tile < m_tiles.Length) ? m_tiles[tile] : null;
		}
		
		// the tile set holds no animations (LayerCamera.AnimateTiles does nothing)
		public AnimationInfo GetAnim(uint tile)
		{
			return null;
		}
		
		public Vector3 GetWorldPosition(Int2 pos)
		{
			// One world unit per cell plus the offset: (3,2) maps to offset + (3,2,0).
			return m_offset + new Vector3(pos.x, pos.y, 0f);
		}
		
		public bool GetCells(Int2 pos, ref TileMap.Cell[] cells)
		{
			// The array is reused when its length matches mapDepth, so callers can pass the same
			// one each time.
			if(cells == null || cells.Length != mapDepth) { cells = new TileMap.Cell[mapDepth]; }
			bool inside = OnMap(pos);
			for(int depth = 0; depth < cells.Length; depth++)
			{
				cells[depth] = inside ? m_maps[depth].GetCell(pos.x, pos.y) : new TileMap.Cell(TileData.TILE_EMPTY, 0f);
			}
			// With border 2 and a map 10 wide, x from -2 to 11 gets the border tile; the result is
			// still false.
			if(!inside && pos.x >= -m_border && pos.y >= -m_border &&
				pos.x < m_mapSize.x + m_border && pos.y < m_mapSize.y + m_border)
			{
				cells[cells.Length - 1] = new TileMap.Cell(m_borderTile, m_borderRotation); // border overlays the top depth
			}
			return inside;
		}
		
		public void SetCell(Int2 pos, int layer, uint tile, float rotation)
		{
			// An out-of-range layer is logged and nothing changes.
			if(layer < 0 || layer >= mapDepth)
			{
				Debug.LogError("Tile layer depth invalid: " + layer);
				return;
			}
			m_maps[layer].SetCell(pos.x, pos.y, tile, rotation);
			// Only this depth's bit follows the new tile; other depths and game bits stay as they
			// were.
			SetColliders(pos, (ushort)(1 << layer), UsesCollider(tile));
			foreach(LayerCamera layerCamera in m_cameras)
			{
				layerCamera.SetSprite(pos.x, pos.y, layer, tile, rotation);
			}
		}
		
		public void SetTint(int x, int y, Color tint)
		{
			foreach(LayerCamera layerCamera in m_cameras)
			{
				layerCamera.SetTint(x, y, tint);
			}
		}
		
		public ushort GetColliders(Int2 pos)
		{
			// Off the map this returns OUTSIDE_COLLIDERS.
			return OnMap(pos) ? m_colliders[pos.x + pos.y * m_mapSize.x] : OUTSIDE_COLLIDERS;
		}
		
		public ColliderCell GetColliderCell(Int2 pos)
		{
			// Each call returns a new cursor.
			return new ColliderCell(this, pos);
		}
		
		public void SetCollider(Int2 pos, int bit, bool set)
		{
			// bit 12 gives mask 0x1000.
			SetColliders(pos, (ushort)(1 << bit), set);
		}
		
		// every cell of the rectangle between two corners (in any order)
		public void SetColliderBlock(Int2 from, Int2 to, int bit, bool set)
		{
			// From (5,5) to (3,7), inclusive, covers x 3–5 and y 5–7, which is 9 cells; clamping
			// drops the parts off the map.
			IntRect block = IntRect.OrderMinMax(from.x, from.y, to.x, to.y, IntRect.Inclusive.TRUE);
			block.ClampPositive(m_mapSize.x, m_mapSize.y);
			for(int y = block.y; y < block.yEnd; y++)
			{
				for(int x = block.x; x < block.xEnd; x++)
				{
					SetColliders(new Int2(x, y), (ushort)(1 << bit), set);
				}
			}
		}
		
		// set or clear the mask bits of a cell; off the map nothing changes
		internal void SetColliders(Int2 pos, ushort mask, bool set)
		{
			if(OnMap(pos))
			{
				int i = pos.x + pos.y * m_mapSize.x;
				// Clearing mask 4 from 0b0110 leaves 0b0010.
				m_colliders[i] = (ushort)(set ? (m_colliders[i] | mask) : (m_colliders[i] & ~mask));
			}
		}
		
		private bool OnMap(Int2 pos)
		{
			return pos.x >= 0 && pos.y >= 0 && pos.x < m_mapSize.x && pos.y < m_mapSize.y;
		}
		
		private bool UsesCollider(uint tile)
		{
			TileSet.Tile data = m_stack.tileSet.GetTileData((int)tile);
			// A tile with no data counts as having no collider.
			return data != null && data.useCollider;
		}
	}
}
