/*
 * Keeps a lasting record of total experience, total clears, collected plunder and monsters met,
 * with both collections keyed by string. GetXml writes a "folio" element with "experience" and
 * "clears" attributes and "plunders" and "monsters" sections, and ParseXml reads that same shape
 * back. During play, AddPlunder, UpdateMonster, UpdateExperience and IncrementClears change the
 * record, while CheckPlunder, CheckMonster and GetMonster query it.
 */
namespace Dungeon
{
	using QuareVia;
	using System.Collections.Generic;
	using System.Xml;

	public class FolioSave
	{
		public const string FILE_NAME = "folio.txt";
		public enum MonsterUpdate
		{
			SEEN,
			VICTORY,
			DEFEAT
		}

		private int m_overallExperience;
		private int m_overallClears;
		/// <summary>
		/// Keyed by PlunderFolioSave.key; AddPlunder and ParseXml add a key only if it is absent,
		/// so each plunder appears once.
		/// </summary>
		private Dictionary<string, PlunderFolioSave> plunders = new Dictionary<string, PlunderFolioSave>();
		/// <summary>
		/// Keyed by the monster's template key, which UpdateMonster, GetMonster and CheckMonster
		/// use for lookups.
		/// </summary>
		private Dictionary<string, MonsterFolioSave> monsters = new Dictionary<string, MonsterFolioSave>();

		public FolioSave()
		{
		}

		public int overallExperience { get { return m_overallExperience; } }
		public int overallClears { get { return m_overallClears; } }

		public XmlElement GetXml(XmlDocument xmlDoc)
		{
			XmlElement elementFolio = xmlDoc.CreateElement("folio");

			XmlHelper.SetAttribute(xmlDoc, elementFolio, "experience", overallExperience.ToString());
			XmlHelper.SetAttribute(xmlDoc, elementFolio, "clears", overallClears.ToString());

			// Both sections are written even when empty, because ParseXml returns null if either
			// one is missing.
			XmlElement elementPlunders = XmlHelper.AppendElement(xmlDoc, elementFolio, "plunders");
			foreach (var folio in plunders.Values)
			{
				elementPlunders.AppendChild(folio.GetXml(xmlDoc));
			}
			XmlElement elementMonsters = XmlHelper.AppendElement(xmlDoc, elementFolio, "monsters");
			foreach (var folio in monsters.Values)
			{
				elementMonsters.AppendChild(folio.GetXml(xmlDoc));
			}

			return elementFolio;
		}

		public static FolioSave ParseXml(XmlElement xmlFolio)
		{
			FolioSave folioSave = new FolioSave();

			// The root name is checked before anything is read, so a wrong element gives null
			// rather than a half-filled object.
			if (xmlFolio.Name != "folio")
			{
				UnityEngine.Debug.LogError("FolioSave root name mismatch: " + xmlFolio.Name + "!=" + "folio");
				return null;
			}

			// Reads straight into the new instance's private fields; if either attribute fails,
			// the whole parse returns null.
			if (!XmlHelper.GetAttributeInt(xmlFolio, "experience", out folioSave.m_overallExperience))
			{
				return null;
			}
			if (!XmlHelper.GetAttributeInt(xmlFolio, "clears", out folioSave.m_overallClears))
			{
				return null;
			}

			XmlElement xmlPlunders;
			if (!XmlHelper.GetElement(xmlFolio, "plunders", out xmlPlunders))
			{
				UnityEngine.Debug.LogError("FolioSave plunders missing");
				return null;
			}
			// A fresh dictionary replaces the field initializer's, so only the parsed entries
			// remain.
			folioSave.plunders = new Dictionary<string, PlunderFolioSave>();
			foreach (XmlNode xmlPlunder in xmlPlunders.ChildNodes)
			{
				if (xmlPlunder == null || !(xmlPlunder is XmlElement))
				{
					UnityEngine.Debug.LogError("FolioSave plunder element invalid: " + xmlPlunder.Name);
					return null;
				}
				PlunderFolioSave folioPlunder = PlunderFolioSave.ParseXml(xmlPlunder as XmlElement);
				if (folioPlunder == null)
				{
					return null;
				}
				// A duplicate key is logged but does not fail the parse; the first entry is kept.
				// For example, two plunder children with key "a" keep the first and drop the
				// second.
				if (!folioSave.plunders.ContainsKey(folioPlunder.key))
				{
					folioSave.plunders.Add(folioPlunder.key, folioPlunder);
				}
				else
				{
					UnityEngine.Debug.LogError("FolioSave plunder duplicate: " + folioPlunder.key);
				}
			}

			XmlElement xmlMonsters;
			if (!XmlHelper.GetElement(xmlFolio, "monsters", out xmlMonsters))
			{
				UnityEngine.Debug.LogError("FolioSave monsters missing");
				return null;
			}
			folioSave.monsters = new Dictionary<string, MonsterFolioSave>();
			foreach (XmlNode xmlMonster in xmlMonsters.ChildNodes)
			{
				if (xmlMonster == null || !(xmlMonster is XmlElement))
				{
					UnityEngine.Debug.LogError("FolioSave monster element invalid: " + xmlMonster.Name);
					return null;
				}
				MonsterFolioSave folioMonster = MonsterFolioSave.ParseXml(xmlMonster as XmlElement);
				if (folioMonster == null)
				{
					return null;
				}
				if (!folioSave.monsters.ContainsKey(folioMonster.key))
				{
					folioSave.monsters.Add(folioMonster.key, folioMonster);
				}
				else
				{
					UnityEngine.Debug.LogError("FolioSave monster duplicate: " + folioMonster.key);
				}
			}

			return folioSave;
		}

		/// <summary>
		/// Returns true only when a new key is stored. It returns false for a null plunder, a null
		/// result from Create, or a key already present, and only the null plunder logs a warning.
		/// </summary>
		public bool AddPlunder(Plunder plunder)
		{
			if (plunder != null)
			{
				PlunderFolioSave folioSave = PlunderFolioSave.Create(plunder);
				if (folioSave != null)
				{
					if (plunders == null)
					{
						plunders = new Dictionary<string, PlunderFolioSave>();
					}
					if (!plunders.ContainsKey(folioSave.key))
					{
						plunders.Add(folioSave.key, folioSave);
						return true;
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogWarning("Folio add plunder missing");
			}
			return false;
		}
		public bool CheckPlunder(SlotInterface plunder)
		{
			// A null dictionary returns false without a warning; only a null argument warns.
			if (plunders != null && plunder != null)
			{
				return plunders.ContainsKey(plunder.slotKey);
			}
			else if (plunder == null)
			{
				UnityEngine.Debug.LogWarning("Folio check plunder missing");
			}
			return false;
		}

		/// <summary>
		/// On first contact, creates an entry from the monster and stores it. Returns true whenever
		/// both the player and the monster are non-null, whatever the action is.
		/// </summary>
		public bool UpdateMonster(Player player, MonsterEntry monster, MonsterUpdate action)
		{
			if (player != null && monster != null)
			{
				if (monsters == null)
				{
					monsters = new Dictionary<string, MonsterFolioSave>();
				}
				MonsterFolioSave folioSave;
				if (!monsters.ContainsKey(monster.template.key))
				{
					folioSave = MonsterFolioSave.Create(monster);
					monsters.Add(folioSave.key, folioSave);
				}
				else
				{
					folioSave = monsters[monster.template.key];
				}
				// SEEN has no case, so it only makes sure the entry exists; VICTORY and DEFEAT
				// also increment the counters for the player.
				switch (action)
				{
					case MonsterUpdate.VICTORY: folioSave.IncrementVictories(player); break;
					case MonsterUpdate.DEFEAT: folioSave.IncrementDefeats(player); break;
				}
				return true;
			}
			else if (monster == null)
			{
				UnityEngine.Debug.LogWarning("Folio add monster missing");
			}
			else
			{
				UnityEngine.Debug.LogWarning("Folio add player missing");
			}
			return false;
		}
		public MonsterFolioSave GetMonster(MonsterEntry monster)
		{
			// Returns null for an unknown monster, a null dictionary or a null argument; only the
			// null argument logs a warning.
			if (monsters != null && monster != null && monsters.ContainsKey(monster.template.key))
			{
				return monsters[monster.template.key];
			}
			else if (monster == null)
			{
				UnityEngine.Debug.LogWarning("Folio get monster missing");
			}
			return null;
		}
		public bool CheckMonster(MonsterEntry monster)
		{
			if (monsters != null && monster != null)
			{
				return monsters.ContainsKey(monster.template.key);
			}
			else if (monster == null)
			{
				UnityEngine.Debug.LogWarning("Folio check monster missing");
			}
			return false;
		}

		public void UpdateExperience(int experience)
		{
			// Only positive amounts are added. Zero or a negative value, such as -5, logs a
			// warning and leaves the total unchanged.
			if (experience > 0)
			{
				m_overallExperience += experience;
			}
			else
			{
				UnityEngine.Debug.LogWarning("Folio experience invalid: " + experience);
			}
		}
		public void IncrementClears()
		{
			m_overallClears++;
		}
	}
}
