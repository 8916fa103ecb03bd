/*
 * Builds the reward a quest grants. RewardData holds experience and a list of plunder entries per
 * vocation, and RewardVocation picks the plunder for one vocation. Reward packages experience,
 * description and plunder for display. Where no plunder resolves, the empty treasure asset is
 * filled with gold instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
	[System.Serializable]
	public class RewardVocation
	{
		[SerializeField]
		private VocationData m_vocation;
		[SerializeField]
		private ScriptableObject m_plunder;
		public string vocation
		{
			get { return (m_vocation != null) ? m_vocation.name : null; }
		}
		public Plunder getPlunder
		{
			get { return (m_plunder != null) ? Plunder.GetByData(m_plunder) : null; }
		}
		/// <summary>
		/// With several entries, the first one whose vocation name matches wins. A single entry is
		/// a common reward given to every vocation. An empty list returns null without a log, and
		/// null inputs log and return null.
		/// </summary>
		public static Plunder GetPlunder(List<RewardVocation> vocations, VocationData vocation)
		{
			Plunder plunder = null;
			if(vocations == null)
			{
				Debug.LogError("Reward vocations missing");
			}
			else if(vocation == null)
			{
				Debug.LogError("Reward vocation not specified");
			}
			else if(vocations.Count > 1)
			{
				for(int index = 0; index < vocations.Count; index++)
				{
					if(vocations[index] != null && vocations[index].vocation == vocation.name)
					{
						plunder = vocations[index].getPlunder;
						break;
					}
				}
				if(plunder == null)
				{
					Debug.LogError("Reward vocation plunder missing: " + vocation.name);
				}
			}
			else if(vocations.Count == 1)
			{
				// A vocation on the lone entry is only logged, and its plunder is still used.
				if(vocations[0].vocation != null)
				{
					Debug.LogError("Common reward has a vocation defined");
				}
				plunder = vocations[0].getPlunder;
				if(plunder == null)
				{
					Debug.LogError("Common reward plunder missing");
				}
			}
			return plunder;
		}
	}
	[System.Serializable]
	public class RewardData
	{
		[SerializeField]
		private int m_experience;
		[SerializeField]
		private List<RewardVocation> m_vocations;
		public int experience
		{
			get { return m_experience; }
		}
		public Plunder GetPlunder(VocationData vocation)
		{
			Plunder plunder = RewardVocation.GetPlunder(m_vocations, vocation);
			if(plunder != null)
			{
				return plunder;
			}
			// return "empty" gold award (as a last resort, in order to prevent a crash elsewhere, this is bad)
			Treasure treasure = Plunder.GetByData(Master.instance.emptyTreasure) as Treasure;
			treasure.Add(100, 0);
			return treasure;
		}
	}
	/// <summary>
	/// A plain object built through CreateReward, which others can only read.
	/// </summary>
	public class Reward
	{
		[SerializeField]
		private RewardData m_data;
		[SerializeField]
		private string m_description;
		[SerializeField]
		private Plunder m_plunder;
		[SerializeField]
		private int m_experience;
		public string description
		{
			get { return m_description; }
		}
		public Plunder plunder
		{
			get { return m_plunder; }
		}
		public int experience
		{
			get { return m_experience; }
		}
		/// <summary>
		/// A null description becomes empty. Without plunder, the reward becomes the empty treasure
		/// holding gold, raised to at least 1, so gold 0 logs an error and grants 1.
		/// </summary>
		public static Reward CreateReward(int experience, int gold, Plunder plunder, string description)
		{
			Reward reward = new Reward();
			reward.m_experience = experience;
			reward.m_description = description ?? string.Empty;
			if(plunder == null)
			{
				// NOTE: the "empty" treasure asset is never saved, but contains defaults for a "typical" treasure chest
				Treasure treasure = Plunder.GetByData(Master.instance.emptyTreasure) as Treasure;
				if(gold < 1)
				{
					Debug.LogError("Reward plunder and gold missing");
					gold = 1;
				}
				treasure.Add(gold, 0);
				reward.m_plunder = treasure;
			}
			else
			{
				reward.m_plunder = plunder;
			}
			return reward;
		}
	}
}
