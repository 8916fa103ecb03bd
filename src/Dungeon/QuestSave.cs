/*
 * Holds one quest key and converts it to and from a "quest" XML element that carries the key in
 * its "title" attribute. ParseXml returns null when the element name differs or the attribute
 * cannot be read.
 */
using System.Xml;
using UnityEngine;

using FunTileCore;

namespace Dungeon {
	public class QuestSave {

		string m_key;

		public QuestSave() { }

		public QuestSave(string newKey) {
			m_key = newKey;
		}

		public QuestSave(QuestSave copy) {
			m_key = copy.m_key;
		}

		public string key { get { return m_key; } }

		/// <summary>
		/// Stores information.
		/// Called whenever something changes.
		/// </summary>
		public System.Xml.XmlElement GetXml(System.Xml.XmlDocument xmlDoc) {
			var xmlElement = xmlDoc.CreateElement("quest");
			// The key is written under "title", the attribute ParseXml reads back.
			QuareVia.XmlHelper.SetAttribute(xmlDoc, xmlElement, "title", this.key);
			return xmlElement;
		}

		/// <summary>
		/// Load information.
		/// Called after scene is loaded to override defaults.
		/// </summary>
		public static QuestSave ParseXml(System.Xml.XmlElement xmlQuest) {
			var save = new QuestSave();
			if (xmlQuest.Name != "quest") {
				Debug.LogError("QuestSave name mismatch: " + xmlQuest.Name + "!=quest");
				return null;
			}
			// The out argument writes straight into save.m_key; a failed read returns null without
			// a log of its own.
			if (!QuareVia.XmlHelper.GetAttributeString(xmlQuest, "title", out save.m_key)) {
				return null;
			}
			return save;
		}
	}
}
