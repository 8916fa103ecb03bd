/*
 * Keeps one game's progress in memory and round-trips it through XML. This covers the player save,
 * open missions, completed quests, earned dungeon stars, an integer per Setting, the last map and
 * junction, and the graduation and induction flags. Create starts a save from a lineage and
 * vocation, GetXml writes a "game" element, and ParseXml rebuilds one; ParseXml returns null when
 * the root name, the player element or the player parse fails. Each star is its own entry, so star
 * counts come from scanning. Academy and hero completion are worked out afresh on every call from
 * the stars and quests, checked against the arena and quest lists.
 */
using QuareVia;
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Dungeon {
    public class GameSave {
        public enum Setting { DIFFICULTY, SELL_COMMON, SELL_SPELLS, SELL_PLUS1, SELL_PLUS2, WARN_POTIONS, WARN_REPAIR }

        private PlayerSave m_player = null;
        private List<MissionSave> m_missions = new List<MissionSave>();
        private List<QuestSave> m_quests = new List<QuestSave>();
        private List<RegionSave> m_stars = new List<RegionSave>(); // one entry per star earned in a dungeon
        /// <summary>
        /// The array is indexed by casting a Setting to int and sized from the enum, so every
        /// declared member has a slot, all starting at 0.
        /// </summary>
        private int[] m_settings = new int[Enum.GetValues(typeof(Setting)).Length];
        private string m_lastMap = string.Empty;
        private string m_lastJunction = string.Empty;
        private bool m_graduated = false;
        private bool m_inducted = false;

        /* Properties */

        public PlayerSave player {
            get { return m_player; }
            set { m_player = value; }
        }

        public List<MissionSave> missions {
            get { return m_missions; }
            set { m_missions = value; }
        }

        public string lastMap {
            get { return m_lastMap; }
            set { m_lastMap = value; }
        }

        public string lastJunction {
            get { return m_lastJunction; }
            set { m_lastJunction = value; }
        }

        public bool graduated {
            get { return m_graduated; }
        }

        public bool inducted {
            get { return m_inducted; }
        }

        /* Create methods */

        public static GameSave Create(string name, LineageData lineage, VocationData vocation, BipedModel.Sex sex, int difficulty) {
            // Either missing input logs an error and yields null, so callers must check the
            // result.
            if(lineage == null || vocation == null) {
                Debug.LogError("Create save lineage or vocation missing");
                return null;
            }

            List<PlunderSave> equipment;
            List<ReadySave> readied;
            // The vocation supplies the starting equipment and readied slots that are handed to
            // the new player save.
            vocation.InitialSave(out equipment, out readied);

            GameSave gameSave = new GameSave();
            gameSave.m_player = PlayerSave.Create(name, lineage, vocation, sex, equipment, readied);
            // Only difficulty is set here; every other setting stays 0.
            gameSave.SetSetting(Setting.DIFFICULTY, difficulty);

            return gameSave;
        }

        /* Academy and hero methods */

        // The academy (Master's first region, whose arenas RegionData lists first) is complete when each of its
        // dungeons has a star: "Complete prior dungeons with at least one star" (RegionScene.ShowFinishLessons).
        public bool IsAcademyComplete(out bool hasDiploma) {
            // hasDiploma is assigned before any check, so it holds the graduated flag on every
            // return path.
            hasDiploma = m_graduated;

            List<string> dungeons = GetAcademyDungeons();
            for(int i = 0; i < dungeons.Count; ++i) {
                if(GetDungeonStars(dungeons[i]) < 1)
                    return false;
            }

            // An empty academy dungeon list counts as not complete rather than trivially complete.
            return dungeons.Count > 0;
        }

        public void HandOutDiploma() {
            m_graduated = true;
        }

        // The hero quest is complete when every quest of the quest list is completed (QuestNode.AllQuestsComplete,
        // read from this save).
        public bool IsHeroComplete(out bool isHero) {
            // isHero is assigned first, so it holds the inducted flag on every return path.
            isHero = m_inducted;

            List<QuestNode> quests = QuestNode.GetQuests();
            for(int i = 0; i < quests.Count; ++i) {
                if(!IsQuestCompleted(quests[i].data))
                    return false;
            }

            // With no quests listed the hero quest counts as not complete.
            return quests.Count > 0;
        }

        public void InductHero() {
            m_inducted = true;
        }

        public void DebugAcademyComplete() {
            List<string> dungeons = GetAcademyDungeons();
            // Gives each academy dungeon at least one star; UpdateDungeonStars adds nothing where
            // a star already exists.
            for(int i = 0; i < dungeons.Count; ++i)
                UpdateDungeonStars(m_player.vocation, dungeons[i], 1);
        }

        public void DebugAlmostHero() {
            DebugAcademyComplete();

            List<QuestNode> quests = QuestNode.GetQuests();
            // Stops one short of the end, so the last quest in the list is left as it was.
            for(int i = 0; i < quests.Count - 1; ++i)
                CompleteQuest(quests[i].data);
        }

        /* Star methods */

        public int GetTotalStars() {
            return m_stars.Count;
        }

        /// <summary>
        /// Counts the entries whose location matches exactly; a dungeon with no entries gives 0.
        /// </summary>
        public int GetDungeonStars(string location) {
            int stars = 0;

            for(int i = 0; i < m_stars.Count; ++i) {
                if(m_stars[i].location == location)
                    ++stars;
            }

            return stars;
        }

        public void UpdateDungeonStars(string vocation, string location, int stars) {
            // Only raises a count. With 1 star stored and stars = 3, the loop runs for i = 1 and 2
            // and adds two entries; asking for fewer stars than are stored adds nothing.
            for(int i = GetDungeonStars(location); i < stars; ++i)
                m_stars.Add(new RegionSave(location));
        }

        /* Quest methods */

        public bool IsQuestCompleted(QuestInterface quest) {
            // Quests are matched by name against the saved keys, so two quests sharing a name
            // count as one.
            for(int i = 0; i < m_quests.Count; ++i) {
                if(m_quests[i].key == quest.name)
                    return true;
            }

            return false;
        }

        public void CompleteQuest(QuestInterface quest) {
            // The check keeps at most one QuestSave per quest name.
            if(!IsQuestCompleted(quest))
                m_quests.Add(new QuestSave(quest.name));
        }

        public void ResetQuests() {
            m_quests.Clear();
        }

        /* Mission methods */

        public void UpdateMission(MissionItem mission) {
            MissionSave save = mission.GetSave();

            if(save == null)
                return; // test missions are never saved

            // Saves are matched by the item they link back to, so an existing entry is replaced in
            // place and keeps its position; otherwise the save is appended.
            int index = FindMission(mission);
            if(index >= 0)
                m_missions[index] = save;
            else
                m_missions.Add(save);
        }

        public void RemoveMission(MissionItem mission) {
            int index = FindMission(mission);

            // Removing a mission that has no entry does nothing.
            if(index >= 0)
                m_missions.RemoveAt(index);
        }

        /* Setting methods */

        public int GetSetting(Setting setting) {
            return m_settings[(int)setting];
        }

        public void SetSetting(Setting setting, int value) {
            m_settings[(int)setting] = value;
        }

        /* Xml methods */

        public XmlElement GetXml(XmlDocument xmlDoc) {
            // Flags are written with bool.ToString, and each setting becomes an attribute named
            // after its enum member on one settings element.
            XmlElement xmlGame = xmlDoc.CreateElement("game");
            XmlHelper.SetAttribute(xmlDoc, xmlGame, "lastMap", m_lastMap);
            XmlHelper.SetAttribute(xmlDoc, xmlGame, "lastJunction", m_lastJunction);
            XmlHelper.SetAttribute(xmlDoc, xmlGame, "graduated", m_graduated.ToString());
            XmlHelper.SetAttribute(xmlDoc, xmlGame, "inducted", m_inducted.ToString());

            // Assumes m_player is set, as Create and a successful ParseXml leave it.
            xmlGame.AppendChild(m_player.GetXml(xmlDoc));

            XmlElement xmlMissions = XmlHelper.AppendElement(xmlDoc, xmlGame, "missions");
            foreach(MissionSave mission in m_missions) xmlMissions.AppendChild(mission.GetXml(xmlDoc));

            XmlElement xmlQuests = XmlHelper.AppendElement(xmlDoc, xmlGame, "quests");
            foreach(QuestSave quest in m_quests) xmlQuests.AppendChild(quest.GetXml(xmlDoc));

            XmlElement xmlStars = XmlHelper.AppendElement(xmlDoc, xmlGame, "stars");
            foreach(RegionSave star in m_stars) xmlStars.AppendChild(star.GetXml(xmlDoc));

            XmlElement xmlSettings = XmlHelper.AppendElement(xmlDoc, xmlGame, "settings");
            foreach(Setting setting in Enum.GetValues(typeof(Setting)))
                XmlHelper.SetAttribute(xmlDoc, xmlSettings, setting.ToString(), GetSetting(setting).ToString());

            return xmlGame;
        }

        public static GameSave ParseXml(XmlElement xmlGame) {
            GameSave gameSave = new GameSave();

            if(xmlGame.Name != "game") {
                Debug.LogError("GameSave name mismatch: " + xmlGame.Name + "!=game");
                return null;
            }

            // Missing map and junction attributes fall back to empty strings, matching the field
            // defaults.
            if(!XmlHelper.GetAttributeString(xmlGame, "lastMap", out gameSave.m_lastMap)) gameSave.m_lastMap = string.Empty;
            if(!XmlHelper.GetAttributeString(xmlGame, "lastJunction", out gameSave.m_lastJunction)) gameSave.m_lastJunction = string.Empty;
            XmlHelper.GetAttributeBoolean(xmlGame, "graduated", out gameSave.m_graduated);
            XmlHelper.GetAttributeBoolean(xmlGame, "inducted", out gameSave.m_inducted);

            XmlElement xmlPlayer;
            // A missing player element rejects the whole save, whereas missing lists or settings
            // only leave the defaults.
            if(!XmlHelper.GetElement(xmlGame, "player", out xmlPlayer)) {
                Debug.LogError("GameSave player missing");
                return null;
            }

            gameSave.m_player = PlayerSave.ParseXml(xmlPlayer);
            if(gameSave.m_player == null)
                return null;

            // All three lists share ParseList, so a bad entry is logged and dropped rather than
            // failing the load.
            gameSave.m_missions = ParseList(xmlGame, "missions", MissionSave.ParseXml);
            gameSave.m_quests = ParseList(xmlGame, "quests", QuestSave.ParseXml);
            gameSave.m_stars = ParseList(xmlGame, "stars", RegionSave.ParseXml);

            XmlElement xmlSettings;
            // Without a settings element every setting keeps its default of 0.
            if(XmlHelper.GetElement(xmlGame, "settings", out xmlSettings)) {
                foreach(Setting setting in Enum.GetValues(typeof(Setting)))
                    XmlHelper.GetAttributeInt(xmlSettings, setting.ToString(), out gameSave.m_settings[(int)setting]);
            }

            return gameSave;
        }

        /* Utility methods */

        private static List<T> ParseList<T>(XmlElement xmlGame, string name, Func<XmlElement, T> parse) where T : class {
            // Returns an empty list, never null, when the named element is absent.
            List<T> list = new List<T>();

            XmlElement xmlList;
            if(!XmlHelper.GetElement(xmlGame, name, out xmlList))
                return list;

            foreach(XmlNode node in xmlList.ChildNodes) {
                // Child nodes that are not elements, and entries the parser turns into null, are
                // logged with their XML and skipped.
                T item = (node is XmlElement) ? parse(node as XmlElement) : null;

                if(item != null)
                    list.Add(item);
                else
                    Debug.LogError("GameSave " + name + " entry invalid: " + node.OuterXml);
            }

            return list;
        }

        private static List<string> GetAcademyDungeons() {
            List<string> dungeons = new List<string>();

            // The academy is the region of the first arena: only dungeon-kind arenas sharing
            // arenas[0].region are kept, in list order. With no arenas the loop body never runs,
            // so arenas[0] is not read.
            List<ArenaInterface> arenas = RegionData.GetArenas();
            for(int i = 0; i < arenas.Count; ++i) {
                if(arenas[i].region == arenas[0].region && arenas[i].kind == RegionData.Kind.DUNGEON)
                    dungeons.Add(arenas[i].name);
            }

            return dungeons;
        }

        private int FindMission(MissionItem mission) {
            for(int i = 0; i < m_missions.Count; ++i) {
                // Returns the index of the first save whose linkedItem equals the mission, or -1
                // when there is none.
                if(m_missions[i].linkedItem == mission)
                    return i;
            }

            return -1;
        }
    }
}
