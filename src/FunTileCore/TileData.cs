/*
 * Implements a grid of tiles where each cell packs an 11-bit tile index and a 5-bit rotation step
 * into one ushort. TileData holds the shared constants: indices 0 to TILE_MAXIMUM are real tiles,
 * the top two codes mark empty and invalid, and rotation snaps to 32 steps of ROTATION_STEP.
 * TileData.Draw derives drawing parameters from a sprite. TileMap keeps a row-major array of
 * packed values and routes every read and write through the static Bits helpers. Single-cell,
 * block, rotated-copy and resize operations therefore share one layout, and Cell is the decoded
 * view handed back to callers.
 */
using UnityEngine;

namespace FunTileCore
{
    public class TileData
    {
        public const uint TILE_EMPTY = 0x7ff; //2047
        /// <summary>
        /// TILE_INVALID is 2046, so TILE_MAXIMUM is 2045 and real tile indices run from 0 to 2045.
        /// </summary>
        public const uint TILE_INVALID = 0x7fe;
        public const uint TILE_MAXIMUM = TILE_INVALID - 1;

        //role ids share the tile index bits of the "Roles" submap
        public const uint WORLD_ROLE = TILE_EMPTY;      //no role
        public const uint ALL_ROLE = TILE_INVALID;      //any role
        /// <summary>
        /// Roles use the same index range as tiles, giving 2046 ids, 0 to 2045.
        /// </summary>
        public const int MAX_ROLES = (int)TILE_MAXIMUM + 1;

        public const float ROTATION_STEP = 360.0f / 32.0f;    //11.25

        //11 bits for a tile index => 2048 tiles => TILE_EMPTY and TILE_INVALID occupy the last 2
        public const ushort TILE_NUMBER_MASK = (1 << 11) - 1; //2047
        public const ushort ROTATION_MASK = (31 << 11);       //63488
        public const int ROTATION_SHIFT = 11;

        /// <summary>
        /// Drawing parameters taken from a sprite. Size and pivot come from the sprite bounds
        /// scaled by spriteScale, offset and scale fit the texture into a centred unit square in UV
        /// space, and rect is the sprite's sub-rectangle normalised to its texture.
        /// </summary>
        public struct Draw
        {
            public Texture2D texture;
            public Vector2 size;
            public Vector2 pivot;
            public Vector2 offset;
            public Vector2 scale;
            public Rect rect;
            public float alpha;

            public Draw(Sprite sprite, float spriteScale, float spriteAlpha)
            {
                if (sprite != null && sprite.texture != null)
                {
                    texture = sprite.texture;

                    float textureW = texture.width;
                    float textureH = texture.height;
                    // The longer texture side maps to 1. A 256x128 texture gives uvSize 1 by 0.5,
                    // so at spriteScale 1 the offsets below are 0 and 0.25, which centres the
                    // short axis.
                    float uvSizeW = (textureW < textureH) ? (textureW / textureH) : 1.0f;
                    float uvSizeH = (textureH < textureW) ? (textureH / textureW) : 1.0f;
                    uvSizeW *= spriteScale;
                    uvSizeH *= spriteScale;

                    float uvOffsetW = (1.0f - uvSizeW) * 0.5f;
                    float uvOffsetH = (1.0f - uvSizeH) * 0.5f;

                    size = new Vector2(sprite.bounds.size.x * spriteScale, sprite.bounds.size.y * spriteScale);
                    pivot = new Vector2(sprite.bounds.center.x * spriteScale, sprite.bounds.center.y * spriteScale);
                    offset = new Vector2(uvOffsetW, uvOffsetH);
                    scale = new Vector2(uvSizeW, uvSizeH);
                    // Sprite.rect is in texture pixels, so dividing by the texture size gives UV
                    // units: a 32x32 sprite at (64,0) in a 128x128 texture becomes (0.5, 0, 0.25,
                    // 0.25).
                    rect = new Rect(sprite.rect.x / textureW,
                                    sprite.rect.y / textureH,
                                    sprite.rect.width / textureW,
                                    sprite.rect.height / textureH);
                }
                else
                {
                    // With no sprite or texture, the result is a spriteScale-sized square over the
                    // full UV range with no pivot; TileSet.GetTileDraw returns this for indices it
                    // cannot resolve.
                    texture = null;
                    size = new Vector2(spriteScale, spriteScale);
                    pivot = Vector2.zero;
                    offset = Vector2.zero;
                    scale = new Vector2(spriteScale, spriteScale);
                    rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
                }

                alpha = spriteAlpha;
            }
        }
    }

    [System.Serializable]
    public class TileMap
    {
        public struct Cell
        {
            uint m_tile;
            float m_rotation;

            public Cell(uint tile, float rotation)
            {
                m_tile = tile;
                m_rotation = rotation;
            }

            public uint tile { get { return m_tile; } }
            public float rotation { get { return m_rotation; } }

            public string tileDisplay { get { return (tile == TileData.TILE_EMPTY) ? "<none>" : (tile <= TileData.TILE_MAXIMUM) ? tile.ToString() : "<inv>"; } }
            public string rotationDisplay { get { return rotation.ToString("f2"); } }
        }

        /// <summary>
        /// Wraps one packed ushort with the tile in the low 11 bits and the rotation step in the
        /// high 5 bits. TileMap calls the static methods directly on its raw array.
        /// </summary>
        public struct Bits
        {
            ushort m_bits;

            public Bits(ushort bits)
            {
                m_bits = bits;
            }

            public Bits(uint tile, float rotation)
            {
                m_bits = SetCell(tile, rotation);
            }

            public Cell cell { get { return GetCell(m_bits); } }
            public uint tile { get { return GetTile(m_bits); } }
            public float rotation { get { return GetRotation(m_bits); } }

            public static Cell GetCell(ushort bits)
            {
                // Rotation decodes as step times 11.25, so it always lies between 0 and 348.75;
                // the bits 0x0805 decode as tile 5 at 11.25 degrees.
                return new Cell(bits & (uint)TileData.TILE_NUMBER_MASK, (bits >> TileData.ROTATION_SHIFT) * TileData.ROTATION_STEP);
            }

            public static uint GetTile(ushort bits)
            {
                return bits & (uint)TileData.TILE_NUMBER_MASK;
            }

            public static float GetRotation(ushort bits)
            {
                return (bits >> TileData.ROTATION_SHIFT) * TileData.ROTATION_STEP;
            }

            public static ushort SetCell(uint tile, float rotation)
            {
                // Rounds to the nearest step, halves away from zero. For 20 degrees, (20 + 5.625)
                // / 11.25 = 2.27, which truncates to step 2, i.e. 22.5 degrees. For a negative
                // angle the half step is subtracted, so truncation toward zero still rounds.
                float rot = (rotation < 0.0f) ? -TileData.ROTATION_STEP : TileData.ROTATION_STEP;
                ushort stp = (ushort)(int)((rotation + (rot * 0.5f)) / TileData.ROTATION_STEP);   //round to closest step
                // Only the low 16 bits survive the cast, so the step wraps modulo 32. A rotation
                // of 354.375 rounds to step 32 and stores as 0, and -90 gives step -8, which
                // stores as step 24, i.e. 270 degrees. The tile is masked, so 2050 stores as 2.
                return (ushort)((stp << TileData.ROTATION_SHIFT) + (tile & TileData.TILE_NUMBER_MASK));
            }

            public static ushort SetTile(ushort bits, uint tile)
            {
                // Keeps the rotation bits and replaces only the tile index.
                return (ushort)((bits & TileData.ROTATION_MASK) + (tile & TileData.TILE_NUMBER_MASK));
            }

            public static ushort SetRotation(ushort bits, float rotation)
            {
                // Same rounding and wrap as SetCell, but keeps the tile bits.
                float rot = (rotation < 0.0f) ? -TileData.ROTATION_STEP : TileData.ROTATION_STEP;
                ushort stp = (ushort)(int)((rotation + (rot * 0.5f)) / TileData.ROTATION_STEP);   //round to closest step
                return (ushort)((stp << TileData.ROTATION_SHIFT) + (bits & TileData.TILE_NUMBER_MASK));
            }
        }

        [SerializeField] string m_name;
        [SerializeField] int m_width;
        [SerializeField] int m_height;
        /// <summary>
        /// Packed cells at index x + y * m_width, with length m_width * m_height; InitializeMap and
        /// Resize replace the whole array.
        /// </summary>
        [HideInInspector, SerializeField] ushort[] m_map;

        public TileMap(string name, int width, int height, QuareVia.BoolReset clear)
        {
            InitializeMap(name, width, height, clear);
        }

        public string name { get { return m_name; } }
        public int cellWidth { get { return m_width; } }
        public int cellHeight { get { return m_height; } }
        public int cellCount { get { return m_width * m_height; } }

        /// <summary>
        /// Both sizes are forced to at least 1. With RESET every cell becomes TILE_EMPTY at
        /// rotation 0. Otherwise the array stays zeroed, which decodes as tile 0 at rotation 0, so
        /// callers passing SKIP must write every cell.
        /// </summary>
        public void InitializeMap(string name, int width, int height, QuareVia.BoolReset clear)
        {
            m_name = (name != null) ? name : string.Empty;
            m_width = Mathf.Max(width, 1);
            m_height = Mathf.Max(height, 1);
            m_map = new ushort[cellCount];
            if (clear == QuareVia.BoolReset.RESET)
            {
                ushort tb = Bits.SetCell(TileData.TILE_EMPTY, 0.0f);
                for (int i = 0; i < cellCount; i++)
                {
                    m_map[i] = tb;
                }
            }
        }

        //tile and rotation

        public Bits GetBits(int index)
        {
            if (index >= 0 && index < cellCount)
            {
                return new Bits(m_map[index]);
            }
            Debug.LogError("Get bits position invalid");
            return new Bits(TileData.TILE_EMPTY, 0.0f);
        }

        public Cell GetCell(int x, int y)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                return Bits.GetCell(m_map[x + (y * m_width)]);
            }
            Debug.LogError("Get cell position invalid");
            return new Cell(TileData.TILE_EMPTY, 0.0f);
        }

        public void SetCell(int x, int y, uint tile, float rotation)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                // TILE_EMPTY is accepted and clears the cell; larger values are logged and
                // replaced by it.
                if (tile > TileData.TILE_EMPTY)
                {
                    Debug.LogError("Set tile index invalid: " + tile);
                    tile = TileData.TILE_EMPTY;
                }
                // Wraps into 0..360, so -45 becomes 315 and stores as step 28.
                rotation = Mathf.Repeat(rotation, 360.0f);
                m_map[x + (y * m_width)] = Bits.SetCell(tile, rotation);
            }
            else
            {
                Debug.LogError("Set cell position invalid");
            }
        }

        public void SetBlockCell(int x1, int y1, int x2, int y2, uint tile, float rotation)
        {
            if (tile > TileData.TILE_EMPTY)
            {
                Debug.LogError("Set tile index invalid: " + tile);
                tile = TileData.TILE_EMPTY;
            }
            rotation = Mathf.Repeat(rotation, 360.0f);

            // The corners may come in either order. The rectangle is ordered and clamped to the
            // map, and rowY holds the flat offset of the current row, so the inner loop only adds
            // dstX.
            QuareVia.IntRect b = QuareVia.IntRect.OrderMinMax(x1, y1, x2, y2, QuareVia.IntRect.Inclusive.TRUE);
            b.ClampPositive(m_width, m_height);
            int rowY = b.y * m_width;

            for (int dstY = b.y; dstY < b.yEnd; dstY++)
            {
                for (int dstX = b.x; dstX < b.xEnd; dstX++)
                {
                    m_map[dstX + rowY] = Bits.SetCell(tile, rotation);
                }
                rowY += m_width;
            }
        }

        public uint GetTile(int x, int y)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                return Bits.GetTile(m_map[x + (y * m_width)]);
            }
            Debug.LogError("Get tile position invalid");
            return TileData.TILE_EMPTY;
        }

        public void SetTile(int x, int y, uint tile)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                if (tile > TileData.TILE_EMPTY)
                {
                    Debug.LogError("Set tile index invalid: " + tile);
                    tile = TileData.TILE_EMPTY;
                }
                int i = x + (y * m_width);
                ushort bits = m_map[i];
                m_map[i] = Bits.SetTile(bits, tile);
            }
            else
            {
                Debug.LogError("Set tile position invalid");
            }
        }

        public void SetBlockTile(int x1, int y1, int x2, int y2, uint tile)
        {
            if (tile > TileData.TILE_EMPTY)
            {
                Debug.LogError("Set tile index invalid: " + tile);
                tile = TileData.TILE_EMPTY;
            }

            // Same rectangle handling as SetBlockCell, but each cell keeps its rotation.
            QuareVia.IntRect b = QuareVia.IntRect.OrderMinMax(x1, y1, x2, y2, QuareVia.IntRect.Inclusive.TRUE);
            b.ClampPositive(m_width, m_height);
            int rowY = b.y * m_width;

            for (int dstY = b.y; dstY < b.yEnd; dstY++)
            {
                for (int dstX = b.x; dstX < b.xEnd; dstX++)
                {
                    ushort bits = m_map[dstX + rowY];
                    m_map[dstX + rowY] = Bits.SetTile(bits, tile);
                }
                rowY += m_width;
            }
        }

        public float GetRotation(int x, int y)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                return Bits.GetRotation(m_map[x + (y * m_width)]);
            }
            Debug.LogError("Get rotation position invalid");
            return 0.0f;
        }

        public void SetRotation(int x, int y, float rotation)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                rotation = Mathf.Repeat(rotation, 360.0f);
                int i = x + (y * m_width);
                ushort bits = m_map[i];
                m_map[i] = Bits.SetRotation(bits, rotation);
            }
            else
            {
                Debug.LogError("Set rotation position invalid");
            }
        }

        public void SetBlockRotation(int x1, int y1, int x2, int y2, float rotation)
        {
            // Same rectangle handling as SetBlockCell, but each cell keeps its tile.
            rotation = Mathf.Repeat(rotation, 360.0f);

            QuareVia.IntRect b = QuareVia.IntRect.OrderMinMax(x1, y1, x2, y2, QuareVia.IntRect.Inclusive.TRUE);
            b.ClampPositive(m_width, m_height);
            int rowY = b.y * m_width;

            for (int dstY = b.y; dstY < b.yEnd; dstY++)
            {
                for (int dstX = b.x; dstX < b.xEnd; dstX++)
                {
                    ushort bits = m_map[dstX + rowY];
                    m_map[dstX + rowY] = Bits.SetRotation(bits, rotation);
                }
                rowY += m_width;
            }
        }

        //map options

        public bool ClearTile(uint tile)
        {
            // Empties every cell that holds the tile, keeping its rotation, and reports whether
            // any cell matched. Passing TILE_EMPTY returns true whenever an empty cell exists,
            // without changing anything.
            bool r = false;
            for (int i = 0; i < m_map.Length; i++)
            {
                ushort bits = m_map[i];
                if (Bits.GetTile(bits) == tile)
                {
                    m_map[i] = Bits.SetTile(bits, TileData.TILE_EMPTY);
                    r = true;
                }
            }
            return r;
        }

        public bool DeleteTile(uint tile)
        {
            // Renumbers as if the tile were removed from a dense list. Matches become empty and
            // each real index above it drops by one, while 2046 and 2047 are above TILE_MAXIMUM
            // and stay as they are. Deleting 5 turns 5 into empty, 6 into 5 and 2045 into 2044.
            bool r = false;
            for (int i = 0; i < m_map.Length; i++)
            {
                ushort bits = m_map[i];
                uint next = Bits.GetTile(bits);
                if (next == tile)
                {
                    m_map[i] = Bits.SetTile(bits, TileData.TILE_EMPTY);
                    r = true;
                }
                else if (next > tile && next <= TileData.TILE_MAXIMUM)
                {
                    m_map[i] = Bits.SetTile(bits, next - 1);
                    r = true;
                }
            }
            return r;
        }

        //Blocks

        public enum Rotate { LEFT, RIGHT }

        public enum Rotation { ANGLE_0, ANGLE_90, ANGLE_180, ANGLE_270 }

        public TileMap GetRotated(Rotate rotate)
        {
            // Result has width and height swapped and is created unfilled, because every cell is
            // written. RIGHT sends source (x, y) to (y, newHeight - 1 - x) and subtracts 90
            // degrees; LEFT sends it to (newWidth - 1 - y, x) and adds 90. Rotating a 3x2 map
            // RIGHT puts source (0,0) at (0,2) of the 2x3 result.
            TileMap rv = new TileMap(m_name, cellHeight, cellWidth, QuareVia.BoolReset.SKIP);
            float rotStep = -90.0f;
            int dstX = 0;
            int stpX = 1;
            int dstY = (rv.cellHeight - 1) * rv.cellWidth;
            int stpY = -rv.cellWidth;

            //left
            if (rotate == Rotate.LEFT)
            {
                rotStep = 90.0f;
                dstX = rv.cellWidth - 1;
                stpX = -1;
                dstY = 0;
                stpY = rv.cellWidth;
            }

            int rowY = dstY;
            int rowX = 0;
            for (int y = 0; y < cellHeight; y++)
            {
                dstY = rowY;
                for (int x = 0; x < cellWidth; x++)
                {
                    Cell c = Bits.GetCell(m_map[x + rowX]);
                    Debug.Log("Dst: " + (c.rotation + rotStep));
                    // Rotation is not wrapped here; the modulo-32 step wrap in Bits.SetCell turns
                    // 0 - 90 into 270.
                    rv.m_map[dstX + dstY] = Bits.SetCell(c.tile, c.rotation + rotStep);
                    dstY += stpY;
                }
                rowX += cellWidth;
                dstX += stpX;
            }

            return rv;
        }

        public TileMap GetBlock(int x1, int y1, int x2, int y2)
        {
            // The rectangle is clamped to this map, and the copy is then filled one source row per
            // Array.Copy.
            QuareVia.IntRect b = QuareVia.IntRect.OrderMinMax(x1, y1, x2, y2, QuareVia.IntRect.Inclusive.TRUE);
            b.ClampPositive(m_width, m_height);
            TileMap copyMap = new TileMap(m_name, b.width, b.height, QuareVia.BoolReset.SKIP);

            if (copyMap.cellWidth > 0 && copyMap.m_height > 0)
            {
                int dstY = 0;
                for (int srcY = b.y; srcY < b.yEnd; srcY++)
                {
                    int idx = b.x + (srcY * cellWidth);
                    int dIdx = dstY++ * copyMap.cellWidth;
                    System.Array.Copy(m_map, idx, copyMap.m_map, dIdx, copyMap.cellWidth);
                }
            }

            return copyMap;
        }

        public bool SetBlock(int px, int py, TileMap srcMap, QuareVia.IntRect srcRect, Empties empties)
        {
            // srcRect is clamped to the source first; an empty result writes nothing and still
            // returns true. False, with nothing written, comes only when the block placed at (px,
            // py) does not fit in this map.
            srcRect.ClampPositive(srcMap.cellWidth, srcMap.cellHeight);

            if (srcRect.width > 0 && srcRect.height > 0)
            {
                QuareVia.IntRect dstRect = new QuareVia.IntRect(0, 0, cellWidth, cellHeight);
                QuareVia.IntRect setRect = new QuareVia.IntRect(px, py, srcRect.width, srcRect.height);
                if (dstRect.Contains(setRect, QuareVia.IntRect.Inverse.FALSE) == false)
                {
                    return false;
                }

                int r = 0;
                for (int srcY = srcRect.y; srcY < srcRect.yEnd; srcY++)
                {
                    int idx = srcRect.x + (srcY * srcMap.cellWidth);
                    int dIdx = px + (py + r++) * cellWidth;

                    // SKIP leaves the destination unchanged under empty source cells, so the block
                    // overlays; SET copies raw rows, empties included.
                    if (empties == Empties.SKIP)
                    {
                        for (int c = 0; c < srcRect.width; c++)
                        {
                            Cell unit = Bits.GetCell(srcMap.m_map[idx + c]);
                            if (unit.tile != TileData.TILE_EMPTY)
                            {
                                m_map[dIdx + c] = Bits.SetCell(unit.tile, unit.rotation);
                            }
                        }
                    }
                    else
                    {
                        System.Array.Copy(srcMap.m_map, idx, m_map, dIdx, srcRect.width);
                    }
                }
            }

            return true;
        }

        public bool CopyBlock(int px, int py, Rotation rotate, TileMap srcMap, QuareVia.IntRect srcRect)
        {
            srcRect.ClampPositive(srcMap.cellWidth, srcMap.cellHeight);

            if (srcRect.width > 0 && srcRect.height > 0)
            {
                QuareVia.IntRect dstRect = new QuareVia.IntRect(0, 0, cellWidth, cellHeight);
                bool quarter = rotate == Rotation.ANGLE_90 || rotate == Rotation.ANGLE_270;
                QuareVia.IntRect rotRect = new QuareVia.IntRect(px, py, quarter ? srcRect.height : srcRect.width, quarter ? srcRect.width : srcRect.height);
                if (dstRect.Contains(rotRect, QuareVia.IntRect.Inverse.FALSE) == false)
                {
                    return false;
                }

                // The source is read row by row, and these values set the destination start, the
                // step per cell (colStp) and the correction per row (rowStp). For source (x, y) in
                // a w by h block: 0 gives (px+x, py+y), 90 gives (px+h-1-y, py+x), 180 gives
                // (px+w-1-x, py+h-1-y), and 270 gives (px+y, py+w-1-x).
                float rotZ;
                int dIdx;
                int colStp;
                int rowStp;

                //set source data read settings
                if (rotate == Rotation.ANGLE_90)
                {
                    rotZ = 90.0f;
                    dIdx = px + srcRect.height - 1 + (py * cellWidth);
                    colStp = cellWidth;
                    // After w cells down a column, this steps back to row py and one column left.
                    // With w = 3 and cellWidth 10 it is -31, undoing 3 * 10 plus one.
                    rowStp = -(1 + (srcRect.width * cellWidth));
                }
                else if (rotate == Rotation.ANGLE_180)
                {
                    rotZ = 180.0f;
                    dIdx = px + srcRect.width - 1 + ((py + srcRect.height - 1) * cellWidth);
                    colStp = -1;
                    rowStp = -cellWidth + srcRect.width;
                }
                else if (rotate == Rotation.ANGLE_270)
                {
                    rotZ = 270.0f;
                    dIdx = px + ((py + srcRect.width - 1) * cellWidth);
                    colStp = -cellWidth;
                    rowStp = 1 + (srcRect.width * cellWidth);
                }
                else
                {
                    //0.0f
                    rotZ = 0.0f;
                    dIdx = px + (py * cellWidth);
                    colStp = 1;
                    rowStp = cellWidth - srcRect.width;
                }

                int sIdx = srcRect.x + (srcRect.y * srcMap.cellWidth);

                for (int srcY = 0; srcY < srcRect.height; srcY++)
                {
                    for (int srcX = 0; srcX < srcRect.width; srcX++)
                    {
                        Cell unit = Bits.GetCell(srcMap.m_map[sIdx]);
                        m_map[dIdx] = Bits.SetCell(unit.tile, unit.rotation + rotZ);
                        sIdx++;
                        dIdx += colStp;
                    }
                    // Skips the source cells outside srcRect to reach the next source row.
                    sIdx += srcMap.cellWidth - srcRect.width;
                    dIdx += rowStp;
                }
            }

            return true;
        }

        //list stack

        public static Cell[] GetSubcells(int x, int y, TileMap[] maps)
        {
            // Returns one decoded cell per map for the same position, in array order. Bounds and
            // the flat index come from maps[0] alone, so all maps must share its size. Null or
            // empty input, or a position out of range, logs and yields an empty array.
            if (maps != null && maps.Length > 0)
            {
                if (x >= 0 && x < maps[0].m_width && y >= 0 && y < maps[0].m_height)
                {
                    Cell[] rv = new Cell[maps.Length];
                    int i = x + (y * maps[0].m_width);
                    for (int s = 0; s < maps.Length; s++)
                    {
                        rv[s] = Bits.GetCell(maps[s].m_map[i]);
                    }
                    return rv;
                }
                Debug.LogError("Get subcells position invalid");
            }
            else
            {
                Debug.LogError("Get subcells maps empty");
            }
            return new Cell[0];
        }

        public enum Empties { SKIP, SET }

        //grow map

        public void Resize(int newWidth, int newHeight)
        {
            // Keeps cells whose x and y lie within both the old and new sizes and fills all others
            // with TILE_EMPTY at rotation 0. Resizing 4x3 to 2x5 copies two cells from each old
            // row and leaves rows 3 and 4 empty.
            newWidth = Mathf.Max(newWidth, 1);
            newHeight = Mathf.Max(newHeight, 1);
            if (newWidth == m_width && newHeight == m_height)
                return;

            //new map
            int next = newWidth * newHeight;
            ushort[] newMap = new ushort[next];

            //copy from map
            int srcX = 0;
            int dstX = 0;
            int minW = Mathf.Min(m_width, newWidth);
            int minH = Mathf.Min(m_height, newHeight);
            for (int y = 0; y < newHeight; y++)
            {
                if (y < minH)
                {
                    System.Array.Copy(m_map, srcX, newMap, dstX, minW);

                    //set rest of row empty
                    for (int x = minW; x < newWidth; x++)
                    {
                        newMap[x + dstX] = (ushort)TileData.TILE_EMPTY;
                    }
                }
                else  //set rows empty
                {
                    for (int x = 0; x < newWidth; x++)
                    {
                        newMap[x + dstX] = (ushort)TileData.TILE_EMPTY;
                    }
                }
                // Each array is walked at its own stride: the old width for reads, the new width
                // for writes.
                srcX += m_width;
                dstX += newWidth;
            }

            //done
            m_width = newWidth;
            m_height = newHeight;
            m_map = newMap;
        }
    }
}
