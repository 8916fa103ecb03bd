/*
 * Static helpers for XML saves: load a document, append elements and attributes, and read them
 * back. The try-style getters return false when the element or attribute is missing or its text
 * fails to parse, and leave the out value at its default.
 */
using System.Globalization;
using System.Xml;

namespace QuareVia {
public static class XmlHelper {
    public static XmlDocument OpenDocument(string path) {
        XmlDocument xmlDoc = new XmlDocument();
        // Load throws on a missing file or malformed XML.
        xmlDoc.Load(path);
        return xmlDoc;
    }

    public static void SetAttribute(XmlDocument xmlDoc, XmlElement element, string name, string value) {
        XmlAttribute attribute = xmlDoc.CreateAttribute(name);
        attribute.Value = value; // null is written as "": readers take a missing attribute for a broken save
        element.Attributes.Append(attribute);
    }

    public static XmlElement AppendElement(XmlDocument xmlDoc, XmlElement parent, string name) {
        XmlElement element = xmlDoc.CreateElement(name);
        parent.AppendChild(element);
        return element;
    }

    public static bool GetElement(XmlElement parent, string name, out XmlElement element) {
        // The indexer gives the first child element with that name, or null.
        element = parent[name];
        return element != null;
    }

    public static bool GetAttributeString(XmlElement element, string name, out string value) {
        XmlAttribute attribute = element.GetAttributeNode(name);
        // An attribute that is present but empty counts as found, with the value "".
        value = (attribute != null) ? attribute.Value : null;
        return attribute != null;
    }

    public static bool GetAttributeInt(XmlElement element, string name, out int value) {
        string text;
        value = 0;
        // The invariant culture keeps parsing independent of device locale; the value stays 0 when
        // the attribute is missing or fails to parse.
        return GetAttributeString(element, name, out text) &&
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    public static bool GetAttributeBoolean(XmlElement element, string name, out bool value) {
        string text;
        value = false;
        return GetAttributeString(element, name, out text) && bool.TryParse(text, out value); // reads bool.ToString()'s "True"/"False"
    }
}
}
