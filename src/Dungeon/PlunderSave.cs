/*
 * Converts item state to and from XML elements. PlunderSave holds what Plunder.GetBySave needs to
 * rebuild an item. PlunderFolioSave holds only an item's slot key. ReadySave wraps an optional
 * PlunderSave with an auto-use flag. Each GetXml writes attributes through XmlHelper, and each
 * ParseXml reads them back, returning null when the element name differs or a required attribute
 * fails to read.
 */
using System.Xml;
using UnityEngine;
using QuareVia;

namespace Dungeon {
public class PlunderFolioSave {
    public string key;

    static public PlunderFolioSave Create(Plunder plunder) {
        PlunderFolioSave save = null;
        if (plunder == null) {
            Debug.LogError("PlunderFolioSave plunder missing");
        } else if (plunder.slotInterface == null) {
            Debug.LogError("PlunderFolioSave plunder slot missing: " + plunder.name);
        } else if (plunder.slotInterface.slotKey != null) {
            save = new PlunderFolioSave() {
                key = plunder.slotInterface.slotKey
            };
        }
        return save;
    }

    public XmlElement GetXml(XmlDocument xmlDoc) {
        XmlElement xmlPlunder = xmlDoc.CreateElement("plunder");
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "key", key);
        return xmlPlunder;
    }

    static public PlunderFolioSave ParseXml(XmlElement xmlPlunder) {
        PlunderFolioSave save = new PlunderFolioSave();
        // Any tag other than "plunder" is logged with both names and rejected.
        if (xmlPlunder.Name != "plunder") {
            Debug.LogError("PlunderFolioSave name mismatch: " + xmlPlunder.Name + "!=" + "plunder");
            return null;
        }
        if (!XmlHelper.GetAttributeString(xmlPlunder, "key", out save.key)) {
            return null;
        }
        return save;
    }
}


public class PlunderSave {
    public string type;
    public string variant;
    public int degrade;
    public int uses;
    public int gold;
    public int ruby;

    /// <summary>
    /// The caller picks the element name, so the same record can sit under different tags;
    /// ReadySave uses "plunder".
    /// </summary>
    public XmlElement GetXml(XmlDocument xmlDoc, string name) {
        XmlElement xmlPlunder = xmlDoc.CreateElement(name);
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "type", type);
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "variant", variant);
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "degrade", degrade.ToString());
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "uses", uses.ToString());
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "gold", gold.ToString());
        XmlHelper.SetAttribute(xmlDoc, xmlPlunder, "ruby", ruby.ToString());
        return xmlPlunder;
    }

    /// <summary>
    /// All six attributes are required. A save lacking any one of them is rejected as a whole, not
    /// partly filled.
    /// </summary>
    static public PlunderSave ParseXml(XmlElement xmlPlunder, string name) {
        PlunderSave save = new PlunderSave();
        if (xmlPlunder.Name != name) {
            Debug.LogError("PlunderSave name mismatch: " + xmlPlunder.Name + "!=" + name);
            return null;
        }
        if (!XmlHelper.GetAttributeString(xmlPlunder, "type", out save.type)) {
            return null;
        }
        if (!XmlHelper.GetAttributeString(xmlPlunder, "variant", out save.variant)) {
            return null;
        }
        if (!XmlHelper.GetAttributeInt(xmlPlunder, "degrade", out save.degrade)) {
            return null;
        }
        if (!XmlHelper.GetAttributeInt(xmlPlunder, "uses", out save.uses)) {
            return null;
        }
        if (!XmlHelper.GetAttributeInt(xmlPlunder, "gold", out save.gold)) {
            return null;
        }
        if (!XmlHelper.GetAttributeInt(xmlPlunder, "ruby", out save.ruby)) {
            return null;
        }
        return save;
    }
}


public class ReadySave {
    public PlunderSave plunder;
    public bool autoUse;

    public XmlElement GetXml(XmlDocument xmlDoc, string name) {
        XmlElement xmlReady = xmlDoc.CreateElement(name);
        // Written as the text of bool.ToString.
        XmlHelper.SetAttribute(xmlDoc, xmlReady, "auto", autoUse.ToString());

        if (plunder != null) {
            XmlElement xmlPlunder = plunder.GetXml(xmlDoc, "plunder");
            xmlReady.AppendChild(xmlPlunder);
        }

        return xmlReady;
    }

    static public ReadySave ParseXml(XmlElement xmlReady, string name) {
        ReadySave save = new ReadySave();
        if (xmlReady.Name != name) {
            Debug.LogError("ReadySave name mismatch: " + xmlReady.Name + "!=" + name);
            return null;
        }

        if (!XmlHelper.GetAttributeBoolean(xmlReady, "auto", out save.autoUse)) {
            return null;
        }

        XmlElement xmlPlunder;
        // The child is optional. If it is absent, or present but unreadable, plunder ends up null,
        // yet the ready entry itself is still returned.
        if (XmlHelper.GetElement(xmlReady, "plunder", out xmlPlunder)) {
            save.plunder = PlunderSave.ParseXml(xmlPlunder, "plunder");
        } else {
            save.plunder = null;
        }
        return save;
    }
}


}
