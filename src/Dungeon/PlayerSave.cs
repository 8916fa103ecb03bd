/*
 * Holds one character's persisted record (name, lineage, sex, vocation name, experience, carried
 * plunder and readied slots) and converts it to and from a "player" XML element. Create builds a
 * fresh record with zero experience. GetXml writes the attributes and then the "plunders" and
 * "readied" child lists, and ParseXml reads that same layout back, returning null at the first
 * missing attribute, missing list or bad child. Lineage, sex and vocation are kept as strings, so
 * CalculateLevel must look the vocation up again by name before it can turn experience into a
 * level.
 */
using QuareVia;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Dungeon
{
	public class PlayerSave
	{
		public enum Equip { NONE, VOCATION }
		/// <summary>
		/// Substituted whenever a supplied or parsed name is null or empty, so neither Create nor
		/// ParseXml yields an empty name.
		/// </summary>
		public const string PLAYER_NAME_DEFAULT = "Arlen Brooke";

		public string playerName;
		public string lineage;
		/// <summary>
		/// Stored as the ToString text of the BipedModel.Sex value, not as the enum itself.
		/// </summary>
		public string sex;
		/// <summary>
		/// Vocation name only; CalculateLevel resolves it back through VocationData.GetVocation.
		/// </summary>
		public string vocation;
		public int experience;

		/// <summary>
		/// GetXml enumerates both lists, so they must be non-null before saving.
		/// </summary>
		public List<PlunderSave> plunders;
		public List<ReadySave> readied;

		public PlayerSave() {}

		public static PlayerSave Create(
			string name,
			LineageData lineage,
			VocationData vocation,
			BipedModel.Sex sex,
			List<PlunderSave> equipment,
			List<ReadySave> readied)
		{
			// The equipment and readied lists are stored by reference, so later changes to the
			// caller's lists also appear in this save.
			return new PlayerSave()
			{
				playerName = !string.IsNullOrEmpty(name) ? name : PLAYER_NAME_DEFAULT,
				lineage = lineage.name,
				sex = sex.ToString(),
				vocation = vocation.name,
				experience = 0,
				plunders = equipment,
				readied = readied,
			};
		}

		/// <summary>
		/// The element and attribute names here must match what ParseXml expects; each plunder and
		/// ready entry serialises itself under the tag passed in.
		/// </summary>
		public XmlElement GetXml(XmlDocument xmlDoc)
		{
			XmlElement xmlPlayer = xmlDoc.CreateElement("player");
			XmlHelper.SetAttribute(xmlDoc, xmlPlayer, "name", playerName);
			XmlHelper.SetAttribute(xmlDoc, xmlPlayer, "lineage", lineage);
			XmlHelper.SetAttribute(xmlDoc, xmlPlayer, "sex", sex);
			XmlHelper.SetAttribute(xmlDoc, xmlPlayer, "vocation", vocation);
			XmlHelper.SetAttribute(xmlDoc, xmlPlayer, "experience", experience.ToString());

			XmlElement xmlPlunders = XmlHelper.AppendElement(xmlDoc, xmlPlayer, "plunders");
			foreach(PlunderSave plunder in plunders) xmlPlunders.AppendChild(plunder.GetXml(xmlDoc, "plunder"));

			XmlElement xmlReadied = XmlHelper.AppendElement(xmlDoc, xmlPlayer, "readied");
			foreach(ReadySave ready in readied) xmlReadied.AppendChild(ready.GetXml(xmlDoc, "ready"));

			return xmlPlayer;
		}

		/// <summary>
		/// Returns null on any structural failure, so callers cannot receive a partly filled
		/// record.
		/// </summary>
		public static PlayerSave ParseXml(XmlElement xmlPlayer)
		{
			PlayerSave playerSave = new PlayerSave();

			if(xmlPlayer.Name != "player") { Debug.LogError("PlayerSave root name mismatch: " + xmlPlayer.Name + "!=player"); return null; }
			// A missing or empty name is not an error and falls back to the default, unlike the
			// attributes below, which abort the parse.
			if(!XmlHelper.GetAttributeString(xmlPlayer, "name", out playerSave.playerName) || string.IsNullOrEmpty(playerSave.playerName)) playerSave.playerName = PLAYER_NAME_DEFAULT;
			if(!XmlHelper.GetAttributeString(xmlPlayer, "lineage", out playerSave.lineage)) return null;
			if(!XmlHelper.GetAttributeString(xmlPlayer, "sex", out playerSave.sex)) return null;
			if(!XmlHelper.GetAttributeString(xmlPlayer, "vocation", out playerSave.vocation)) return null;
			// Experience must parse as an int or the whole save is rejected.
			if(!XmlHelper.GetAttributeInt(xmlPlayer, "experience", out playerSave.experience)) return null;

			XmlElement xmlPlunders;
			if(!XmlHelper.GetElement(xmlPlayer, "plunders", out xmlPlunders)) { Debug.LogError("PlayerSave plunders missing"); return null; }

			playerSave.plunders = new List<PlunderSave>();
			foreach(XmlNode node in xmlPlunders.ChildNodes)
			{
				// Any child that is not an element, such as a comment node, rejects the whole
				// save.
				if(node == null || (node as XmlElement) == null) { Debug.LogError("PlayerSave plunder element invalid: " + node.Name); return null; }

				PlunderSave plunderSave = PlunderSave.ParseXml(node as XmlElement, "plunder");
				if(plunderSave == null) return null;
				playerSave.plunders.Add(plunderSave);
			}

			playerSave.readied = new List<ReadySave>();
			XmlElement xmlReadied;
			if(!XmlHelper.GetElement(xmlPlayer, "readied", out xmlReadied)) { Debug.LogError("PlayerSave readied missing"); return null; }

			foreach(XmlNode node in xmlReadied.ChildNodes)
			{
				if(node == null || (node as XmlElement) == null) { Debug.LogError("PlayerSave readied element invalid: " + node.Name); return null; }

				ReadySave readySave = ReadySave.ParseXml(node as XmlElement, "ready");
				if(readySave == null) return null;
				playerSave.readied.Add(readySave);
			}

			return playerSave;
		}

		/// <summary>
		/// The level is derived, not stored. The vocation's experience table is queried with a
		/// throwaway Attributes and plunder list whose accumulated values are discarded. Returns 0
		/// when the vocation name no longer resolves.
		/// </summary>
		public int CalculateLevel()
		{
			VocationData vocationData = VocationData.GetVocation(vocation);
			int level = 0;
			if(vocationData != null)
			{
				List<Plunder> plunders = new List<Plunder>();
				Attributes attributes = new Attributes();
				level = vocationData.GetLevelFromExperience(experience, attributes, ref plunders);
			}
			else Debug.LogError("Save level vocation missing: " + playerName);

			return level;
		}
	}
}
