/*
 * Save record for the current region location. GetXml writes it as a <region> element with a
 * location attribute, and ParseXml reads it back.
 */
using UnityEngine;
using System.Xml;
using QuareVia;
using FunTileCore;

namespace Dungeon
{
	public class RegionSave
	{
		private string m_key = null;
		
		public RegionSave() {}
		
		public RegionSave(string newLocation)
		{
			m_key = newLocation;
		}
		
		public RegionSave(RegionSave copy)
		{
			m_key = copy.m_key;
		}
		
		public string location { get { return m_key; } }
		
		public XmlElement GetXml(XmlDocument xmlDoc)
		{
			XmlElement xmlRegion = xmlDoc.CreateElement("region");
			
			XmlHelper.SetAttribute(xmlDoc, xmlRegion, "location", location);
			
			return xmlRegion;
		}
		
		/// <summary>
		/// Returns null when the element is not named "region" or when the location attribute
		/// cannot be read.
		/// </summary>
		public static RegionSave ParseXml(XmlElement xmlRegion)
		{
			RegionSave region = new RegionSave();
			
			if(xmlRegion.Name != "region")
			{
				Debug.LogError("RegionSave name mismatch: "+xmlRegion.Name+"!=region");
				return null;
			}
			
			if(!XmlHelper.GetAttributeString(xmlRegion, "location", out region.m_key))
			{
				return null;
			}
			
			return region;
		}
	}
}
