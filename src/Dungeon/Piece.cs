/*
 * Abstract base for objects placed on the dungeon grid. InitializePiece takes a pooled container
 * positioned at the map cell and a child "Render" container, and Release returns both. A static
 * list of registered pieces drives UpdateAllButPlayer, which also releases pieces once both
 * destruction flags are set. Destruction has two steps: QueueDestruction marks the piece and tells
 * the scene, and ReadyDestruction lets the update loop release it. Most virtual members are
 * default no-op or refusing hooks.
 */
using QuareVia;
using UnityEngine;
using System.Collections.Generic;

namespace Dungeon
{
    public abstract class Piece : Thing
    {
        public enum Action { NONE, IDLE, MOVE, ACTION_QUIET, ACTION_LOUD };

        private static List<Piece> s_pieces = new List<Piece>();

        protected Int2 m_mapPos;
        private ContainerCache m_container;
        private ContainerCache m_renderParent;
        private bool m_visibleOnMap;
        private bool m_pieceAdded;
        /// <summary>
        /// Set by QueueDestruction. Together with m_destroyReady, it makes UpdateAllButPlayer
        /// release the piece.
        /// </summary>
        private bool m_destroyQueued;
        private bool m_destroyReady;

        public abstract string displayName { get; }

        protected Piece() :
            base()
        {
            // do nothing
        }

        public virtual bool visibleOnMap { get { return m_visibleOnMap; } }

        public virtual bool targetable { get { return false; } }
        public virtual Int2 targetPosition { get { return m_mapPos; } }
        public virtual Color targetColor { get { return Color.green; } }

        public virtual bool assaultable { get { return false; } }
        public virtual bool attacker { get { return false; } }
        
        public static List<Piece> pieces { get { return s_pieces; } }
        /// <summary>
        /// True between InitializePiece and Release, while the container is held.
        /// </summary>
        public bool initialized { get { return (m_container != null); } }
        public Int2 mapPosition { get { return m_mapPos; } }

        public bool destroyQueued { get { return m_destroyQueued; } }
        public bool destroyReady { get { return m_destroyReady; } }

        /// <summary>
        /// Shows or hides everything under the render parent. SetMapVisibility drives this.
        /// </summary>
        protected virtual bool render { get { return m_renderParent.active; } set { m_renderParent.active = value; } }

        protected ContainerCache container { get { return m_container; } }
        protected ContainerCache renderParent { get { return m_renderParent; } }

        public virtual bool isUpdating { get { return false; } }

        /// <summary>
        /// Must run before container or renderParent is used. The cell becomes a world position
        /// with z = 0.
        /// </summary>
        protected void InitializePiece(string name, Int2 pos)
        {
            InitializeThing(name);

            m_mapPos = pos;

            m_container = ContainerCache.ContainerPool.TakeFrom(name);
            m_container.Set(m_mapPos.ToVector3(0), Vector3.zero, Vector3.one, BoolActive.ACTIVE);

            m_renderParent = ContainerCache.ContainerPool.TakeFrom("Render", m_container);
            m_renderParent.Set(Vector3.zero, Vector3.zero, Vector3.one, BoolActive.ACTIVE);
        }

        protected override void Release()
        {
            // The render parent is a child of the container, so it is returned first.
            m_renderParent.Release();
            m_renderParent = null;

            m_container.Release();
            m_container = null;

            base.Release();
        }

        protected override void ListAdd()
        {
            base.ListAdd();
            if (!m_pieceAdded)
            {
                s_pieces.Add(this);
                m_pieceAdded = true;
            }
            else
                Debug.LogWarning("Piece not added: " + name);
        }

        protected override void ListRemove()
        {
            if (m_pieceAdded)
            {
                s_pieces.Remove(this);
                m_pieceAdded = false;
            }
            else
                Debug.LogWarning("Piece not removed: " + name);
            base.ListRemove();
        }

        /// <summary>
        /// Skips the player and updates every other piece. It returns true when any of them reports
        /// it is still updating. After a Release the index is not advanced, so the released piece
        /// is expected to have left s_pieces. Example: for [player, A updating, B queued and
        /// ready], A sets the result to true, B is released, and the result is true.
        /// </summary>
        public static bool UpdateAllButPlayer(Piece player)
        {
            int index = 0;
            bool instanceUpdating = false;
            while (index < s_pieces.Count)
            {
                Piece piece = s_pieces[index];
                if (piece == player)
                    ++index;
                else if (piece.PieceUpdate())
                {
                    instanceUpdating = true;
                    ++index;
                }
                else if (piece.m_destroyQueued && piece.m_destroyReady)
                    piece.Release();
                else
                    ++index;
            }
            return instanceUpdating;
        }

        public virtual void SetParent(Int2 pos, ContainerCache parent)
        {
            // Moves the piece to a new cell under a new parent and resets its local position to
            // that cell.
            m_mapPos = pos;
            m_container.parent = parent;
            m_container.Set(m_mapPos.ToVector3(0), Vector3.zero, Vector3.one, BoolActive.ACTIVE);
        }

        public virtual bool PieceUpdate()
        {
            return false;
        }

        public virtual void DisableTarget()
		{
		}

        public virtual bool EnableTarget(Int2 fromPosition)
		{
			return false;
		}

        public virtual Attributes GetAttributes()
        {
            return null;
        }

        /// <summary>
        /// By default it logs an error and returns null, which callers take to mean not usable.
        /// </summary>
        public virtual Sprite IsUsable(Int2 userPos, bool enable)
        {
            Debug.LogError(name + " defaults to not usable");
            return null;
        }

        public virtual Action HandleAssaultAction(Piece target, AssaultInterface assault)
        {
            Debug.LogWarning("Unhandled assault on: " + name);
            return Action.NONE;
        }

        public virtual Action HandleUsedAction(out ConfirmationData confirmationData)
        {
            Debug.LogWarning("Unhandled use of: " + name);
            confirmationData = null;
            return Action.NONE;
        }

        public void SetFollowCamera(CameraFollow follow)
        {
            if (follow != null)
            {
                follow.target = container.self.transform;
                follow.ForceUpdate();
            }
            else
                Debug.LogError("Follow camera null");
        }

        /// <summary>
        /// Only a real change switches rendering and calls MapVisibilityChanged. Setting the same
        /// state again does nothing.
        /// </summary>
        public virtual void SetMapVisibility(BoolVisible visible)
        {
            bool oldState = m_visibleOnMap;
            m_visibleOnMap = (visible == BoolVisible.SHOW);
            if (!oldState && m_visibleOnMap)
            {
                render = true;
                MapVisibilityChanged(BoolVisible.SHOW);
            }
            else if (oldState && !m_visibleOnMap)
            {
                render = false;
                MapVisibilityChanged(BoolVisible.HIDE);
            }
        }

        protected virtual void MapVisibilityChanged(BoolVisible visible)
        {
            // do nothing
        }

        /// <summary>
        /// Returns true only on the first successful queue. If the piece is already queued or
        /// ready, it logs and returns false without notifying the scene again.
        /// </summary>
        protected virtual bool QueueDestruction()
        {
            if (m_destroyReady)
                Debug.LogError("QueueDestruction piece already set to destruct");
            else if (m_destroyQueued)
                Debug.LogWarning("QueueDestruction piece already queued to destruct");
            else
            {
                m_destroyQueued = true;
                GameScene.instance.PieceDestroyed(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Has no effect unless destruction was queued first, which keeps the two-step order.
        /// </summary>
        protected virtual void ReadyDestruction()
        {
            if (m_destroyReady)
                Debug.LogError("ReadyDestruction piece already set to destruct");
            else if (!m_destroyQueued)
                Debug.LogWarning("ReadyDestruction piece not queued to destruct");
            else
                m_destroyReady = true;
        }
    }
}
