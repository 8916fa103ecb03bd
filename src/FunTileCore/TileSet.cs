/*
 * Stores an indexed list of tiles, each a sprite with collider and opaque flags, and up to
 * SUBSET_MAXIMUM subsets that each list tile indices in order. A deleted tile keeps its slot with
 * a null sprite, so other indices do not shift, and AddTile reuses the first such slot. Subsets
 * must stay in step with the list: AddTile and DeleteTile update them, and RefreshSubsets repairs
 * them by dropping bad or repeated entries and appending any unlisted live tile to subset 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace FunTileCore
{
    public class TileSet : ScriptableObject
    {
        [Serializable]
        public class Tile
        {
            [SerializeField] Sprite m_sprite;
            [SerializeField] bool m_useCollider;
            [SerializeField] bool m_useNonTransparent;

            public Tile(Sprite sprite)
            {
                m_sprite = sprite;
            }

            public Sprite sprite { get { return m_sprite; } }
            public string baseName { get { return (m_sprite != null) ? m_sprite.name : "(missing)"; } }
            public Texture texture { get { return (m_sprite != null) ? m_sprite.texture : null; } }

            public bool useCollider { get { return m_useCollider; } }
            public bool useNonTransparent { get { return m_useNonTransparent; } }

            public void SetSprite(Sprite sprite) { m_sprite = sprite; }
            public void SetCollider(bool collider) { m_useCollider = collider; }
            public void SetOpaque(bool opaque) { m_useNonTransparent = opaque; }

            public TileData.Draw GetDraw()
            {
                return new TileData.Draw(m_sprite, 1.0f, 1.0f);
            }
        }

        [Serializable]
        public class Subset
        {
            [SerializeField] List<int> m_tiles = new List<int>();

            public int tileCount
            {
                get
                {
                    return m_tiles.Count;
                }
            }

            public int GetTile(int index)
            {
                return (index >= 0 && index < m_tiles.Count) ? m_tiles[index] : -1;
            }

            /// <summary>
            /// Out-of-range positions, -1 included, append at the end.
            /// </summary>
            public void AddTile(int index, int tile)
            {
                if (index >= 0 && index < m_tiles.Count)
                {
                    m_tiles.Insert(index, tile);    //insert before index
                }
                else
                {
                    m_tiles.Add(tile);              //add at end
                }
            }

            public bool RemoveAt(int index)
            {
                if (index >= 0 && index < m_tiles.Count)
                {
                    m_tiles.RemoveAt(index);
                    return true;
                }
                return false;
            }
        }

        public const int SUBSET_MAXIMUM = 12;

        [SerializeField] List<Tile> m_tiles = new List<Tile>();
        [SerializeField] List<Subset> m_subsets = new List<Subset>();

        //tile data single indexed list

        public int tileCount { get { return m_tiles.Count; } }
        public int subsetCount { get { return m_subsets.Count; } }

        //tile subsets

        public Subset GetSubset(int index)
        {
            return (index >= 0 && index < m_subsets.Count) ? m_subsets[index] : null;
        }

        /// <summary>
        /// Returns the new subset's position, or -1 once SUBSET_MAXIMUM subsets exist.
        /// </summary>
        public int AddSubset()
        {
            int rv = -1;
            if (m_subsets.Count < SUBSET_MAXIMUM)
            {
                m_subsets.Add(new Subset());
                rv = m_subsets.Count - 1;
            }
            return rv;
        }

        public bool DeleteSubset(int index)
        {
            // Subset 0 is kept so AddTile and RefreshSubsets always have a target; a deleted
            // subset's tiles are appended in order to the one before it.
            if (index > 0 && index < m_subsets.Count)     //0 can't be deleted
            {
                Subset prev = m_subsets[index - 1];
                Subset del = m_subsets[index];
                for (int i = 0; i < del.tileCount; i++)   //move tiles to previous subset
                {
                    prev.AddTile(-1, del.GetTile(i));
                }
                m_subsets.RemoveAt(index);
                return true;
            }
            Debug.LogWarning("Delete subset invalid: " + index);
            return false;
        }

        //tile data

        public bool TileExists(int index)
        {
            return index >= 0 && index < m_tiles.Count && m_tiles[index].sprite != null;
        }

        /// <summary>
        /// Negative indices count as valid; any other index must name an entry with a sprite.
        /// </summary>
        public bool TileValid(int index)
        {
            return (index < 0 || TileExists(index));
        }

        public Tile GetTileData(int index)
        {
            return (index >= 0 && index < m_tiles.Count) ? m_tiles[index] : null;
        }

        /// <summary>
        /// Out-of-range indices, and in-range entries without a sprite, both get the fallback
        /// square from the Draw constructor.
        /// </summary>
        public TileData.Draw GetTileDraw(int index)
        {
            if (index >= 0 && index < m_tiles.Count)
            {
                return m_tiles[index].GetDraw();
            }
            return new TileData.Draw(null, 1.0f, 1.0f);
        }

        public bool SpriteExists(Sprite sprite)
        {
            for (int i = 0; i < m_tiles.Count; i++)
            {
                if (m_tiles[i].sprite == sprite)
                    return true;
            }
            return false;
        }

        //index adds or reuses an empty 0...2045, or -2 on error
        public int AddTile(Sprite sprite, int subsetIndex)
        {
            // A sprite already present returns its index without touching subsets. Otherwise the
            // first null-sprite slot is reused with its flags reset, or a new entry is appended
            // while fewer than TILE_MAXIMUM exist. Returns -1 for a null sprite and -2 when the
            // list is full.
            int empty = -1;
            int rv = -1;

            if (sprite != null)
            {
                for (int i = 0; i < m_tiles.Count; i++)
                {
                    if (m_tiles[i].sprite == sprite)
                    {
                        Debug.LogWarning("Add sprite exists");
                        return i;
                    }
                    else if (empty < 0 && m_tiles[i].sprite == null)
                    {
                        empty = i;
                    }
                }

                if (empty >= 0)
                {
                    m_tiles[empty].SetSprite(sprite);   //assign to empty
                    m_tiles[empty].SetCollider(false);
                    m_tiles[empty].SetOpaque(false);
                }
                else if (m_tiles.Count < TileData.TILE_MAXIMUM)
                {
                    m_tiles.Add(new Tile(sprite));
                    empty = m_tiles.Count - 1;
                }
                else
                {
                    Debug.LogError("Tile set limit reached: " + TileData.TILE_MAXIMUM);
                    return -2;
                }

                //insert tile to subset

                if (m_subsets.Count == 0)
                {
                    m_subsets.Add(new Subset());
                }

                // A negative subsetIndex silently means subset 0; an index that is too large is
                // logged and also goes to 0.
                if (subsetIndex < 0 || subsetIndex >= m_subsets.Count)
                {
                    if (subsetIndex >= 0)
                    {
                        Debug.LogError("Add tile subset invalid: " + subsetIndex);
                    }
                    subsetIndex = 0;
                }
                m_subsets[subsetIndex].AddTile(-1, empty);

                rv = empty;
            }
            else
            {
                Debug.LogError("Add sprite null");
            }
            return rv;
        }

        public bool OldAddSprite(Sprite sprite)
        {
            if (sprite != null && SpriteExists(sprite) == false)
            {
                m_tiles.Add(new Tile(sprite));
                return true;
            }
            Debug.LogWarning("Add sprite null or exists");
            return false;
        }

        /// <summary>
        /// Expects index below tileCount; only a null sprite is rejected, and the flags are kept.
        /// </summary>
        public bool UpdateSprite(int index, Sprite sprite)
        {
            if (sprite != null)
            {
                m_tiles[index].SetSprite(sprite);
                return true;
            }
            Debug.LogError("Update sprite null, use Add");
            return false;
        }

        //assumes the tiles already make up a single full subset and only once
        public bool DeleteTile(int index)
        {
            // Clears the sprite and flags but keeps the slot, so map indices stay valid and
            // AddTile can reuse it. Only the first occurrence in the first subset that contains it
            // is removed. The result is true even when no subset listed it, and false for
            // out-of-range or already deleted indices.
            if (index >= 0 && index < m_tiles.Count)
            {
                if (m_tiles[index].sprite != null)
                {
                    m_tiles[index].SetSprite(null);
                    m_tiles[index].SetCollider(false);
                    m_tiles[index].SetOpaque(false);

                    //slow removal of tile
                    for (int s = 0; s < m_subsets.Count; s++)
                    {
                        Subset subs = m_subsets[s];
                        for (int i = 0; i < subs.tileCount; i++)
                        {
                            if (index == subs.GetTile(i))
                            {
                                subs.RemoveAt(i);
                                return true;
                            }
                        }
                    }
                    Debug.LogWarning("Delete tile not in subset: " + index);
                    return true;
                }
                Debug.LogWarning("Delete tile already deleted: " + index);
            }
            else
            {
                Debug.LogError("Delete tile invalid: " + index);
            }
            return false;
        }

        /// <summary>
        /// Removes the entry outright, so every later index shifts down by one, unlike DeleteTile.
        /// </summary>
        public bool OldDeleteSprite(int index)
        {
            if (index >= 0 && index < m_tiles.Count)
            {
                m_tiles.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears only the tiles; subsets keep their indices.
        /// </summary>
        public void ClearList()
        {
            m_tiles.Clear();
        }

        public Sprite GetSprite(int index)
        {
            return m_tiles[index].sprite;
        }

        //adds missing tiles to main subset
        public bool RefreshSubsets(QuareVia.BoolLog log)
        {
            //mark visited tile, e.g. NEW[512] = false .. VISITED[512] = true
            bool[] visited = new bool[m_tiles.Count];
            // Set to true whenever a subset changes, telling the caller there is something to
            // save.
            bool save = false;

            //remove deleted tiles and tile duplicates
            if (m_subsets.Count > 0)
            {
                // Subsets are scanned in order and each back to front, so RemoveAt never skips an
                // entry and the kept copy of a duplicate is the last one in the earliest subset.
                // With 4 tiles, subset 0 [2,9,2] and subset 1 [0], the scan drops 9 and the first
                // 2, leaving [2]. Tiles 1 and 3, if they have sprites, are then appended to make
                // [2,1,3].
                for (int s = 0; s < m_subsets.Count; s++)
                {
                    Subset subs = m_subsets[s];
                    for (int i = subs.tileCount - 1; i >= 0; i--)
                    {
                        int tile = subs.GetTile(i);
                        if (tile >= visited.Length)   //past the tiles
                        {
                            save |= subs.RemoveAt(i);
                        }
                        else if (visited[tile] == false)
                        {
                            visited[tile] = true;
                            // Deleted tiles are marked visited before removal, so the pass below
                            // does not add them back.
                            if (m_tiles[tile].sprite == null)
                            {
                                if (log == QuareVia.BoolLog.ON)
                                {
                                    Debug.LogWarning("Tile subsets tile deleted: " + tile);
                                }
                                save |= subs.RemoveAt(i);
                            }
                        }
                        else   //duplicate
                        {
                            if (log == QuareVia.BoolLog.ON)
                            {
                                Debug.LogError("Tile subsets tile duplicate: " + tile);
                            }
                            save |= subs.RemoveAt(i);
                        }
                    }
                }
            }
            else  //missing
            {
                m_subsets.Add(new Subset());
                save = true;
            }

            //add missing tiles to main subset
            Subset main = m_subsets[0];
            // Any live tile no subset listed is appended to subset 0 in index order.
            for (int i = 0; i < visited.Length; i++)
            {
                if (visited[i] == false && m_tiles[i].sprite != null)
                {
                    main.AddTile(-1, i);
                    save = true;
                }
            }
            return save;
        }
    }
}
