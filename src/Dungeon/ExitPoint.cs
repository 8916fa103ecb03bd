/*
 * Places level exit markers, each showing an animated effect at its own origin. The first
 * CreateInstance call creates a shared "Exits" container. ListAdd and ListRemove keep s_exits in
 * step, with m_exitAdded guarding against double registration. Release frees the effect before the
 * base teardown, and DestroyInstances releases every exit in reverse order before dropping the
 * container.
 */
using UnityEngine;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon
{
	//
	// DECOR (exit)
	//

	public class ExitPoint : Decor
	{
		static private List<ExitPoint> s_exits = new List<ExitPoint>();

		static private QuareVia.ContainerCache s_exitContainer;			// exits created as children of this container

		bool m_exitAdded;
		EffectAnim m_effect;

		private ExitPoint()
		{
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
		// INITIALIZE/DESTROY - Instances of Exitt class
		//
		static public void CreateInstance(FunTileCore.RoleLocation location)
		{
			if(s_exitContainer == null)
			{
				s_exitContainer = QuareVia.ContainerCache.ContainerPool.TakeFrom("Exits");
				s_exitContainer.Set(Vector3.zero,Vector3.zero,Vector3.one,BoolActive.ACTIVE);
			}

			ExitPoint cache = new ExitPoint();
			cache.InitializeExit(location);

			cache.ListAdd();
		}

		static public void DestroyInstances()
		{
			// Iterates backwards, so removals from s_exits during Release do not shift the indices
			// still to be visited.
			for(int ii = s_exits.Count-1; ii >= 0; ii--)
			{
				s_exits[ii].Release();
			}
			s_exitContainer = null;
		}

		private void InitializeExit(FunTileCore.RoleLocation location)
		{
			InitializeDecor("Exit"+location.position,location.position);

			// The effect is created at zero offset under the render parent, so it follows the
			// exit's position.
			m_effect = EffectAnim.Create(Int2.ZERO,Master.instance.exitEffect,renderParent.self.transform);
		}

		protected override void Release()
		{
			// Passed by reference, so m_effect can be cleared together with the release.
			EffectAnim.Release(ref m_effect);
			base.Release();
		}

		//
		// Override methods
		//
		protected override void ListAdd()
		{
			base.ListAdd();

			if(!m_exitAdded)
			{
				s_exits.Add(this);
				m_exitAdded = true;
			}
			else { Debug.LogWarning("Exit not added: "+name); }
		}
		
		protected override void ListRemove()
		{
			if(m_exitAdded)
			{
				s_exits.Remove(this);
				m_exitAdded = false;
			}
			else { Debug.LogWarning("Exit not removed: "+name); }
			
			base.ListRemove();
		}
		
		public override string displayName
		{
			get { return "Exit"; }
		}
	}
}
