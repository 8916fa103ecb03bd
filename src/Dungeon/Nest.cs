/*
 * Manages nest decor in two styles. Only spider nests can be targeted or assaulted, and only while
 * active and within 1.5 units. InitializeLevel creates the shared container, then builds one nest
 * for each point in its list, picking rat or spider at even odds. Any hit through UpdateHitPoints
 * deactivates a nest and rebuilds its sprite, which changes the spider nest to its inactive image,
 * while a rat nest keeps the same image. IsUsable shows or hides the ring but never supplies a use
 * icon.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon
{
	//
	// DECOR (nest)
	//
	
	public class Nest : Decor
	{
		//
		// CLASS VARIABLES (properties)
		//
		public enum Style
		{
			RAT,
			SPIDER,
		}
		//
		// CLASS VARIBLES (constants)
		//
		private const string NEST_LAYER         = "Floor";
		private const int    NEST_ORDER         = 1;		// one above the floor order
		/// <summary>
		/// Squared range: a diagonal neighbour at (1,1) gives 2 ≤ 2.25 and is in range, while (2,0)
		/// gives 4 and is not.
		/// </summary>
		private const double MENU_RANGE_SQUARE  = 1.5 * 1.5;

		//
		// CLASS VARIABLES (statics)
		//
		static private List<Nest> s_nests = new List<Nest>();
		static private QuareVia.ContainerCache s_nestContainer;

		//
		// INSTANCE VARIABLES
		//
		private           Style       m_style;		// style
		private    QuareVia.SpriteCache m_sprite;		// sprite cache
		private           bool        m_active;		// active
		private      TargetRing       m_targetRing;	// target ring
		private           bool        m_nestAdded;	// nest added to list

		private Nest()
		{
		}

		//
		// Piece properties
		//
		public override bool targetable
		{
			// Targetable and assaultable depend only on style, while EnableTarget also requires
			// the nest to be active and in range.
			get { return m_style == Style.SPIDER; }
		}
		public override Color targetColor
		{
			get { return Color.red; }
		}
		//
		// MapPiece properties
		//
		public override bool assaultable
		{
			get { return m_style == Style.SPIDER; }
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
		// INITIALIZE/DESTROY - Instances of Nest class (Decor)
		//
		static public void InitializeLevel()
		{
			if(s_nestContainer == null)
			{
				s_nestContainer = QuareVia.ContainerCache.ContainerPool.TakeFrom("Nests");
				s_nestContainer.Set(Vector3.zero,Vector3.zero,Vector3.one,BoolActive.ACTIVE);
			}

			List<Int2> nestPoints = new List<Int2>();

			foreach(Int2 pos in nestPoints)
			{
				// The integer overload of Random.Range excludes its maximum, so this draws 0 or 1
				// with equal chance.
				Style style = (Random.Range(0,2) == 0) ? Style.RAT : Style.SPIDER;

				Nest cache = new Nest();
				cache.InitializeNest(pos,style);

				cache.ListAdd();
			}
		}

		private void InitializeNest(QuareVia.Int2 pos, Style style)
		{
			InitializeDecor("Nest("+pos.x+","+pos.y+")",pos);

			m_style  = style;
			m_active = true;

			SetSprite();

			// Set after SetSprite so the whole nest, sprite included, hangs under the "Nests"
			// container.
			container.parent = s_nestContainer;
		}

		protected override void Release()
		{
			m_sprite = null;
			DisableTarget();

			base.Release();
		}
		
		//
		// Piece (super) Methods
		//
		protected override void ListAdd()
		{
			base.ListAdd();

			// m_nestAdded prevents the same nest from being listed twice; a repeat only logs a
			// warning.
			if(!m_nestAdded)
			{
				s_nests.Add(this);
				m_nestAdded = true;
			}
			else { Debug.LogWarning("Nest not added: "+name); }
		}
		
		protected override void ListRemove()
		{
			if(m_nestAdded)
			{
				s_nests.Remove(this);
				m_nestAdded = false;
			}
			else { Debug.LogWarning("Nest not removed: "+name); }
			
			base.ListRemove();
		}

		public override void UpdateHitPoints(int points)
		{
			// The point value is ignored, so any hit, whatever its size, makes the nest inactive.
			m_active = false;
			SetSprite();
		}

		//
		// MapPiece methods
		//
		public override string displayName
		{
			get { return "Nest"; }
		}

		//
		// Decor (super) Mehtods
		//
		protected override void MapVisibilityChanged(BoolVisible visible)
		{
			if((visible == BoolVisible.SHOW) && m_active)
			{
				List<Monster> monsters = Monster.monsters;
				foreach(Monster monster in monsters)
				{
					if(monster.mapPosition == mapPosition) { break; }
				}
			}
		}

		//
		// PUBLIC METHODS
		//
		public override void DisableTarget()
		{
			if(m_targetRing != null)
			{
				m_targetRing.Release();
				m_targetRing = null;
			}
		}
		
		public override bool EnableTarget(Int2 fromPosition)
		{
			if((m_style != Style.SPIDER) || !m_active || !InMenuRange(fromPosition))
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
				// An existing ring is hidden again until IsUsable enables it.
				m_targetRing.SetEnable(false);
			}
			
			return true;
		}
		
		public override Sprite IsUsable(Int2 userPos, bool enable)
		{
			if(m_targetRing != null)
			{
				m_targetRing.SetEnable(enable);
				// Returns null even when targetable, so a spider nest offers no use icon.
				return null;
			}
			Debug.LogError(name+" not interactive");

			return null;
		}
		
		public bool InMenuRange(QuareVia.Int2 userPos)
		{
			return userPos.SquareDistanceTo(mapPosition) <= MENU_RANGE_SQUARE;
		}

		//
		// PRIVATE METHODS
		//
		private void SetSprite()
		{
			// The previous sprite is released before a new one is taken from the pool, so the nest
			// never holds two.
			if(m_sprite != null) { m_sprite.Release(); }
			m_sprite = SpriteCache.SpritePool.TakeFrom(name,renderParent);

			Sprite sprite;
			switch(m_style)
			{
				case Style.RAT:    sprite = Master.instance.nestRatSprite; break;
				case Style.SPIDER: sprite = m_active ? Master.instance.nestSpiderActiveSprite : Master.instance.nestSpiderInactiveSprite; break;
				// An unknown style logs an error and falls back to the rat sprite, so a sprite is
				// still set.
				default:           Debug.LogError(name+" unknown style "+m_style); sprite = Master.instance.nestRatSprite; break;
			}
			m_sprite.Set(sprite,SpriteTile.TileLayer.defaultMaterial,Color.white,NEST_LAYER,NEST_ORDER);
			m_sprite.Set(Vector3.zero,Vector3.zero,Vector3.one,BoolActive.ACTIVE);
		}
	}
}
