/*
 * Captures a mission item as a plain record: title, level, arena, template, target name and trophy
 * counts. Each item kind has its own constructor. Bounty and rescue items store their encounter as
 * the level, and bounties store an empty target name. GetXml writes a "mission" element, and
 * ParseXml reads it back, resolving the arena through RegionData and the template through
 * MissionList. The linked item is set by a constructor or, after loading, by LinkItem.
 */
using System.Xml;
using QuareVia;
using UnityEngine;

namespace Dungeon
{
    public class MissionSave
    {
        // RUNTIME

        MissionItem m_linkedItem;

        string          m_title;
        int             m_level;
        ArenaInterface  m_arena;
        MissionTemplate m_template;
        MonsterName     m_targetName;

        int m_trophies;
        int m_trophiesNeeded;

        //-----
        // INTERFACE
        //-----

        private MissionSave() {}

        public MissionSave(MissionNpcItem item)
        {
            m_linkedItem = item;

            m_title    = item.title;
            m_level    = item.level;
            m_arena    = item.arena;
            m_template = item.template;
            m_targetName = item.targetName;

            m_trophies       = 0;
            m_trophiesNeeded = 0;
        }

        public MissionSave(MissionBossItem item)
        {
            m_linkedItem = item;

            m_title    = item.title;
            m_level    = item.level;
            m_arena    = item.arena;
            m_template = item.template;
            m_targetName = item.targetName;

            m_trophies       = 0;
            m_trophiesNeeded = 0;
        }

        public MissionSave(MissionBountyItem item)
        {
            m_linkedItem = item;

            m_title    = item.title;
            m_level    = item.encounter;
            m_arena    = item.arena;
            m_template = item.template;
            // Bounties have no target, so empty names keep both target attributes present for
            // GetXml and ParseXml.
            m_targetName = new MonsterName(string.Empty, string.Empty);

            // Only bounties carry trophy counts; the other kinds store zero for both.
            m_trophies       = item.trophies;
            m_trophiesNeeded = item.trophiesNeeded;
        }

        public MissionSave(MissionRescueItem item)
        {
            m_linkedItem = item;

            m_title    = item.title;
            m_level    = item.encounter;
            m_arena    = item.arena;
            m_template = item.template;
            m_targetName = item.targetName;

            m_trophies       = 0;
            m_trophiesNeeded = 0;
        }

        public MissionItem linkedItem { get { return m_linkedItem; } }

        public string title { get { return m_title; } }
        public int level { get { return m_level; } }
        public ArenaInterface arena { get { return m_arena; } }
        public MissionTemplate template { get { return m_template; } }
        public MonsterName targetName { get { return m_targetName; } }

        public int trophies { get { return m_trophies; } }
        public int trophiesNeeded { get { return m_trophiesNeeded; } }

        /// <summary>
        /// Requires a non-null arena, template and target name, since their keys, names and raw
        /// parts are read without checks.
        /// </summary>
        public XmlElement GetXml(XmlDocument xmlDoc)
        {
            XmlElement xmlMission = xmlDoc.CreateElement("mission");
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "title", title);
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "level", level.ToString());
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "arena", arena.key);
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "template", template.name);

            string targetFirst, targetLast;
            // GetRaw yields the stored first and last parts, which ParseXml passes back to the
            // MonsterName constructor.
            targetName.GetRaw(out targetFirst, out targetLast);
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "targetFirst", targetFirst);
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "targetLast", targetLast);

            XmlHelper.SetAttribute(xmlDoc, xmlMission, "trophies", trophies.ToString());
            XmlHelper.SetAttribute(xmlDoc, xmlMission, "needed", trophiesNeeded.ToString());

            return xmlMission;
        }

        /// <summary>
        /// Any missing attribute or unresolved reference returns null, so a partly read record is
        /// never returned.
        /// </summary>
        public static MissionSave ParseXml(XmlElement xmlMission)
        {
            MissionSave instance = new MissionSave();

            if (xmlMission.Name != "mission") {
                Debug.LogError("MissionSave name mismatch: " + xmlMission.Name + "!=mission");
                return null;
            }

            if (!XmlHelper.GetAttributeString(xmlMission, "title", out instance.m_title))
                return null;
            if (!XmlHelper.GetAttributeInt(xmlMission, "level", out instance.m_level))
                return null;

            string arena;
            if (!XmlHelper.GetAttributeString(xmlMission, "arena", out arena))
                return null;
            instance.m_arena = RegionData.GetArena(arena);
            if (instance.arena == null)
                return null;

            string template;
            if (!XmlHelper.GetAttributeString(xmlMission, "template", out template))
                return null;
            // This resolves only after MissionList.BuildTemplates has run; before that every
            // template lookup returns null.
            instance.m_template = MissionList.GetTemplate(template);
            if (instance.template == null)
                return null;

            string targetFirst, targetLast;
            if (!XmlHelper.GetAttributeString(xmlMission, "targetFirst", out targetFirst))
                return null;
            if (!XmlHelper.GetAttributeString(xmlMission, "targetLast", out targetLast))
                return null;
            instance.m_targetName = new MonsterName(targetFirst, targetLast);

            if (!XmlHelper.GetAttributeInt(xmlMission, "trophies", out instance.m_trophies))
                return null;
            if (!XmlHelper.GetAttributeInt(xmlMission, "needed", out instance.m_trophiesNeeded))
                return null;

            return instance;
        }

        /// <summary>
        /// ReloadMissions calls this after loading a save into an item.
        /// </summary>
        public void LinkItem(MissionItem item)
        {
            m_linkedItem = item;
        }
    }
}
