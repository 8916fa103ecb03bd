/*
 * Counts victories and defeats for one key and saves them as XML. GetXml writes a "vocation"
 * element with key, victories and defeats attributes, and ParseXml reads the same three back.
 * ParseXml returns null if the element name is wrong or any attribute fails to read. The counters
 * only go up, by one per Increment call.
 */
using System.Xml;
using UnityEngine;

namespace Dungeon
{
  /// <summary>
  /// Save data for monster encountered by vocation.
  /// </summary>
  public class MonsterVocationSave
  {
    private string m_key;
    /// <summary>
    /// ParseXml fills these counters directly through out parameters.
    /// </summary>
    public int m_victories;
    public int m_defeats;

    /// <summary>
    /// Used only by ParseXml, which overwrites every field from the XML.
    /// </summary>
    private MonsterVocationSave()
    {
      m_key = string.Empty;
      m_victories = 0;
      m_defeats = 0;
    }

    /// <summary>
    /// A new record starts with both counts at zero.
    /// </summary>
    public MonsterVocationSave( string key )
    {
      m_key = key;
      m_victories = 0;
      m_defeats = 0;
    }

    public string key
    {
      get
      {
        return m_key;
      }
    }

    public int victories
    {
      get
      {
        return m_victories;
      }
    }

    public int defeats
    {
      get
      {
        return m_defeats;
      }
    }

    public XmlElement GetXml( XmlDocument xmlDoc )
    {
      // Produces an element like <vocation key="..." victories="2" defeats="1"/>.
      XmlElement xmlVocation = xmlDoc.CreateElement( "vocation" );
      QuareVia.XmlHelper.SetAttribute( xmlDoc, xmlVocation, "key", key );
      QuareVia.XmlHelper.SetAttribute( xmlDoc, xmlVocation, "victories", victories.ToString() );
      QuareVia.XmlHelper.SetAttribute( xmlDoc, xmlVocation, "defeats", defeats.ToString() );
      return xmlVocation;
    }

    public static MonsterVocationSave ParseXml( XmlElement xmlVocation )
    {
      MonsterVocationSave vocation = new MonsterVocationSave();

      if ( xmlVocation.Name != "vocation" )
      {
        Debug.LogError( "MonsterVocationSave name mismatch: " + xmlVocation.Name + " != vocation" );
        return null;
      }

      // Any attribute that fails to read drops the partly filled object and returns null.
      if ( ! QuareVia.XmlHelper.GetAttributeString( xmlVocation, "key", out vocation.m_key ) )
      {
        return null;
      }
      if ( ! QuareVia.XmlHelper.GetAttributeInt( xmlVocation, "victories", out vocation.m_victories ) )
      {
        return null;
      }
      if ( ! QuareVia.XmlHelper.GetAttributeInt( xmlVocation, "defeats", out vocation.m_defeats ) )
      {
        return null;
      }

      return vocation;
    }

    public void IncrementVictories()
    {
      ++ m_victories;
    }

    public void IncrementDefeats()
    {
      ++ m_defeats;
    }
  }
}
