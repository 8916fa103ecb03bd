/*
 * Builds GameSave objects in memory, writes each one with its own GetXml to save_N.txt under a
 * fresh temporary persistentDataPath, and reads the slots back through a new Master's
 * LoadGameSaves. The constructor points UNITY_PERSISTENT_DATA_PATH at that folder; Dispose runs
 * the collected undo actions, restores the previous value and deletes the folder. m_undo gathers
 * every cleanup a test causes: destroying Master objects and removing entries the helpers add to
 * the static registries of arenas and mission templates. Because of it, a bounty registered in one
 * test does not collide with the same key in the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;
using Xunit;
using static Fields;

namespace Dungeon.Tests
{
    // The save slots as Master keeps them: save_N.txt under persistentDataPath, read by LoadGameSaves.
    public class SaveTests : IDisposable
    {
        private readonly string m_path = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept so that Dispose can put back whatever value the variable had before this test.
        /// </summary>
        private readonly string m_oldPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        private readonly List<Action> m_undo = new List<Action>();

        public SaveTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_path);
        }

        public void Dispose()
        {
            foreach (Action undo in m_undo)
                undo();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_oldPath);
            // The folder exists only when a test wrote a file, so it is checked before being
            // deleted.
            if (Directory.Exists(m_path))
                Directory.Delete(m_path, true);
        }

        [Fact]
        public void SaveReadsBackAsWritten()
        {
            QuestBoss quest = Make<QuestBoss>("SaveTestQuest");
            GameSave save = NewSave();
            save.lastMap = "Academy";
            save.lastJunction = "Gate";
            save.SetSetting(GameSave.Setting.DIFFICULTY, 2);
            save.SetSetting(GameSave.Setting.WARN_REPAIR, 25);
            save.UpdateDungeonStars("Fighter", "Cellar", 2);
            save.CompleteQuest(quest);
            save.HandOutDiploma();
            save.UpdateMission(Bounty(1));
            // Written the same way Master is expected to read it, as a document whose root is the
            // save's own XML.
            Write(0, save);

            GameSave loaded = LoadSlots().GetGameSave(0);

            // A round trip: the XML of the reloaded save has to match the XML of the save that was
            // written, attribute for attribute.
            Assert.Equal(Xml(save), Xml(loaded));
            // The plunders come back in the order they were saved.
            Assert.Equal(new[] { "Cap", "Purse" }, loaded.player.plunders.ConvertAll(p => p.variant));
            Assert.Equal("Fire", loaded.player.readied[0].plunder.variant);
            Assert.Single(loaded.missions);
            // HandOutDiploma marks the save as graduated; inducted stays false.
            Assert.True(loaded.IsQuestCompleted(quest) && loaded.graduated && !loaded.inducted);
            Assert.Equal(2, loaded.GetDungeonStars("Cellar"));
            Assert.Equal(25, loaded.GetSetting(GameSave.Setting.WARN_REPAIR));
            Assert.Equal("Gate", loaded.lastJunction);
        }

        [Fact]
        public void StarsKeepTheBest()
        {
            GameSave save = NewSave();
            // A lower result does not replace a higher one: Cellar keeps 2, Crypt has 3 and the
            // total is 2 + 3 = 5, while Tower, never played, counts as 0.
            save.UpdateDungeonStars("Fighter", "Cellar", 2);
            save.UpdateDungeonStars("Fighter", "Cellar", 1);
            save.UpdateDungeonStars("Fighter", "Crypt", 3);

            Assert.Equal(2, save.GetDungeonStars("Cellar"));
            Assert.Equal(0, save.GetDungeonStars("Tower"));
            Assert.Equal(5, save.GetTotalStars());
        }

        [Fact]
        public void BountyMissionReloadsItsEncounter()
        {
            GameSave save = NewSave();
            MissionBountyItem bounty = Bounty(1);
            save.UpdateMission(bounty);
            // Updating the same bounty twice leaves a single mission entry that holds its latest
            // trophy count, 2.
            bounty.UpdateTrophies(2);
            save.UpdateMission(bounty);
            Assert.Equal(2, Assert.Single(save.missions).trophies);
            Write(0, save);

            MissionSave reloaded = LoadSlots().GetGameSave(0).missions[0];
            // Rebuilds the mission through its template from the reloaded record; this needs the
            // template and arena registered by Bounty.
            MissionBountyItem item = (MissionBountyItem)reloaded.template.Load(0, reloaded);

            // Encounter index 1 picks the second of the levels 3, 5 and 7, so the item's level is
            // 5.
            Assert.Equal(1, item.encounter);
            Assert.Equal(5, item.level);
            save.RemoveMission(bounty);
            Assert.Empty(save.missions);
        }

        [Fact]
        public void CorruptFileLoadsAsEmptySlotWithErrorLogged()
        {
            // One file is cut off in the middle of an attribute and one has no player; both slots
            // have to load as empty.
            File.WriteAllText(SlotPath(2), "<game lastMap=\"Academy\"><player name=");
            File.WriteAllText(SlotPath(3), "<game><stars/></game>");
            // Taking the count first limits the checks to errors logged during this load.
            int errors = Debug.errors.Count;

            Master master = LoadSlots();

            Assert.Null(master.GetGameSave(2));
            Assert.Null(master.GetGameSave(3));
            Assert.Contains("Deserialize save failed", Debug.errors.GetRange(errors, Debug.errors.Count - errors));
            // At least three errors are logged across the two broken files.
            Assert.True(Debug.errors.Count - errors >= 3);
        }

        private static GameSave NewSave()
        {
            GameSave save = new GameSave();
            save.player = new PlayerSave {
                playerName = "Mira", lineage = "Human", sex = "FEMALE", vocation = "Fighter", experience = 2500,
                plunders = new List<PlunderSave> {
                    new PlunderSave { type = "Helmet", variant = "Cap", degrade = 3 },
                    new PlunderSave { type = "Treasure", variant = "Purse", gold = 120, ruby = 2 } },
                readied = new List<ReadySave> {
                    new ReadySave { autoUse = true, plunder = new PlunderSave { type = "Scroll", variant = "Fire", uses = 4 } },
                    new ReadySave() } };
            return save;
        }

        // A bounty in a dungeon whose encounters are of levels 3, 5 and 7, both known by name as after Master's start.
        private MissionBountyItem Bounty(int encounter)
        {
            ArenaInterface arena = Make<DungeonData>("SaveTestCellar");
            MissionBounty template = Make<MissionBounty>("SaveTestHunt",
                "m_data", Set(new MissionData(), "m_title", "Hunt <breeds>"),
                "m_species", Make<SlimeSpecies>("SaveTestSlime", "m_base", Set(new SpeciesData(), "m_display", "Slime")),
                "m_encounters", new List<EncounterData> {
                    Make<EncounterData>("E3", "m_level", 3), Make<EncounterData>("E5", "m_level", 5), Make<EncounterData>("E7", "m_level", 7) });
            // Makes the arena and template findable by key and by name, the way a reloaded mission
            // looks them up.
            Register(typeof(RegionData), "s_arenasByKey", arena.key, arena);
            Register(typeof(MissionList), "s_templatesByName", template.name, template);
            return new MissionBountyItem(0, template, encounter, arena, 6);
        }

        private string SlotPath(int slot)
        {
            // Built with "/" on Application.persistentDataPath, which the constructor redirects to
            // the temporary folder.
            return Application.persistentDataPath + "/save_" + slot + ".txt";
        }

        private void Write(int slot, GameSave save)
        {
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(save.GetXml(xml));
            xml.Save(SlotPath(slot));
        }

        private Master LoadSlots()
        {
            GameObject gameObject = new GameObject("Master");
            m_undo.Add(() => UnityEngine.Object.DestroyImmediate(gameObject));
            Master master = gameObject.AddComponent<Master>();
            master.LoadGameSaves();
            return master;
        }

        private static string Xml(GameSave save)
        {
            XmlDocument xml = new XmlDocument();
            return save.GetXml(xml).OuterXml;
        }

        /// <summary>
        /// Adds the entry to a private static dictionary and queues its removal; without that
        /// removal, a later Add with the same key would throw.
        /// </summary>
        private void Register(Type owner, string field, string key, object value)
        {
            IDictionary registry = (IDictionary)owner.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            registry.Add(key, value);
            m_undo.Add(() => registry.Remove(key));
        }
    }
}
