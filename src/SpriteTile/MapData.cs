namespace SpriteTile
{
	using QuareVia;


	/// <summary>
	/// A row-major grid: item (x, y) is at data[x + y * width]. The accessors do not bounds-check,
	/// so an x past the width lands in the next row.
	/// </summary>
	public class MapData
	{
		public const int missingTile = -3;
		public const int tempTile = -99;

		public Int2 mapSize;
		public MapItem[] data;

		/// <summary>Constructor for a map of a certain size.</summary>
		/// <param name="size">The size (width/height in tiles).</param>
		public MapData(Int2 size, bool clear)
		{
			InitializeMap(size, clear);
		}

		public int tileSize
		{
			get
			{
				return mapSize.x * mapSize.y;
			}
		}

		/// <summary> Readjust a map to be a new size, dumping all data. </summary>
		public void InitializeMap(Int2 size, bool clear)
		{
			// Sizes below 1 are raised to 1, so the array is never empty: (0, 5) becomes 1x5.
			if (size.x < 1) size.x = 1;
			if (size.y < 1) size.y = 1;

			mapSize = size;
			data = new MapItem[tileSize];
			// -1 marks an empty tile; without clear, every item keeps its default value.
			if (clear)
			{
				for (int k = 0; k < tileSize; k++)
				{
					data[k].tile = -1;
				}
			}
		}

		/// <summary>Access the map item at a map coordinate. </summary>
		public MapItem GetMapItem(Int2 p)
		{
			return data[p.x + p.y * mapSize.x];
		}

		/// <summary>Access the map item at a map coordinate. </summary>
		public MapItem GetMapItem(int x, int y)
		{
			return data[x + y * mapSize.x];
		}

		/// <summary>Creates an element that contains both the map item and the position of that map item. </summary>
		public MapElement GetMapElement(Int2 p)
		{
			// The element is built from a reference to the array item; SetMapElement stores the
			// item back.
			return new MapElement(p, ref data[p.x + p.y * mapSize.x]);
		}
		/// <summary>Store the element's position and map data back into the map at those coordinates. </summary>
		public void SetMapElement(ref MapElement b)
		{
			data[b.position.x + b.position.y * mapSize.x] = b.item;
		}

		/// <summary>Get the tile number from the map. </summary>
		public short GetTile(int x, int y)
		{
			return data[x + y * mapSize.x].tile;
		}

		/// <summary>Get the tile number from the map. </summary>
		public short GetTile(Int2 p)
		{
			return data[p.x + p.y * mapSize.x].tile;
		}

		/// <summary>Set the tile number at a specific position. </summary>
		public void SetTile(Int2 p, short t)
		{
			int i = p.x + p.y * mapSize.x;
			data[i].tile = t;
		}
		/// <summary>Set the tile number and block rotation at a specific position. </summary>
		public void SetTile(Int2 p, short t, float rotation)
		{
			int i = p.x + p.y * mapSize.x;
			data[i].Set(t, rotation);
		}
		/// <summary>Set the tile number across a block of two inclusive (begin and end) map coordinates. </summary>
		public void SetTileBlock(Int2 p1, Int2 p2, short t)
		{
			// Clamping keeps each corner on the map but does not order them; if p1 lies past p2 on
			// an axis, nothing is set.
			Clamp(ref p1, ref p2);//limit to map size

			for (int j = p1.y; j <= p2.y; j++)
			  {
			   for (int i = p1.x; i <= p2.x; i++)
			   {
			    data[i + j * mapSize.x].tile = t;
			   }
			  }
		}

		/// <summary>Set the tile number and block rotation across a block of two inclusive (begin and end) map coordinates. </summary>
		public void SetTileBlock(Int2 p1, Int2 p2, short t, float rotation)
		{
			Clamp(ref p1, ref p2);//limit to map size

			for (int j = p1.y; j <= p2.y; j++)
			{
				for (int i = p1.x; i <= p2.x; i++)
				{
					int index = i + j * mapSize.x;
					data[index].Set(t, rotation);
				}
			}
		}

		/// <summary>
		/// The source corners are inclusive and not clamped. Destination cells before 0 are skipped
		/// and those past the end stop the row or column: with destPos.x = -2, the first two source
		/// columns are dropped.
		/// </summary>
		public void CopyBlockTo(Int2 p1, Int2 p2, MapData dest, Int2 destPos, bool skipEmpties, bool delete)
		{

			int j = destPos.y - 1;
			for (int y = p1.y; y <= p2.y; y++)
			{
				if (++j < 0) { continue; }
				if (j >= dest.mapSize.y) { break; }

				int i = destPos.x - 1;
				for (int x = p1.x; x <= p2.x; x++)
				{
					if (++i < 0) { continue; }
					if (i >= dest.mapSize.x) { break; }

					int sourceIndex = x + y * mapSize.x;
					int destIndex = i + j * dest.mapSize.x;
					// A negative tile is empty; with skipEmpties these leave the destination
					// untouched, even when deleting.
					if (skipEmpties && data[sourceIndex].tile < 0) { continue; }

					if (!delete)
					{
						dest.data[destIndex] = data[sourceIndex];
					}
					else
					{
						dest.data[destIndex].Set(-1, 0f);
					}
				}
			}
		}




		/// <summary>
		/// Width and height swap. Turning left maps (x, y) to (y, oldWidth-1-x); turning right maps
		/// it to (oldHeight-1-y, x). Each rotation changes by 90 degrees. Example: a 3x2 map turned
		/// left sends (0,0) to (0,2).
		/// </summary>
		public MapData GetRotated(bool left)
		{
			float offset = left ? 90f : -90f;
			MapData updatedMap = new MapData(new Int2(mapSize.y, mapSize.x), false);

			int x = left ? 0 : updatedMap.mapSize.x - 1;
			int xAdd = left ? 1 : -1;

			for (int y = 0; y < mapSize.y; y++)
			{
				int y2 = left ? updatedMap.mapSize.y - 1 : 0;
				int y2Add = left ? -1 : 1;

				for (int x2 = 0; x2 < mapSize.x; x2++)
				{
					int index = x2 + y * mapSize.x;
					int index2 = x + y2 * updatedMap.mapSize.x;
					MapItem mapItem = data[index];
					updatedMap.data[index2].Set(mapItem.tile, mapItem.GetRotation() + offset);
					y2 += y2Add;
				}
				x += xAdd;
			}
			return updatedMap;
		}
		/// <summary>Gets the rotation of a tile at a position. </summary>
		public float GetRotation(Int2 p)
		{
			return GetRotation(p.x, p.y);
		}
		/// <summary>Gets the rotation of a tile at a position. </summary>
		public float GetRotation(int x, int y)
		{
			return data[x + y * mapSize.x].GetRotation();
		}

		/// <summary>Sets the rotation of a tile at a position. </summary>
		public void SetRotation(Int2 p, float rotation)
		{
			SetRotation(p.x, p.y, rotation);
		}
		/// <summary>Sets the rotation of a tile at a position. </summary>
		public void SetRotation(int x, int y, float rotation)
		{
			data[x + y * mapSize.x].SetRotation(rotation);
		}
		/// <summary>Sets the rotation of tiles in a block. </summary>
		public void SetRotationBlock(Int2 p1, Int2 p2, float rotation)
		{
			Clamp(ref p1, ref p2);//limit to map size

			for (int j = p1.y; j <= p2.y; j++)
			{
				for (int i = p1.x; i <= p2.x; i++)
				{
					data[i + j * mapSize.x].SetRotation(rotation);
				}
			}
		}


		/// <summary>
		/// p2 is inclusive and neither corner is clamped, so the block must lie on the map:
		/// (2,3)-(4,3) gives a 3x1 map.
		/// </summary>
		public MapData GetBlock(Int2 p1, Int2 p2)
		{
			MapData mapData = new MapData(p2 - p1 + Int2.ONE, false);
			int destRow = 0;
			for (int j = p1.y; j <= p2.y; j++)
			{
				int index = p1.x + j * mapSize.x;
				int index2 = destRow++ * mapData.mapSize.x;
				System.Array.Copy(data, index, mapData.data, index2, mapData.mapSize.x);
			}
			return mapData;
		}
		/// <summary>
		/// Copies whole rows of mapData starting at p, so the block must fit inside this map.
		/// </summary>
		public void SetBlock(Int2 p, MapData mapData)
		{
			int j2 = p.y + mapData.mapSize.y;
			int destRow = 0;
			for (int j = p.y; j < j2; j++)
			{
				int index = p.x + j * mapSize.x;
				int index2 = destRow++ * mapData.mapSize.x;
				System.Array.Copy(mapData.data, index2, data, index, mapData.mapSize.x);
			}
		}

		/// <summary>Clear a tile number from the map and shift higher tile numbers down by one. </summary>
		public bool RemoveTile(short tile)
		{
			bool removed = false;
			for (int i = 0, imax = data.Length; i < imax; i++)
			{
				if (data[i].tile == tile)
				{
					data[i].tile = -1;
					removed = true;
				}
				else if (data[i].tile > tile)
				{
					data[i].tile--;
					removed = true;
				}
			}

			return removed;
		}
		/// <summary>Clear all tiles to empty. </summary>
		public void DeleteSpriteSetTiles()
		{
			for (int i = 0, imax = data.Length; i < imax; i++)
			{
				data[i].tile = -1;
			}
		}

		/// <summary>Clamp a rectangle into a size. </summary>
		public void Clamp(ref Int2 p1, ref Int2 p2)
		{
			p1.x = UnityEngine.Mathf.Clamp(p1.x, 0, mapSize.x - 1);
			p1.y = UnityEngine.Mathf.Clamp(p1.y, 0, mapSize.y - 1);
			p2.x = UnityEngine.Mathf.Clamp(p2.x, 0, mapSize.x - 1);
			p2.y = UnityEngine.Mathf.Clamp(p2.y, 0, mapSize.y - 1);
		}

		/// <summary>Turns this map upside down by flipping the Y axis. </summary>
		public void Invert()
		{
			// Row r moves to row height-1-r. A separate buffer is needed because copying in place
			// would overwrite rows not yet moved.
			MapItem[] newData = new MapItem[data.Length];
			int i2 = data.Length - mapSize.x;
			int i = 0;
			while (i < data.Length)
			{
				System.Array.Copy(data, i, newData, i2, mapSize.x);
				i2 -= mapSize.x;
				i += mapSize.x;
			}
			System.Array.Copy(newData, data, data.Length);
		}
	}
}
