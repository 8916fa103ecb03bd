/*
 * Turns stash tiles on the furniture or item layer into openable containers that may hold plunder.
 * CreateInstance finds which layer holds the role's open tile, writes the closed tile there and
 * registers the stash with a collider. SetPlunder then gives each plunder to a different random
 * stash; a stash with plunder keeps a hidden target ring. HandleUsedAction queues destruction,
 * swaps in the open tile, drops the plunder on the neighbouring cell and plays a sound.
 * PieceUpdate then waits out m_openDelay before calling ReadyDestruction.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon
{
	//
	// DECOR (Stash)
	//
	
	public class Stash : Decor
	{
		//
		// CLASS VARIBLES (constants)
		//
		private const double MENU_RANGE_SQUARE = 1.5 * 1.5;	// 1.5 meters
		/// <summary>
		/// Sound sources are used round-robin as 0,1,2,0, so a fourth overlapping sound restarts
		/// the oldest one.
		/// </summary>
		private const int    SOUNDS_MAX        = 3;				// 3 stash open sounds may play at the same time
		private const float  OPEN_TIME         = 0.2f;			// 0.2 sec

		//
		// CLASS VARIABLES (statics)
		//
		static private List<Stash> s_stashes = new List<Stash>();
		
		static private QuareVia.ContainerCache s_stashContainer = null;		// stased created as children of this container
		static private FunSound.SoundSource[] s_stashSources    =  null;	// stash open sound source
		static private int                    s_stashSourceIndex = 0;		// stash open sound source index

		//
		// INSTANCE VARIABLES
		//
		private RoleStash      m_role;					// stash role
		private string         m_displayName;			// display name
		private float          m_rotation;				// rotaion
		private int            m_tileLayer;				// tile layer
		private QuareVia.Int2   m_dir;					// path direction
		private Plunder        m_plunder;				// plunder
		private float          m_openDelay;				// seconds before opening
		private TargetRing     m_targetRing;			// target ring
		private bool           m_stashAdded;			// stash added to list

		private Stash()
		{
		}

		//
		// CLASS PROPERTIES (statics)
		//
		static public List<Stash> stashes
		{
			get { return s_stashes; }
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
			get { return Color.cyan; }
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
		// PROPERTIES
		//
		public bool hasPlunder
		{
			get { return m_plunder != null; }
		}

		//
		// INITIALIZE/DESTROY - Instances of Stash class (Decor)
		//
		static public void CreateInstance(FunTileCore.RoleLocation location, RoleStash role)
		{
			if(s_stashContainer == null)
			{
				s_stashContainer = ContainerCache.ContainerPool.TakeFrom("Stashes");
				s_stashContainer.Set(Vector3.zero,Vector3.zero,Vector3.one,BoolActive.ACTIVE);

				s_stashSources     = Master.instance.CreateSources(s_stashContainer.self,Master.Effect.DUNGEON,SOUNDS_MAX);
				s_stashSourceIndex = 0;
			}

			// Check tiles at point
			FunTileCore.TileMap.Cell[] cells = new FunTileCore.TileMap.Cell[GameScene.tileManager.tileLayer.mapDepth];
			int layer = -1;
			if(GameScene.tileManager.tileLayer.GetCells(location.position,ref cells))
			{
				// The furniture layer is checked before the item layer, so if both hold the open
				// tile the furniture layer is used.
				if(cells[GameScene.FURNITURE_DEPTH].tile == role.tileOpen) { layer = GameScene.FURNITURE_DEPTH; }
				else if(cells[GameScene.ITEM_DEPTH].tile == role.tileOpen) { layer = GameScene.ITEM_DEPTH; }
				else 
				{
					Debug.LogError("Stash on wrong tile: "+location.position+" != "+role.tileClosed);
					return;
				}
			}

			Stash cache = new Stash();
			cache.InitializeStash(location,layer,role);

			cache.ListAdd();
		}

		/// <summary>
		/// Linear search that returns the first listed stash at pos, or null when none is there.
		/// </summary>
		static public Stash GetAt(Int2 pos)
		{
			for(int ii = 0; ii < s_stashes.Count; ii++)
			{
				Stash stash = s_stashes[ii];
				if(stash.mapPosition == pos) { return stash; }
			}
			return null;
		}

		static public void DestroyInstances()
		{
			// Drops are destroyed first, before the stashes that spawned them are released.
			Drop.DestroyInstances();
			for(int ii = s_stashes.Count-1; ii >= 0; ii--)
			{
				s_stashes[ii].Release();
			}

			Master.instance.DestroySources(ref s_stashSources);
			s_stashContainer = null;
		}

		static public void SetPlunder(List<ScriptableObject> plunders)
		{
			// 1st copy the stash list
			List<Stash> freeStashs = new List<Stash>();
			foreach(Stash stash in s_stashes)
			{
				freeStashs.Add(stash);
			}

			// Now randomly add the plunders
			for(int plunderIndex = 0; plunderIndex < plunders.Count; plunderIndex++)
			{
				// With 5 stashes and 7 plunders, 5 are placed and the log reads "Only placed 5 of
				// 7 plunders".
				if(freeStashs.Count < 1)
				{
					Debug.LogWarning("Only placed "+plunderIndex+" of "+plunders.Count+" plunders");
					break;
				}

				int  randomIndex = Random.Range(0,freeStashs.Count);
				Stash stash = freeStashs[randomIndex];
				freeStashs.RemoveAt(randomIndex);

				stash.m_plunder = Plunder.GetByData(plunders[plunderIndex]);
				// Called so that the stash that just received plunder gets its hidden target ring.
				stash.DisableTarget();
			}
		}

		private void InitializeStash(FunTileCore.RoleLocation location, int layer, RoleStash role)
		{
			InitializeDecor("Stash"+location.position,location.position);

			m_role = role;
			m_displayName = !string.IsNullOrEmpty(m_role.display) ? m_role.display : "Stash";
			m_rotation = location.rotation;

			// Rotation picks the cell where plunder drops. Any value other than 270, 180 or 90 is
			// normalised to 0, so SetCell always gets one of four angles.
			if(m_rotation == 270.0f) { m_dir = QuareVia.Int2.LEFT; }
			else if(m_rotation == 180.0f) { m_dir = QuareVia.Int2.UP; }
			else if(m_rotation == 90.0f) { m_dir = QuareVia.Int2.RIGHT; }
			else { m_rotation = 0.0f; m_dir = QuareVia.Int2.DOWN; }

			m_tileLayer = layer;
			m_plunder = null;
			m_openDelay = 0.0f;
			// The closed tile replaces the open tile that CreateInstance found on this layer.
			GameScene.tileManager.tileLayer.SetCell(m_mapPos,m_tileLayer,m_role.tileClosed,m_rotation);

			container.parent = s_stashContainer;
		}

		protected override void Release()
		{
			if(m_targetRing != null)
			{
				m_targetRing.Release();
				m_targetRing = null;
			}

			base.Release();
		}
		
		//
		// Piece (super) Methods
		//
		protected override void ListAdd()
		{
			base.ListAdd();

			// m_stashAdded keeps the collider and the list entry in step; a repeat only logs a
			// warning.
			if(!m_stashAdded)
			{
				GameScene.tileManager.tileLayer.SetCollider(mapPosition,GameScene.STASH_COLLIDER_DEPTH,true);
				s_stashes.Add(this);
				m_stashAdded = true;
			}
			else { Debug.LogWarning("Stash not added: "+name); }
		}

		protected override void ListRemove()
		{
			// Runs before base.ListRemove. If QueueDestruction has already unregistered the stash,
			// m_stashAdded is false and this does nothing, with no warning.
			StashListRemove();
			base.ListRemove();
		}

		//
		// MapPiece (super) methods
		//
		public override string displayName
		{
			get { return m_displayName; }
		}

		//
		// Decor (super) methods
		//
		private void StashListRemove()
		{
			if(m_stashAdded)
			{
				GameScene.tileManager.tileLayer.SetCollider(mapPosition,GameScene.STASH_COLLIDER_DEPTH,false);
				s_stashes.Remove(this);
				m_stashAdded = false;
			}
		}

		protected override bool QueueDestruction()
		{
			// Unregisters only when the base accepts the destruction request.
			if(!base.QueueDestruction()) { return false; }

			StashListRemove();

			return true;
		}

		public override bool PieceUpdate()
		{
			bool returnValue = base.PieceUpdate();

			// When no destruction is queued, the base result passes through unchanged.
			if(!destroyQueued) { return returnValue; }

			// Check delay
			if(m_openDelay > 0.0f)
			{
				// The delay counts down by frame time; it returns true while waiting and false
				// once ReadyDestruction has run.
				m_openDelay -= Time.deltaTime;
				return true;
			}

			// Lets go
			ReadyDestruction();
			return false;
		}

		public override void DisableTarget()
		{ 
			// A stash that has plunder and is not being opened keeps a ring, created if needed and
			// hidden. In every other case the ring is released.
			if(hasPlunder && !destroyQueued)
			{
				// Target ring
				if(m_targetRing == null)
				{
					m_targetRing = new TargetRing(targetColor,renderParent);
				}
				else 
				{
					m_targetRing.SetEnable(false);
				}
			}
			else if(m_targetRing != null) 
			{
				m_targetRing.Release();
				m_targetRing = null;
			}
		}

		public override bool EnableTarget(QuareVia.Int2 fromPosition)
		{
			// Only stashes that still hold plunder, are not being opened, and are within 1.5 units
			// can be targeted.
			if(!hasPlunder || destroyQueued || !InMenuRange(fromPosition))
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
				m_targetRing.SetEnable(false);
			}

			return true;
		}

		public override Sprite IsUsable(Int2 userPos, bool enable)
		{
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

			if(destroyQueued) 
			{ 
				Debug.LogError(name+" already opened"); 
				return Action.NONE; 
			}

			// With OPEN_TIME 0.2 this sets 0.16 s; at about 60 frames per second the countdown
			// crosses zero after roughly ten frames, and destruction follows on the next frame.
			m_openDelay = OPEN_TIME - 0.04f;	// Will exceed by up to 1 frame

			// Turn off collider...doing it here means that we cannot target stashes with plunder any more (or open to catch plunder)
			QueueDestruction();

			// Change the opened stach tile
			GameScene.tileManager.tileLayer.SetCell(mapPosition,m_tileLayer,m_role.tileOpen,m_rotation);

			// See stash with plunder
			if(hasPlunder) 
			{
				// Only a stash that held plunder is marked as floor on the minimap.
				GameScene.instance.miniMap.SetVisitedCell(mapPosition.x,mapPosition.y,GameScene.MINIMAP_FLOOR_COLOR);
			}
			s_stashSources[s_stashSourceIndex].Play(m_role.audioClip);
			if(++s_stashSourceIndex >= SOUNDS_MAX) { s_stashSourceIndex = 0; }

			// Forget about plunder if blocked
			if(!Drop.CreateInstance(mapPosition + m_dir,m_plunder))
			{
				// If the drop is refused, the plunder reference is cleared here.
				m_plunder = null;
			}

			return Action.ACTION_QUIET;
		}

		//
		// PUBLIC METHODS
		//
		public bool InMenuRange(QuareVia.Int2 userPos)
		{
			return userPos.SquareDistanceTo(mapPosition) <= MENU_RANGE_SQUARE;
		}
	}
}
