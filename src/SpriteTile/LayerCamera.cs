/*
 * Keeps a camera-sized grid of pooled LayerSprites for one TileLayer and scrolls it as a ring
 * buffer, so only cells coming into view are read again from the map. CacheSprites sizes the grid
 * from the camera viewport plus a border and places each cell. UpdateCamera finds the view's
 * lower-left cell on each call, rebuilds the grid on zoom, and rewrites only newly exposed cells.
 * Map cell (x, y) lives in m_sprites[y mod height][x mod width], and SetSprite, SetTint and the
 * refresh loops all depend on that. CacheSprites must run before the others, because they index
 * m_sprites.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;

namespace SpriteTile
{
	public class LayerCamera
	{
		private TileLayer m_layer = null;
		/// <summary>
		/// Scratch buffer with one cell per map depth, reused by UpdateTileObject so reading cells
		/// allocates nothing.
		/// </summary>
		private FunTileCore.TileMap.Cell[] m_getCache = null;

		private Vector3 m_scale = Vector3.zero;
		private Camera m_camera = null;
		/// <summary>
		/// Extra tiles cached past each screen edge.
		/// </summary>
		private int m_border = 0;
		
		private Int2 m_viewSize = Int2.ZERO; // size of the viewable part of the map in tiles
		private Int2 m_lastCamPos = Int2.ZERO; // last trigger point position [ x[0, width] y[0, height] ]
		
		/// <summary>
		/// Camera z and orthographic size as last seen. A change in either counts as a zoom and
		/// makes UpdateCamera re-cache.
		/// </summary>
		private float m_lastCameraZ = 0;
		private float m_lastCameraSize = 0;
		
		private Int2 m_lowerLeft = Int2.ZERO; // lower/left of map [ x[-inf, inf] y[-inf, inf] ]
		private Int2 m_clampLowerLeft = Int2.ZERO; // lower/left of map [ x[0, width] y[0, height] ]
		private Int2 m_clampUpperRight = Int2.ZERO; // upper/right of map [ x[-inf, inf] y[-inf, inf] ]
		
		/// <summary>
		/// Rows of cells indexed [row][column]. It can hold more rows or columns than the current
		/// view; the extras are set inactive.
		/// </summary>
		private List<List<LayerSprites>> m_sprites = new List<List<LayerSprites>>();
		
		/// <summary>
		/// Records the camera's z and size at construction, so the first UpdateCamera sees no zoom
		/// unless the camera has changed since.
		/// </summary>
		public LayerCamera(TileLayer layer, float scale, Camera camera, int border)
		{
			m_layer = layer;
			m_getCache = new FunTileCore.TileMap.Cell[m_layer.mapDepth];
			m_scale = new Vector3(scale, scale, 1f);
			m_camera = camera;
			m_border = border;
			
			m_lastCameraZ = m_camera.transform.position.z;
			m_lastCameraSize = m_camera.orthographicSize;
		}
		
		public Vector3 position { get { return m_camera.transform.position; } }
		public bool isOrthographic { get { return m_camera.orthographic; } }
		public float orthographicSize { get { return m_camera.orthographicSize; } }
		
		public Int2 lowerLeft { get { return m_clampLowerLeft; } }
		public Int2 upperRight { get { return m_clampUpperRight; } }
		
		public Vector3 ScreenToWorldPosition(Vector2 p)
		{
			return m_camera.ScreenToWorldPoint(new Vector3(
				p.x, p.y, m_camera.transform.position.z));
		}
		
		// cache sprites for tiles in viewport
		// if update is false allocation of new buffers may occur
		// return true if camera has changed since last cache
		public bool CacheSprites(bool update, bool cameraChange)
		{
			// temp keeps the camera's real position, which is restored at the end. The rotation is
			// zeroed and left at zero, so the corners line up with the tile axes.
			Vector3 temp = m_camera.transform.position;
			m_camera.transform.eulerAngles = Vector3.zero;
			
			// temp change camera position for offset
			Vector3 preOffset = m_camera.transform.position;
			if(m_layer.offset != Vector3.zero)
			{
				m_camera.transform.position -= new Vector3(m_layer.offset.x, m_layer.offset.y, 0f);
			}
			
			// Depth is the negated camera z, which reaches the z = 0 plane for a camera at
			// negative z.
			float camWorldZ = -m_camera.transform.position.z;
			Vector3 ll = m_camera.ScreenToWorldPoint(new Vector3(
				Screen.width*m_camera.rect.x,
				Screen.height*m_camera.rect.y,
				camWorldZ));
			Vector3 ur = m_camera.ScreenToWorldPoint(new Vector3(
				Screen.width*m_camera.rect.x + Screen.width*m_camera.rect.width,
				Screen.height*m_camera.rect.y + Screen.height*m_camera.rect.height,
				camWorldZ));
			
			// Bounds are padded by one tile below and left, two tiles above and right, and
			// m_border on every side; right and top are exclusive. Example: ll.x 3.4, ur.x 12.6
			// and border 1 give left 1 and right 16, so the width is 15.
			int left = (int)Mathf.Round(ll.x-1) - m_border;
			int right = (int)Mathf.Round(ur.x+2) + m_border;
			int bottom = (int)Mathf.Round(ll.y-1) - m_border;
			int top = (int)Mathf.Round(ur.y+2) + m_border;
			
			Int2 viewSize = new Int2(right - left, top - bottom);
			
			// With update set and an unchanged view size, the grid is kept as it is and no cell is
			// moved.
			if(update && viewSize == m_viewSize)
			{
				m_camera.transform.position = preOffset; // undo temp change
				return false;
			}
			
			// create new cache size
			
			m_viewSize = viewSize;
			
			int mapWidth = m_layer.mapSize.x;
			int mapHeight = m_layer.mapSize.y;
			
			m_lowerLeft = new Int2(left, bottom);
			m_lastCamPos = m_lowerLeft;
			
			// cache enough tiles to fit the screen
			
			int spriteIndex = 0;
			
			for(int py = bottom; py < top; py++)
			{
				List<LayerSprites> row;
				// Without update, new rows and cells are always created and appended. With update,
				// existing ones are reused and reactivated, and only missing ones are created.
				if(!update || spriteIndex >= m_sprites.Count)
				{
					row = new List<LayerSprites>();
					m_sprites.Add(row);
				}
				else
				{
					row = m_sprites[spriteIndex];
				}
				
				int rowIndex = 0;
				
				for(int px = left; px < right; px++)
				{
					if(!update || (update && rowIndex >= row.Count))
					{
						LayerSprites sprite = new LayerSprites(m_layer.mapLayers, m_scale, m_layer.container);
						row.Add(sprite);
					}
					else
					{
						row[rowIndex].active = true;
					}
					
					rowIndex++;
				}
				
				if(rowIndex < row.Count)
				{
					// move old ones to inactive position
					for(int i = rowIndex; i < row.Count; i++)
					{
						row[i].active = false;
					}
				}
				
				spriteIndex++;
			}
			
			if(update && spriteIndex < m_sprites.Count)
			{
				// move old ones to inactive position
				for(int i = spriteIndex; i < m_sprites.Count; i++)
				{
					List<LayerSprites> row = m_sprites[i];
					for(int j = 0; j < row.Count; j++)
					{
						row[j].active = false;
					}
				}
			}

			// set tile caches positions into map scene

			int y = GetSpriteMod(bottom, m_viewSize.y);
			// The starting ring indexes are the bounds modulo the view size, made non-negative.
			// This puts cell (px, py) at [py mod height][px mod width], and each index wraps to 0
			// at its size.
			int x = GetSpriteMod(left, m_viewSize.x);
			Vector3 blockOffset = Vector3.zero;
			blockOffset.y = bottom;
			for(int py = bottom; py < top; py++)
			{
				blockOffset.x = left;
				int xx = x;
				for(int px = left; px < right; px++)
				{
					LayerSprites cache = m_sprites[y][xx];
					if(++xx >= m_viewSize.x) xx = 0;
					cache.position = blockOffset;
					blockOffset.x++;
				}
				blockOffset.y++;
				if(++y >= m_viewSize.y) y = 0;
			}

			// adjust map root container position
			m_layer.container.position = new Vector3(m_layer.offset.x, m_layer.offset.y,
				m_layer.container.position.z);
			
			// Clamped to the map: the lower-left is no less than 0, and the inclusive upper-right
			// is no more than the last map cell. GetSpritePos treats this as the writable range.
			m_clampLowerLeft = new Int2(Mathf.Max(left, 0), Mathf.Max(bottom, 0));
			m_clampUpperRight = new Int2(Mathf.Min(right-1, mapWidth-1), Mathf.Min(top-1, mapHeight-1));

			m_camera.transform.position = temp; // undo temp change
			
			return true; // new trigger position
		}
		
		/// <summary>
		/// On a zoom, this re-caches and refreshes every cell. Otherwise it rewrites only the cells
		/// outside the rectangle the previous call covered.
		/// </summary>
		public void UpdateCamera()
		{
			m_camera.transform.eulerAngles = Vector3.zero;
			
			// if camera has zoomed spritesheet needs to be cached for new spacing and size
			float worldZ = m_camera.transform.position.z;
			float orthographicSize = m_camera.orthographicSize;
			if(worldZ != m_lastCameraZ || orthographicSize != m_lastCameraSize)
			{
				m_lastCameraZ = worldZ;
				m_lastCameraSize = orthographicSize;
				
				if(CacheSprites(true, false))
				{
					RefreshSprites();
				}
			}
			
			Vector3 temp = m_camera.transform.position;
			m_camera.transform.position -= m_layer.offset;
			Vector3 drawPos = m_camera.ScreenToWorldPoint(new Vector3(
				Screen.width*m_camera.rect.x,
				Screen.height*m_camera.rect.y,
				-m_camera.transform.position.z)); // clip to 0 (level)
			m_camera.transform.position = temp; // undo temp change
			
			// check if we are out of bounds (slightly out) of trigger
			// return if we are safe
			
			m_lowerLeft.x = (int)Mathf.Round(drawPos.x-1) - m_border;
			m_lowerLeft.y = (int)Mathf.Round(drawPos.y-1) - m_border;
			
			// If the lower-left cell has not changed, no cell has come into view, so nothing is
			// redrawn.
			if(m_lowerLeft.x == m_lastCamPos.x && m_lowerLeft.y == m_lastCamPos.y) return;

			int mapWidth = m_layer.mapSize.x;
			int mapHeight = m_layer.mapSize.y;
			
			m_clampLowerLeft.x = Mathf.Max(m_lowerLeft.x, 0);
			m_clampLowerLeft.y = Mathf.Max(m_lowerLeft.y, 0);
			
			m_clampUpperRight.x = Mathf.Min(m_lowerLeft.x + m_viewSize.x - 1, mapWidth-1);
			m_clampUpperRight.y = Mathf.Min(m_lowerLeft.y + m_viewSize.y - 1, mapHeight-1);

			int top = m_lowerLeft.y + m_viewSize.y;
			int right = m_lowerLeft.x + m_viewSize.x;
			int lastTop = m_lastCamPos.y + m_viewSize.y;
			int lastRight = m_lastCamPos.x + m_viewSize.x;

			int i = GetSpriteMod(m_lowerLeft.y, m_viewSize.y);
			int j = GetSpriteMod(m_lowerLeft.x, m_viewSize.x);
			
			Vector3 blockOffset = Vector3.zero;
			blockOffset.y = m_lowerLeft.y;
			// A cell is rewritten only if it lies outside the previous rectangle in x or in y.
			// Example: a one-tile move to the right rewrites just the new right column, whose ring
			// slot held the old leftmost column.
			for(int y = m_lowerLeft.y; y < top; y++)
			{
				int jj = j;
				bool outY = y < m_lastCamPos.y || !(y < lastTop);
				blockOffset.x = m_lowerLeft.x;
				for(int x = m_lowerLeft.x; x < right; x++)
				{
					bool outX = x < m_lastCamPos.x || !(x < lastRight);
					if(outX || outY)
					{
						LayerSprites sprites = m_sprites[i][jj];
						UpdateTileObject(x, y, sprites);
						sprites.position = blockOffset;
					}
					blockOffset.x++;
					if(++jj >= m_viewSize.x) jj = 0;
				}
				blockOffset.y++;
				if(++i >= m_viewSize.y) i = 0;
			}
			
			m_lastCamPos = m_lowerLeft;
		}
		
		/// <summary>
		/// Rewrites every cell of the current view from map data, walking the ring from the
		/// lower-left slot. Cell positions are not changed.
		/// </summary>
		public void RefreshSprites()
		{
			int top = m_lowerLeft.y + m_viewSize.y;
			int right = m_lowerLeft.x + m_viewSize.x;
			
			int i = GetSpriteMod(m_lowerLeft.y, m_viewSize.y);
			int j = GetSpriteMod(m_lowerLeft.x, m_viewSize.x);
			
			for(int y = m_lowerLeft.y; y < top; y++)
			{
				int jj = j;
				for(int x = m_lowerLeft.x; x < right; x++)
				{
					LayerSprites sprites = m_sprites[i][jj];
					UpdateTileObject(x, y, sprites);
					if(++jj >= m_viewSize.x) jj = 0;
				}
				if(++i >= m_viewSize.y) i = 0;
			}
		}
		
		/// <summary>
		/// Applies to every cached cell, active or not. Cells created later also get it, because
		/// CacheSprites passes m_scale to new LayerSprites.
		/// </summary>
		public void SetScale(float scale)
		{
			m_scale = new Vector3(scale, scale, 1f);

			for(int i = 0; i < m_sprites.Count; i++)
			{
				for(int j = 0; j < m_sprites[i].Count; j++)
				{
					m_sprites[i][j].scale = m_scale;
				}
			}
		}
		
		/// <summary>
		/// Ignored for cells outside the clamped view. A tile with no LayerTile or no sprite clears
		/// that depth.
		/// </summary>
		public void SetSprite(int x, int y, int depth, uint tile, float rotation)
		{
			Int2 spritePos;
			if(GetSpritePos(x, y, out spritePos))
			{
				LayerSprites sprites = m_sprites[spritePos.y][spritePos.x];
							
				LayerTile layerTile = m_layer.GetTile(tile);
				if(layerTile != null && layerTile.sprite != null)
				{
					sprites.SetSprite(depth, layerTile.sprite, rotation, layerTile.opaque);
				}
				else
				{
					sprites.SetSprite(depth, null, 0, false);
				}
			}
		}
		
		public void SetTint(int x, int y, Color tint)
		{
			Int2 spritePos;
			if(GetSpritePos(x, y, out spritePos))
			{
				LayerSprites sprites = m_sprites[spritePos.y][spritePos.x];
				sprites.SetTint(tint);
			}
		}
		
		public void AnimateTiles()
		{
			// do nothing
		}
		
		/// <summary>
		/// For each depth, an animated tile shows its current frame's tile, or the base tile if the
		/// frame tile is unknown. An unknown tile hides that depth. Opacity always comes from the
		/// base tile.
		/// </summary>
		private void UpdateTileObject(int x, int y, LayerSprites sprites)
		{
			m_layer.GetCells(new Int2(x, y), ref m_getCache);
			for(int i = 0; i < m_layer.mapDepth; i++) // layers
			{
				Sprite sprite = null;
				LayerTile layerTile = m_layer.GetTile(m_getCache[i].tile);
				if(layerTile != null)
				{
					AnimationInfo anim = m_layer.GetAnim(m_getCache[i].tile);
					if(anim != null)
					{
						uint tileInfo = anim.tileInfoArray[anim.frame];
						LayerTile animTile = m_layer.GetTile(tileInfo);
						
						// get anim base tile if invalid anim tile
						if(animTile != null)
						{
							sprite = animTile.sprite;
						}
						else
						{
							sprite = layerTile.sprite;
						}
					}
					else
					{
						sprite = layerTile.sprite;
					}
				}
				
				if(sprite != null)
				{
					sprites.SetSprite(i, sprite, m_getCache[i].rotation, layerTile.opaque);
				}
				else
				{
					sprites.SetSprite(i, null, 0, false);
				}
			}
		}
		
		/// <summary>
		/// Plain % is enough here because the clamped bounds are never negative. Example: view
		/// width 15 and x 32 give column 2.
		/// </summary>
		private bool GetSpritePos(int x, int y, out Int2 spritePos)
		{
			if(x >= m_clampLowerLeft.x && x <= m_clampUpperRight.x &&
				y >= m_clampLowerLeft.y && y <= m_clampUpperRight.y)
			{
				spritePos.x = x % m_viewSize.x;
				spritePos.y = y % m_viewSize.y;
				return true;
			}
			else
			{
				spritePos.x = spritePos.y = 0;
				return false;
			}
		}
		
		/// <summary>
		/// Non-negative modulo: value -3 with mod 15 gives 12, the same slot that CacheSprites and
		/// UpdateCamera use for that negative cell.
		/// </summary>
		private int GetSpriteMod(int value, int mod)
		{
			int x = value % mod;
			if(x < 0)
			{
				x += mod;
			}
			return x;
		}
	}
}
