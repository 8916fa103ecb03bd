/*
 * Builds, tracks and opens dungeon doors with one or two leaves. The first CreateInstance call
 * sets up a shared container and a ring of three sound sources. Each door then places its leaf
 * sprites according to the location's rotation, and ListAdd blocks the doorway cells in the
 * collider layer while the door is closed. Targeting works in two steps: EnableTarget creates a
 * hidden ring for a closed door in range, then IsUsable shows or hides it and returns the use
 * icon. HandleUsedAction swings the leaves open, clears the block and minimap cells, plays a sound
 * and refreshes sight.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon
{
	//
	// DECOR (door)
	//

	public class Door : Decor
	{
		private const string DOOR_LAYER          = "Torch";
		private const int    DOOR_ORDER          = 1;	                // above floor
		/// <summary>
		/// Kept squared so it can be compared with SquareDistanceTo without a square root: an
		/// offset of (2,1) gives 5 ≤ 6.25 and is in range, while (2,2) gives 8 and is not.
		/// </summary>
		private const double MENU_RANGE_SQUARE   = 2.5 * 2.5;			// 2.5 meters
		private const float  HINGE_GAP_OFFSET    = 0.0f;
		private const float  HINGE_HINGE_OFFSET  = 0.25f;
		/// <summary>
		/// s_doorSourceIndex cycles 0,1,2,0 over this many sources, so a fourth sound restarts the
		/// oldest source.
		/// </summary>
		private const int    SOUNDS_MAX          = 3;					// 3 door open sounds may play at the same time

		static private List<Door>      s_doors             = new List<Door>();

		/// <summary>
		/// Created lazily by the first CreateInstance and set to null again by DestroyInstances, so
		/// the next level builds a new container and new sound sources.
		/// </summary>
		static private QuareVia.ContainerCache s_doorContainer;			// doors created as children of this container
		static private FunSound.SoundSource[] s_doorSources    =  null;	// door open sound source
		static private int                    s_doorSourceIndex = 0;	// door open sound source index

		private bool           m_doorAdded;		    // door added to list
		private RoleDoor       m_role;				// door role
		private QuareVia.SpriteCache  m_spriteCacheL;		    // door sprite cache
		private QuareVia.SpriteCache  m_spriteCacheR;		    // door sprite cache
		private QuareVia.Int2         m_dir;				// path direction
		private bool           m_closed;			// door closed
		private TargetRing     m_targetRing;		// target ring

		private Door()
		{
		}

		//
		// Piece properties
		//
		public override bool targetable
		{
			get { return true; }
		}
		public override Color targetColor
		{
			get { return Color.green; }
		}
		//
		// Decor properties
		//
		protected override bool render
		{
			get { return true; }
			set { ;	}
		}

		//
		// INITIALIZE/DESTROY - Instances of Door class (Decor)
		//
		static public void CreateInstance(FunTileCore.RoleLocation location, RoleDoor role)
		{
			// Shared setup happens once per level, keyed on the container being null.
			if(s_doorContainer == null)
			{
				s_doorContainer = ContainerCache.ContainerPool.TakeFrom("Doors");
				s_doorContainer.Set(Vector3.zero,Vector3.zero,Vector3.one,BoolActive.ACTIVE);

				s_doorSources     = Master.instance.CreateSources(s_doorContainer.self,Master.Effect.DUNGEON,SOUNDS_MAX);
				s_doorSourceIndex = 0;
			}

			Door cache = new Door();
			cache.InitializeDoor(location,role);

			cache.ListAdd();
		}

		static public void DestroyInstances()
		{
			// Iterates backwards, so if Release takes the door out of s_doors, the indices still
			// to be visited do not shift.
			for(int ii = s_doors.Count-1; ii >= 0; ii--)
			{
				s_doors[ii].Release();
			}

			// The sources are destroyed before the container reference is dropped, so the lazy
			// setup in CreateInstance runs again on the next call.
			Master.instance.DestroySources(ref s_doorSources);
			s_doorContainer = null;
		}

		private void InitializeDoor(FunTileCore.RoleLocation location, RoleDoor role)
		{
			InitializeDecor("Door"+location.position,location.position);

			m_role = role;
			m_closed = true;

			Vector3 posL = Vector3.zero;
			Vector3 posR = Vector3.zero;
			Vector3 rotL;
			Vector3 rotR;

			// A double door sits its leaves 2 units from the centre on each side, and a single
			// door 1 unit.
			float gap = (m_role.left && m_role.right) ? 2.0f : 1.0f;

			// Rotation is compared exactly; any value other than 270, 180 or 90, including 0,
			// takes the final "up" branch. Each branch assigns every component of rotL and rotR,
			// which C# requires before they are used.
			if(location.rotation == 270.0f) // left
			{
				posL.x = -HINGE_HINGE_OFFSET;
				posL.y = gap;
				rotL.x = 0.0f;
				// A y rotation of 180 mirrors the left leaf, so the two leaves face each other.
				rotL.y = 180.0f;
				rotL.z = 270.0f;
				posR.x = -HINGE_HINGE_OFFSET;
				posR.y = -gap;
				rotR.x = 0.0f;
				rotR.y = 0.0f;
				rotR.z = 90.0f;
				// m_dir runs across the doorway. For a double door, the collider block is widened
				// by one cell on each side of mapPosition along this direction.
				m_dir = QuareVia.Int2.UP;
			}
			else if(location.rotation == 180.0f) // down
			{
				// For rotation 180 with two leaves, the left leaf sits at (2, 0.25) and the right
				// at (-2, 0.25).
				posL.x = gap;
				posL.y = HINGE_HINGE_OFFSET;
				rotL.x = 0.0f;
				rotL.y = 180.0f;
				rotL.z = 0.0f;
				posR.x = -gap;
				posR.y = HINGE_HINGE_OFFSET;
				rotR.x = 0.0f;
				rotR.y = 0.0f;
				rotR.z = 0.0f;
				m_dir = QuareVia.Int2.RIGHT;
			}
			else if(location.rotation == 90.0f) // right
			{
				posL.x = HINGE_HINGE_OFFSET;
				posL.y = -gap;
				rotL.x = 0.0f;
				rotL.y = 180.0f;
				rotL.z = 90.0f;
				posR.x = HINGE_HINGE_OFFSET;
				posR.y = gap;
				rotR.x = 0.0f;
				rotR.y = 0.0f;
				rotR.z = 270.0f;
				m_dir = QuareVia.Int2.UP;
			}
			else // up
			{
				posL.x = -gap;
				posL.y = -HINGE_HINGE_OFFSET;
				rotL.x = 0.0f;
				rotL.y = 180.0f;
				rotL.z = 180.0f;
				posR.x = gap;
				posR.y = -HINGE_HINGE_OFFSET;
				rotR.x = 0.0f;
				rotR.y = 0.0f;
				rotR.z = 180.0f;
				m_dir = QuareVia.Int2.RIGHT;
			}

			// A leaf sprite exists only for the sides the role enables, and displayName and the
			// collider width later test these references to tell a single door from a double one.
			if(m_role.left)
			{
				m_spriteCacheL  = SpriteCache.SpritePool.TakeFrom("Left",renderParent);
				m_spriteCacheL.Set(m_role.doorSprite,SpriteTile.TileLayer.defaultMaterial,Color.white,DOOR_LAYER,DOOR_ORDER);
				m_spriteCacheL.Set(posL,rotL,Vector3.one,BoolActive.ACTIVE);
			}
			if(m_role.right)
			{
				m_spriteCacheR  = SpriteCache.SpritePool.TakeFrom("Right",renderParent);
				m_spriteCacheR.Set(m_role.doorSprite,SpriteTile.TileLayer.defaultMaterial,Color.white,DOOR_LAYER,DOOR_ORDER);
				m_spriteCacheR.Set(posR,rotR,Vector3.one,BoolActive.ACTIVE);
			}

			// Parenting to the shared container means all door objects sit under the one "Doors"
			// node.
			container.parent = s_doorContainer;

			base.render = true;
		}

		protected override void Release()
		{
			// References and the target ring are cleared before base.Release, so the base teardown
			// no longer sees the leaves as a double door.
			m_spriteCacheL = null;
			m_spriteCacheR = null;
			DisableTarget();

			base.Release();
		}

		//
		// Piece methods
		//
		protected override void ListAdd()
		{
			base.ListAdd();

			// m_doorAdded guards against double registration; a repeated call only logs a warning
			// and does not block the doorway again.
			if(!m_doorAdded)
			{
				if(m_closed)
				{
					// A single door blocks just mapPosition, because both ends stay equal; a
					// double door blocks from mapPosition - m_dir to mapPosition + m_dir.
					QuareVia.Int2  posL = mapPosition;
					QuareVia.Int2  posR = mapPosition;

					if((m_spriteCacheL != null) && (m_spriteCacheR != null))
					{
						// Only done for a double door
						posL -= m_dir;
						posR += m_dir;
					}
					GameScene.tileManager.tileLayer.SetColliderBlock(posL,posR,GameScene.DOOR_COLLIDER_DEPTH,true);
				}

				s_doors.Add(this);
				m_doorAdded = true;
			}
			else { Debug.LogWarning("Door not added: "+name); }
		}

		protected override void ListRemove()
		{
			if(m_doorAdded)
			{
				// The block is cleared only if the door is still closed, since opening it in
				// HandleUsedAction has already cleared it.
				if(m_closed)
				{
					QuareVia.Int2  posL = mapPosition;
					QuareVia.Int2  posR = mapPosition;

					if((m_spriteCacheL != null) && (m_spriteCacheR != null))
					{
						// Only done for a double door
						posL -= m_dir;
						posR += m_dir;
					}
					GameScene.tileManager.tileLayer.SetColliderBlock(posL,posR,GameScene.DOOR_COLLIDER_DEPTH,false);
				}

				s_doors.Remove(this);
				m_doorAdded = false;
			}
			else { Debug.LogWarning("Door not removed: "+name); }

			base.ListRemove();
		}

		//
		// MapPiece methods
		//
		public override string displayName
		{
			get { return (m_spriteCacheL != null) && (m_spriteCacheR != null) ? "Double Door" : "Door"; }
		}

		//
		// Decor methods
		//
		public override void DisableTarget()
		{
			if(m_targetRing != null)
			{
				m_targetRing.Release();
				m_targetRing = null;
			}
		}

		public override bool EnableTarget(QuareVia.Int2 fromPosition)
		{
			// An open door or a user outside 2.5 units gets no ring and cannot be targeted.
			if(!m_closed || !InMenuRange(fromPosition))
			{
				DisableTarget();
				return false;
			}

			// Target ring
			if(m_targetRing == null)
			{
				m_targetRing = new TargetRing(targetColor,renderParent);
			}
			else 
			{
				// An existing ring is hidden again; IsUsable decides whether it shows.
				m_targetRing.SetEnable(false);
			}

			return true;
		}

		public override Sprite IsUsable(Int2 userPos, bool enable)
		{
			// The ring exists only after a successful EnableTarget, so its presence marks the door
			// as interactive.
			if(m_targetRing != null)
			{
				m_targetRing.SetEnable(enable);
				return m_role.useIcon;
			}
			Debug.LogError(name+" not interactive");

			return null;
		}
		
		public override Action HandleUsedAction(out ConfirmationData confirmationData)
		{
			confirmationData = null;

			// A door opens only once; m_closed is never set back to true here.
			if(!m_closed) 
			{ 
				Debug.LogError(name+" already open"); 
				return Action.NONE; 
			}

			// Set the new rotations of the door(s)
			if(m_spriteCacheL != null) 
			{ 
				Vector3 eulerAngles = m_spriteCacheL.eulerAngles;
				// Adding 90 degrees to z swings each leaf open around its own pivot.
				eulerAngles.z += 90.0f;
				m_spriteCacheL.eulerAngles = eulerAngles;
			}
			if(m_spriteCacheR != null) 
			{ 
				Vector3 eulerAngles = m_spriteCacheR.eulerAngles;
				eulerAngles.z += 90.0f;
				m_spriteCacheR.eulerAngles = eulerAngles;
			}

			// Clear the doorway blcok
			QuareVia.Int2  posL = mapPosition;
			QuareVia.Int2  posR = mapPosition;
			if((m_spriteCacheL != null) && (m_spriteCacheR != null))
			{
				// Only done for a double door
				posL -= m_dir;
				posR += m_dir;

				// A double door reveals the two flanking cells on the minimap as floor, and the
				// centre cell is revealed below for every door.
				GameScene.instance.miniMap.SetVisitedCell(posL.x,posL.y,GameScene.MINIMAP_FLOOR_COLOR);
				GameScene.instance.miniMap.SetVisitedCell(posR.x,posR.y,GameScene.MINIMAP_FLOOR_COLOR);
			}
			GameScene.tileManager.tileLayer.SetColliderBlock(posL,posR,GameScene.DOOR_COLLIDER_DEPTH,false);
			GameScene.instance.miniMap.SetVisitedCell(mapPosition.x,mapPosition.y,GameScene.MINIMAP_FLOOR_COLOR);

			// m_closed is cleared after the block is removed, so a later ListRemove skips
			// unblocking.
			m_closed = false;
			s_doorSources[s_doorSourceIndex].Play(m_role.audioClip);
			if(++s_doorSourceIndex >= SOUNDS_MAX) { s_doorSourceIndex = 0; }

			// Sight is recomputed after the collider block is gone, so the open doorway no longer
			// hides what lies beyond it.
			GameScene.instance.UpdateSight();
			
			return Action.ACTION_QUIET;
		}

		//
		// Private methods
		//
		private bool InMenuRange(QuareVia.Int2 userPos)
		{
			return userPos.SquareDistanceTo(mapPosition) <= MENU_RANGE_SQUARE;
		}
	}
}
