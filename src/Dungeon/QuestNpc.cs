/*
 * A quest asset that passes its title, level, arena, prerequisites and reward through to its
 * QuestData, and places one NPC when the quest is populated. Populate looks up the monster entry
 * for m_npc, picks a random NPC location and adds the NPC with m_useIcon, then returns how many it
 * placed.
 */
using UnityEngine;
using System.Collections.Generic;
using FunTileCore;

namespace Dungeon
{
	public class QuestNpc : ScriptableObject, QuestInterface
	{
		[SerializeField] private QuestData m_data = null;
		[SerializeField] private ScriptableObject m_npc = null;
		[SerializeField] private Sprite m_useIcon = null;

		public string title { get { return m_data.title; } }
		public int level { get { return m_data.level; } }
		public ArenaInterface arena { get { return m_data.arena; } }

		public List<QuestInterface> GetPrerequisites() { return m_data.GetPrerequisites(this); }

		public QuestTracker GetTracker(QuestNode node) { return new QuestNpcTracker(node); }

		/// <summary>
		/// Returns 1 and sets primary only when the lookup, the location pick and the add all
		/// succeed. Any failure logs an error naming this asset, leaves primary null and returns 0.
		/// </summary>
		public int Populate(List<RoleLocation> locations, List<MonsterEntry> overflow, out Piece primary)
		{
			primary = null;
			MonsterEntry entry = MonsterList.GetMonster(m_npc);
			if(entry != null)
			{
				RoleLocation loc = new RoleLocation();
				if(RoleNpc.GetRandomLocation(ref loc))
				{
					primary = Npc.AddNpc(ref loc, entry, null, m_useIcon);
					if(primary != null)
					{
						return 1;
					}
					else
					{
						Debug.LogError("Quest NPC add failed: "+name);
					}
				}
				else
				{
					Debug.LogError("Quest NPC location missing: "+name);
				}
			}
			else
			{
				Debug.LogError("Quest NPC invalid: "+name);
			}
			return 0;
		}

		public Reward GetReward(VocationData vocation, QuestData.View view) { return m_data.GetReward(vocation, view); }

		string QuestInterface.name { get { return name; } }
	}
}
