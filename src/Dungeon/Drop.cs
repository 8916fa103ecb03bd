/*
 * Places plunder on the dungeon map as pieces and animates them away. CreateInstance takes a
 * shared "Drops" container the first time it is called. It then looks for a walkable cell that is
 * not under the player, trying the requested cell first and then its eight neighbours, and allows
 * one drop per cell. A static list and a cell map track live drops, and ListAdd and ListRemove
 * keep them in step with the piece lists. Pickup finds a drop without removing it. QueueMove, then
 * QueueRelease, make Animate fly the drop through points near the camera and then mark it ready
 * for Piece.UpdateAllButPlayer to release.
 */
using QuareVia;
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public class Drop : Piece
    {
        public const string DROP_LAYER = "Drop";
        public const int DROP_PLUNDER_ORDER = 2;
        public const string DROP_TRAIL_LAYER = "Top";
        public const int DROP_TRAIL_ORDER = 10;

        /// <summary>
        /// Every drop sprite is scaled to this width in sprite rect units, so a 128-wide sprite
        /// gets a scale of 0.5.
        /// </summary>
        public const float DROP_SIZE = 64.0f;

        /// <summary>
        /// With TREASURE content, an existing drop that has no plunder can be reused. DropPlunder
        /// passes PLUNDER, so Found.DROP never comes back to it.
        /// </summary>
        private enum Content { TREASURE, PLUNDER };
        private enum Found { NONE, POSITION, DROP };
        /// <summary>
        /// Orthogonal neighbours come before diagonals, but FindDropPosition starts at a random
        /// index, so the order is rotated.
        /// </summary>
        private static Int2[] s_searchPattern = { Int2.UP, Int2.DOWN, Int2.LEFT, Int2.RIGHT,
                                                  Int2.UP_LEFT, Int2.DOWN_RIGHT, Int2.UP_RIGHT, Int2.DOWN_LEFT };

        private static ContainerCache s_dropContainer;

        private static List<Drop> s_drops = new List<Drop>();
        /// <summary>
        /// One drop per cell: ListAdd uses Dictionary.Add, which throws if the key is already
        /// present.
        /// </summary>
        private static Dictionary<Int2, Drop> s_dropPositions = new Dictionary<Int2, Drop>();

        private Plunder m_plunder;
        private EffectAnim m_plunderEffect;
        private SpriteCache m_plunderSprite;

        private List<Vector3> m_moves;
        private float m_moveTime;
        private Vector3 m_moveStartPos;
        private bool m_dropAdded;

        protected Drop() :
            base()
        {
            // do nothing
        }

        public Plunder plunder { get { return m_plunder; } }

        /// <summary>
        /// Returns false for a null plunder or when no free cell is found. The container is created
        /// only once after each DestroyInstances.
        /// </summary>
        public static bool CreateInstance(Int2 pos, Plunder plunder)
        {
            if (s_dropContainer == null)
            {
                s_dropContainer = ContainerCache.ContainerPool.TakeFrom("Drops");
                s_dropContainer.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
            }

            if (plunder != null)
                return DropPlunder(pos, plunder);

            return false;
        }

        public static void DestroyInstances()
        {
            // Walks backwards so the loop stays valid if Release takes the drop out of s_drops.
            for (int i = s_drops.Count - 1; i >= 0; i--)
            {
                s_drops[i].Release();
            }

            // Cleared so that the next CreateInstance takes a fresh container.
            s_dropContainer = null;
        }

        /// <summary>
        /// Leaves the drop in place. It only refreshes the plunder and paints the minimap cell as
        /// floor. It returns null when there is no live drop at pos, and a drop already queued for
        /// destruction is not returned again.
        /// </summary>
        public static Drop Pickup(Int2 pos)
        {
            if (s_dropPositions.ContainsKey(pos))
            {
                Drop drop = s_dropPositions[pos];
                if (drop != null && (drop.plunder != null) && !drop.destroyQueued)
                {
                    GameScene.instance.RefreshPlunder(drop.plunder);
                    GameScene.instance.miniMap.SetVisitedCell(pos.x, pos.y, GameScene.MINIMAP_FLOOR_COLOR);
                    return drop;
                }
            }
            return null;
        }

        public static void AnimateAll()
        {
            foreach (Drop drop in s_drops)
            {
                drop.Animate();
            }
        }

        //------------------------------------------------------
        // Privates
        //------------------------------------------------------

        private static bool DropPlunder(Int2 pos, Plunder plunder)
        {
            Int2 freePos = Int2.ZERO;
            Drop treasureDrop = null;

            // Only a free cell counts. The caller gets false otherwise, including when no
            // neighbour is usable.
            if (FindDropPosition(pos, Content.PLUNDER, ref freePos, ref treasureDrop) == Found.POSITION)
            {
                Drop drop = new Drop();
                drop.InitializeDrop(freePos, plunder);
                drop.ListAdd();

                return true;
            }
            Debug.LogWarning("Could not drop plunder: " + plunder.name);

            return false;
        }

        private static Found FindDropPosition(Int2 pos, Content content, ref Int2 freePos, ref Drop treasureDrop)
        {
            Int2 playerPos = GameScene.instance.player.mapPosition;

            // preferred position does not have player in it
            if (pos != playerPos)
            {
                Found found = CheckDropPosition(pos, content, ref freePos, ref treasureDrop);
                if (found != Found.NONE)
                    return found;
            }
            
            // look around
            int patLength = s_searchPattern.Length;
            // Each of the eight offsets is visited exactly once, wrapping at the end. A start of 5
            // visits 5, 6, 7, 0, 1, 2, 3, 4.
            int patIndex = Random.Range(0, patLength);
            int i = patIndex;
            do
            {
                Int2 searchPos = pos + s_searchPattern[i];
                // A neighbour is usable when it is not the player's cell and none of its colliders
                // are in the move mask.
                if (searchPos != playerPos && (GameScene.tileManager.tileLayer.GetColliders(searchPos) & GameScene.MOVE_COLLIDER_MASK) == 0)
                {
                    if (!s_dropPositions.ContainsKey(searchPos))
                    {
                        freePos = searchPos;
                        return Found.POSITION;
                    }
                    else
                    {
                        Drop drop = s_dropPositions[searchPos];
                        if (drop.m_plunder == null && content != Content.PLUNDER)
                        {
                            treasureDrop = drop;
                            return Found.DROP;
                        }
                    }
                }

                // next
                if ((++i) >= patLength)
                    i = 0;

            } while (i != patIndex);

            return Found.NONE;
        }

        /// <summary>
        /// Same test as the neighbour loop, minus the player check, which the caller has already
        /// done.
        /// </summary>
        private static Found CheckDropPosition(Int2 pos, Content content, ref Int2 freePos, ref Drop treasureDrop)
        {
            if ((GameScene.tileManager.tileLayer.GetColliders(pos) & GameScene.MOVE_COLLIDER_MASK) == 0)
            {
                if (!s_dropPositions.ContainsKey(pos))
                {
                    freePos = pos;
                    return Found.POSITION;
                }
                else
                {
                    Drop drop = s_dropPositions[pos];
                    if (drop.m_plunder == null && content != Content.PLUNDER)
                    {
                        treasureDrop = drop;
                        return Found.DROP;
                    }
                }
            }

            return Found.NONE;
        }

        protected void InitializeDrop(Int2 pos, Plunder plunder)
        {
            // The piece name encodes the cell, for example "Drop<3, 7>".
            InitializePiece("Drop<" + pos.x + ", " + pos.y + ">", pos);

            m_plunder = plunder;
            if (m_plunder != null)
            {
                m_plunderEffect = EffectAnim.Create(Int2.ZERO, GameScene.instance.dropEffect, renderParent.self.transform);
                m_plunderSprite = m_plunder.CreateSprite(renderParent);
                if (m_plunderSprite != null)
                {
                    Vector3 scale = Vector3.one;
                    if (m_plunderSprite.sprite != null)
                    {
                        // A zero-width rect keeps a scale of 1 instead of dividing by zero.
                        if (m_plunderSprite.sprite.rect.width > 0)
                        {
                            float scaleFactor = DROP_SIZE / m_plunderSprite.sprite.rect.width;
                            scale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
                        }
                    }
                    m_plunderSprite.Set(Vector3.zero, Vector3.zero, scale, BoolActive.ACTIVE);
                }
                else
                    Debug.LogError("Drop plunder sprite null: " + m_plunder.name);

                GameScene.instance.RefreshPlunder(m_plunder);
                GameScene.instance.miniMap.SetVisitedCell(pos.x, pos.y, GameScene.MINIMAP_DROP_COLOR);
            }

            // s_dropContainer is set by CreateInstance, so InitializeDrop must run after it.
            container.parent = s_dropContainer;
        }

        protected override void Release()
        {
            m_plunder = null;
            if (m_plunderEffect != null)
                EffectAnim.Release(ref m_plunderEffect);
            m_plunderSprite = null;

            base.Release();
        }

        protected override void ListAdd()
        {
            base.ListAdd();
            if (!m_dropAdded)
            {
                // The cell map is keyed by mapPosition here and in ListRemove, so a drop's map
                // position must not change while it is listed, or the wrong key is removed.
                s_dropPositions.Add(mapPosition, this);
                s_drops.Add(this);
                m_dropAdded = true;
            }
            else
                Debug.LogWarning("Drop not added: " + name);
        }

        protected override void ListRemove()
        {
            if (m_dropAdded)
            {
                s_drops.Remove(this);
                s_dropPositions.Remove(mapPosition);
                m_dropAdded = false;
            }
            else
                Debug.LogWarning("Drop not removed: " + name);
            base.ListRemove();
        }

        /// <summary>
        /// Reads through the plunder, so it requires a non-null plunder.
        /// </summary>
        public override string displayName { get { return m_plunder.slotInterface.slotDisplayName; } }

        /// <summary>
        /// Runs only while destruction is queued but not yet ready. m_moves must already exist, so
        /// QueueMove has to be called before QueueRelease.
        /// </summary>
        private void Animate()
        {
            if (!destroyReady && destroyQueued)
            {
                if (m_moves.Count > 0)
                {
                    // The Lerp factor grows by 4 per second and Lerp clamps at 1, so each leg
                    // takes a quarter of a second.
                    m_moveTime += Time.deltaTime * 4.0f;

                    // Targets are offsets from the camera with z set to zero, so the drop follows
                    // the view while the camera moves. The first leg starts from offset zero,
                    // which is the camera position itself.
                    Vector3 cameraPos = GameScene.instance.cameraPos;
                    cameraPos.z = 0;

                    Vector3 pos = Vector3.Lerp(m_moveStartPos, m_moves[0], m_moveTime);
                    container.position = pos + cameraPos;

                    // Clamped Lerp returns exactly the end point, so equality is reached. When the
                    // last point is removed, the next frame finds the list empty and calls
                    // ReadyDestruction.
                    if (pos == m_moves[0])
                    {
                        m_moves.RemoveAt(0);
                        if (m_moves.Count > 0)
                        {
                            m_moveTime = 0.0f;
                            m_moveStartPos = pos;
                        }
                    }
                }
                else
                    ReadyDestruction();
            }
        }

        /// <summary>
        /// The first call sets up the move state and moves the effect and sprite onto the "Top"
        /// trail layer. Later calls only append points.
        /// </summary>
        public void QueueMove(Vector3 pos)
        {
            if (m_moves == null)
            {
                m_moves = new List<Vector3>();
                m_moveTime = 0.0f;
                m_moveStartPos = Vector3.zero;

                m_plunderEffect.SetOrder(DROP_TRAIL_LAYER, 0);
                m_plunderSprite.layer = DROP_TRAIL_LAYER;
                m_plunderSprite.order = DROP_TRAIL_ORDER;
            }
            m_moves.Add(pos);
        }

        /// <summary>
        /// After this, Animate plays the queued moves and then readies the drop for release.
        /// </summary>
        public void QueueRelease()
        {
            QueueDestruction();
        }
    }
}
