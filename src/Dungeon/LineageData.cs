/*
 * Loads LineageData assets from Resources and indexes them by asset name and by scope. Each asset
 * supplies biped sprite parts, a characteristic, trait tunes and a scale for the characters built
 * from it. LoadData must run before GetLineage or GetLineages can find anything.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QuareVia;

namespace Dungeon {
	public class LineageData : ScriptableObject {
		public const string RESOURCE_FOLDER = "Dungeon/Characters/Lineages";
		private static Dictionary<string, LineageData> s_byName = new Dictionary<string, LineageData>();
		private static Dictionary<Scope, List<LineageData>> s_byScope = new Dictionary<Scope, List<LineageData>>();
		
		public enum Scope {
			NONE, PLAYER, CHARACTER, BOTH
		}
		
		[Header("Use"), SerializeField] private Scope m_scope;
		[Header("Model"), SerializeField] private CharacteristicData m_characteristic;
		[SerializeField] private BipedLineage m_spriteLineage;
		[SerializeField] private BipedArmor m_spriteBody;
		[SerializeField] private BipedBoot m_spriteLegs;
		[Header("Traits"), SerializeField] private List<TraitTune> m_traitTunes;
		[SerializeField] private float m_scale = 1.0f;
		
		public Scope scope { get { return m_scope; } }
		public CharacteristicData characteristic { get { return m_characteristic; } }
		public BipedLineage spriteLineage { get { return m_spriteLineage; } }
		public BipedArmor spriteBody { get { return m_spriteBody; } }
		public BipedBoot spriteLegs { get { return m_spriteLegs; } }
		public float scale { get { return m_scale; } }
		
		/// <summary>
		/// The first asset with a given name is kept, and later ones with that name are logged and
		/// skipped. NONE assets can still be found by name but join no scope list; BOTH assets join
		/// both the PLAYER and the CHARACTER lists.
		/// </summary>
		public static void LoadData() {
			LineageData[] items = Resources.LoadAll<LineageData>(RESOURCE_FOLDER);
			foreach (LineageData item in items) {
				if (s_byName.ContainsKey(item.name) == false) {
					s_byName.Add(item.name, item);
					if (item.scope == Scope.NONE) {
						Debug.LogError("Lineage data scope NONE: " + item.name);
					} else if (item.m_scope != Scope.BOTH) {
						CacheData(item.m_scope, item);
					} else {
						CacheData(Scope.PLAYER, item);
						CacheData(Scope.CHARACTER, item);
					}
				} else {
					Debug.LogError("Duplicate lineage: " + item.name);
				}
			}
			if (!s_byScope.ContainsKey(Scope.PLAYER))
				Debug.LogError("Missing player lineage");
		}
		
		public static LineageData GetLineage(string name) {
			if (s_byName.ContainsKey(name))
				return s_byName[name];
			Debug.LogError("No lineage: " + name);
			return null;
		}
		
		/// <summary>
		/// Returns the cached list itself, so changes made by callers alter the cache. An unknown
		/// scope gets a new empty list.
		/// </summary>
		public static List<LineageData> GetLineages(Scope scope) {
			if (s_byScope.ContainsKey(scope))
				return s_byScope[scope];
			Debug.LogError("No lineage: " + scope);
			return new List<LineageData>();
		}
		
		public void TuneTraits(Attributes tune) {
			tune.TuneTraits(m_traitTunes);
		}
		
		/// <summary>
		/// Creates the list for a scope on first use. An asset added twice to the same scope is
		/// logged and not stored again.
		/// </summary>
		public static void CacheData(Scope scope, LineageData lineage) {
			if (!s_byScope.ContainsKey(scope)) {
				List<LineageData> list = new List<LineageData>();
				list.Add(lineage);
				s_byScope.Add(scope, list);
			} else {
				List<LineageData> list = s_byScope[scope];
				if (!list.Contains(lineage))
					list.Add(lineage);
				else
					Debug.LogError("Duplicate lineage: " + lineage.name);
			}
		}
	}
}
