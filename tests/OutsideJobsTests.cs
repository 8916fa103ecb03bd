// Jobs 4-7 and 19-25 of the plan, outside the dungeon: each run through the host from the start.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

public class OutsideJobsTests
{
    /// <summary>
    /// Reopens the hero already saved in slot 0: skip the intro, pick the slot, then take the
    /// second option. A later run on the same folder starts here.
    /// </summary>
    private static readonly string[] Continue = { "ButtonSkip", "OnSlotButton 0", "ButtonOptionTwo" };

    [Fact]
    public void MapShowsTheHeroWalksToADungeonAndTravelsAndWarnsOfFewPotions()
    {
        // Runs the host with UNITY_DEBUG_BUILD set to 1; the Debug tab steps in this file are only
        // used with it on.
        Play play = new Play { debugBuild = true };
        // graduated (so the Crypt and the gate are open), encounters off (so the walk ends where it was sent)
        string[] first = play.Run(Lines(NewHero, "Settings.OnTabButton", "Debug.OnTabButton", "m_encounterToggle.OnToggleChange true", "ButtonGraduate",
            "ButtonExit", "Graduation.ButtonOptionOne", "look", "ButtonShowLegend", "look", "ButtonCloseLegend", "DungeonView.OnButton@2", "wait 2", "look")).Split("> look");
        // Run appends the standard error log after standard output, so the final piece after the
        // split holds the whole log, and checking only that piece covers every error of the run.
        Play.NoError(first[3]);
        // Piece 1 is the first look, before the legend opens; piece 2 comes after
        // ButtonShowLegend; piece 3 comes after the walk.
        Assert.Contains("m_playerDetails: Lvl:0 Human Fighter", first[1]);
        Assert.Contains("m_regionName: Academy", first[1]);
        Assert.Contains("m_starCount: 2/135", first[1]);
        Assert.DoesNotContain("Gate: travel to another region", first[1]);
        Assert.Contains("Map/Legend: Dungeon: stars earned", first[2]);
        Assert.Contains("scene Game", first[3]); // from the Cellar through the Lane to the Crypt
        // The save records the dungeon where the walk ended.
        Assert.Contains("lastJunction=\"Crypt\"", play.File("save_0.txt"));

        // A second host run on the same folder, reading the save that the first run wrote.
        string[] second = play.Run(Lines(Continue, "NavigateView.OnButton", "wait 2", "look",
            "Settings.OnTabButton", "Player.OnTabButton", "m_potionSlider.OnSliderChange 12", "ButtonExit", "look", "ButtonOptionOne", "look")).Split("> look");
        Play.NoError(second[3]);
        Assert.Contains("m_regionName: Strats", second[1]);
        Assert.Contains("Strats(Clone)/Den/DungeonView(Clone)", second[1]);
        // The potion slider was set to 12, so leaving the settings brings up the warning about
        // potions.
        Assert.Contains("m_headingText: Warning!", second[2]);
        Assert.Contains("You have exceeded your minimum potion limit.", second[2]);
        // The first option on that warning opens the store.
        Assert.Contains("scene Store", second[3]);
        // Going through the gate saves both the new region and the junction it arrived at.
        Assert.Contains("lastMap=\"Strats\" lastJunction=\"Gate\"", play.File("save_0.txt"));
    }

    [Fact]
    public void QuestsTabListsStatesAndRewards()
    {
        Play play = new Play { debugBuild = true };
        // Item 2 is the second quest, whose reward shows at the second look; after the almost-hero
        // debug step and graduation, the list is looked at again.
        string[] looks = play.Run(Lines(NewHero, "Quests.OnTabButton", "look", "QuestItem(Clone).OnItemButton@2", "look",
            "Settings.OnTabButton", "Debug.OnTabButton", "ButtonAlmostHero", "ButtonExit", "Graduation.ButtonOptionOne", "Quests.OnTabButton", "look")).Split("> look");
        // Only the last piece is checked, and it holds the whole log, as Run appends it there.
        Play.NoError(looks[3]);
        Assert.Contains("m_name: The Grey Menace", looks[1]);
        Assert.Contains("m_state: AVAILABLE", looks[1]);
        Assert.Contains("m_state: PENDING", looks[1]);
        Assert.Contains("m_plunderName: Rat Slayer", looks[1]);
        Assert.Contains("m_experience: EXP 500", looks[1]);
        Assert.Contains("m_plunderName: Strats Gem", looks[2]);
        Assert.Contains("m_experience: EXP 800", looks[2]);
        Assert.Contains("m_state: COMPLETE", looks[3]); // the first quest done: the second is open
        // With the first quest complete, no quest stays pending.
        Assert.DoesNotContain("PENDING", looks[3]);
    }

    [Fact]
    public void MissionsTabTakesFourAtMostDropsOneAndSaysWhenNoneIsLeft()
    {
        Play play = new Play { debugBuild = true };
        string[] looks = play.Run(Lines(NewHero, "Settings.OnTabButton", "Debug.OnTabButton", "m_encounterToggle.OnToggleChange true", "ButtonGraduate",
            "ButtonExit", "Graduation.ButtonOptionOne", "Missions.OnTabButton", "look", "OnNewButton", "OnNewButton", "OnNewButton", "OnNewButton", "look",
            "MissionItem(Clone).OnItemButton@2", "OnDropButton", "look",
            "Map.OnTabButton", "NavigateView.OnButton", "wait 2", "Missions.OnTabButton", "OnNewButton", "OnNewButton", "OnNewButton", "look")).Split("> look");
        // Only exceptions are ruled out here, because this run is expected to log exactly one
        // error.
        Assert.DoesNotContain("[Exception]", looks[4]);
        // No mission is taken yet, so there is nothing to drop.
        Assert.Contains("button Map/Missions/m_dropButton (disabled)", looks[1]);
        // Four presses give four missions, and then the new button is disabled.
        Assert.Equal(4, Count(looks[2], "MissionItem(Clone)/m_index:"));
        Assert.Contains("button Map/Missions/m_newButton (disabled)", looks[2]);
        Assert.Equal(4, Count(looks[2], "View(Clone)/m_missionIndex:")); // each marked on the map
        // Dropping the second mission leaves three.
        Assert.Equal(3, Count(looks[3], "MissionItem(Clone)/m_index:"));
        // The button name followed straight by a line break means no "(disabled)" suffix: with
        // three missions a new one can be taken again.
        Assert.Contains("button Map/Missions/m_newButton\n", looks[3]);
        // the Strats have two arenas: a third mission is refused, and the code logs why
        Assert.Contains("m_headingText: No New Mission", looks[4]);
        Assert.Contains("No further missions can be found in Strats", looks[4]);
        // The only error in the run is the one logged for the refused mission.
        Assert.Equal(1, Count(looks[4], "[Error]"));
        Assert.Contains("[Error] Mission arenas list empty", looks[4]);
        // The three missions kept from the academy plus the two found in Strats make 5; the
        // trailing space keeps "<missions" from being counted.
        Assert.Equal(5, Count(play.File("save_0.txt"), "<mission "));
    }

    [Fact]
    public void StoreRepairsSellsBuysEquipsAndHoldsTheHeroWithTooManyWeapons()
    {
        Play play = new Play();
        // The first run only creates the hero and the save that is edited below.
        Play.NoError(play.Run(Lines(NewHero)));
        // the pack as after some dungeons: every weapon (the Bandit Blade a monster's drop), sword and buckler worn
        string save = play.File("save_0.txt").Replace("variant=\"Buckler\" degrade=\"0\"", "variant=\"Buckler\" degrade=\"10\"");
        // This is the sword's element exactly as the save writes it, so the Replace calls match
        // it.
        string sword = "<plunder type=\"Primary\" variant=\"Sword\" degrade=\"0\" uses=\"0\" gold=\"0\" ruby=\"0\" />";
        // Eight more weapons are made from the sword's element by swapping only the variant name,
        // each with zero degrade.
        string looted = string.Concat(new[] { "Dagger", "Staff", "Mace", "Axe", "KeenSword", "Greatsword", "FlameAxe", "BanditBlade" }
            .Select(v => sword.Replace("Sword\" degrade", v + "\" degrade")));
        // The worn sword becomes degrade 10, and the eight weapons are written right after it.
        File.WriteAllText(Path.Combine(play.folder, "save_0.txt"), save.Replace(sword, sword.Replace("\"0\" uses", "\"10\" uses") + looted));

        // the map warns when it opens with no prompt on it: back from the settings, once the services prompt is dismissed
        string[] looks = play.Run(Lines(Continue, "Settings.OnTabButton", "ButtonExit", "look", "ButtonOptionOne",
            "SlotList(Clone).OnListButton@2", "SlotItem(Clone).OnActionButton@2", "ButtonOptionOne", "SlotItem(Clone).OnActionButton@1", "ButtonOptionOne",
            "ButtonExit", "look", "ButtonOptionOne",
            "SlotList(Clone).OnListButton@6", "SlotItem(Clone).OnActionButton@9", "ButtonOptionOne",
            "SlotList(Clone).OnListButton@4", "SlotItem(Clone).OnActionButton@2", "ButtonOptionOne", "SlotItem(Clone).OnItemButton@2", "ButtonEquip",
            "SlotList(Clone).OnListButton@1", "SlotItem(Clone).OnActionButton@3", "ButtonOptionOne", "SlotList(Clone).OnListButton@4", "look",
            "SlotList(Clone).OnListButton@3", "SlotItem(Clone).OnActionButton@1", "ButtonOptionOne", "ButtonExit", "look")).Split("> look");
        Play.NoError(looks[4]);
        // The map shows the warning as soon as the settings close.
        Assert.Contains("m_headingText: Too Many Items!", looks[1]);
        Assert.Contains("You must sell extras at the store.", looks[1]);
        Assert.Contains("m_exitButton (disabled)", looks[1]);
        Assert.Contains("You must sell extras before exiting the store.", looks[2]);
        // The sword repair is followed by a repair of all, which takes in the buckler.
        Assert.Contains("m_goldDisplay: 88", looks[2]); // 100 less 2 for the sword, then 10 for all (the buckler)
        // +25 for the blade, -25 for a hood, -50 for five potions; an iron helm now costs more than is left
        Assert.Contains("m_potionDisplay: 10", looks[3]);
        // 88 + 25 − 25 − 50 = 38.
        Assert.Contains("m_goldDisplay: 38", looks[3]);
        // "." does not cross a line break, so "Cost 80" has to be the line just before the Iron
        // Helm's name; 80 is more than the 38 left.
        Assert.Matches("m_actionLabelText: Cost 80\n.*m_displayName: Iron Helm", looks[3]);
        Assert.DoesNotMatch("m_actionButtonText: .*\n.*m_actionLabelText", looks[3]); // a label row shows no button text
        // Once the extras are sold, the store can be left for the map.
        Assert.Contains("scene Map", looks[4]);
        string after = play.File("save_0.txt");
        // Both worn items, the sword and the buckler, were repaired.
        Assert.DoesNotContain("degrade=\"10\"", after);
        Assert.DoesNotContain("Dagger", after); // sold with all that was not equipped
        // "(.|\n)*" spans lines: the Hood entry comes before the <readied> element in the file.
        Assert.Matches("variant=\"Hood\"(.|\n)*<readied>", after);
        Assert.DoesNotContain("variant=\"Cap\"", after);
        Assert.Contains("uses=\"10\"", after);
    }

    [Fact]
    public void SettingsKeepVolumesWarningsAutoSellAndDebugChanges()
    {
        Play play = new Play { debugBuild = true };
        string[] looks = play.Run(Lines(NewHero, "Settings.OnTabButton", "m_musicSlider.OnSliderChange 0.3", "m_soundSlider.OnSliderChange 0.5",
            "Player.OnTabButton", "m_potionSlider.OnSliderChange 3", "m_repairSlider.OnSliderChange 4",
            "m_sellCommonToggle.OnToggleChange true", "m_sellPlus2Toggle.OnToggleChange true", "look",
            "Debug.OnTabButton", "ButtonGoldPlus", "ButtonGoldPlus", "ButtonGoldMinus", "ButtonExperiencePlus", "m_encounterToggle.OnToggleChange true", "look",
            "ButtonGraduate", "ButtonExit", "look", "Graduation.ButtonOptionOne", "ButtonExit", "Settings.OnTabButton", "Debug.OnTabButton", "ButtonAlmostHero", "ButtonResetQuests", "ButtonExit")).Split("> look");
        Play.NoError(looks[3]);
        // A repair slider value of 4 shows as 20%, and the save stores it as WARN_REPAIR="20".
        Assert.Contains("m_potionSlider/m_value: 3", looks[1]);
        Assert.Contains("m_repairSlider/m_value: 20%", looks[1]);
        // The new hero's 100 gold, with two plus presses and one minus, nets one step: 100 + 1,000
        // = 1,100.
        Assert.Contains("m_goldText: 1,100", looks[2]);
        Assert.Contains("m_experienceText: 1,000", looks[2]);
        Assert.Contains("m_starCount: 2/135", looks[3]); // graduated: a star in each academy dungeon
        string save = play.File("save_0.txt");
        // Each toggle and slider set above lands as its own attribute; the settings left untouched
        // stay 0.
        Assert.Contains("<settings DIFFICULTY=\"0\" SELL_COMMON=\"1\" SELL_SPELLS=\"0\" SELL_PLUS1=\"0\" SELL_PLUS2=\"1\" WARN_POTIONS=\"3\" WARN_REPAIR=\"20\" />", save);
        Assert.Contains("gold=\"1100\"", save);
        Assert.Contains("experience=\"1000\"", save);
        Assert.Contains("<quests />", save); // the almost-hero's quests, reset
        Assert.Equal(2, Count(save, "<region location="));
        // Volumes and the encounter toggle go to the preferences file, not to the save.
        string prefs = play.File("PlayerPrefs.txt");
        Assert.Contains("VolumeMusic=0.3", prefs);
        Assert.Contains("VolumeSound=0.5", prefs);
        Assert.Contains("EncounterDisable=1", prefs);
    }

    [Fact]
    public void MonsterFolioLabelsSeenCommonAndRareShowsDetailsAndShares()
    {
        Play play = new Play();
        // The folder is made first so that this folio is in place when the host starts.
        Directory.CreateDirectory(play.folder);
        File.WriteAllText(Path.Combine(play.folder, "folio.txt"),
            "<folio experience=\"0\" clears=\"0\"><plunders /><monsters><monster key=\"RodentData:GiantRat\"><vocations /></monster></monsters></folio>");
        string output = play.Run("ButtonSkip", "ButtonMonsters", "look", "MonsterItem(Clone).OnItemButton@4", "look",
            "MonsterItem(Clone).OnItemButton@7", "look", "ShareMonster", "wait 0.5", "ButtonExit", "look");
        Play.NoError(output);
        string[] looks = output.Split("> look");
        Assert.Contains("m_headingText: Monster Encounter Folio", looks[1]);
        // Only the Giant Rat is in the folio, so exactly one monster is labelled as seen; 1 + 5 +
        // 4 = 10 entries.
        Assert.Equal(1, Count(looks[1], ">Seen<"));
        Assert.Equal(5, Count(looks[1], ">Common<"));
        Assert.Equal(4, Count(looks[1], ">Rare<"));
        // Item 4 is the Giant Rat, with no victories or defeats recorded.
        Assert.Contains("m_detailText: <b>Giant Rat</b> / Victories: 0 / Defeats: 0", looks[2]);
        Assert.Contains("m_detailText: <b>Old Grey</b>", looks[3]);
        // Sharing is logged rather than sent anywhere.
        Assert.Contains("[Share] Dungeoneers Academy:", output);
        Assert.Contains("scene Title", looks[4]);
    }

    [Fact]
    public void PlunderFolioListsEachCategoryWithItsOriginAndDetails()
    {
        // A fresh folder with no save or folio: the plunder folio lists every item by category.
        string[] looks = new Play().Run("ButtonSkip", "ButtonPlunders", "look", "SlotItem(Clone).OnItemButton@3", "look",
            "SlotList(Clone).OnListButton@2", "look", "SlotList(Clone).OnListButton@3", "look", "ButtonExit", "look").Split("> look");
        Play.NoError(looks[5]);
        // Six category lists are shown; the first item's details are already open at the first
        // look.
        Assert.Equal(6, Count(looks[1], "SlotList(Clone)/m_label:"));
        Assert.Contains("m_detailText: <b>Leather Cap</b>", looks[1]);
        Assert.Contains(">Quest Reward<", looks[1]);
        Assert.Contains(">Mission Reward<", looks[1]);
        // Item 3 is the Iron Helm; its value, 80, is the same price the store asks for it.
        Assert.Contains("m_detailText: <b>Iron Helm</b> / Value: 80", looks[2]);
        Assert.Contains(">Custom Drop<", looks[3]);
        Assert.Contains(">Monster Only<", looks[4]);
        Assert.Contains(">Common / </color><color=#FFEB04FF>G:50<", looks[4]);
        Assert.Contains("scene Title", looks[5]);
    }

    [Fact]
    public void CreditsOpenTheirLinksAndLeave()
    {
        // Each link button logs an [OpenURL] line with its address, and the host stays on the
        // credits until exit.
        string output = new Play().Run("ButtonSkip", "ButtonCredits", "look", "LinkNovaWing", "LinkMiLandGrab", "LinkRenvaLor", "ButtonExit", "look");
        Play.NoError(output);
        Assert.Contains("scene Credits", output);
        Assert.Contains("[OpenURL] http://www.studio.example/nova-wing", output);
        Assert.Contains("[OpenURL] https://play.google.com/store/apps/details?id=com.renvalorgames.hopper", output);
        Assert.Contains("[OpenURL] http://studio.example", output);
        // Piece 2 follows the look after ButtonExit.
        Assert.Contains("scene Title", output.Split("> look")[2]);
    }

    [Fact]
    public void SlotsFolioAndPreferencesAreWrittenAndReadBackByTheNextRun()
    {
        Play play = new Play();
        // The first run makes a hero in slot 0, leaves, makes a second hero in slot 2, buys a
        // hood, sets the music volume and leaves a road.
        Play.NoError(play.Run(Lines(NewHero, "ButtonExit", "OnSlotButton 2", "OnNameUpdate Tove", "ButtonCreate",
            "Store.OnTabButton", "SlotList(Clone).OnListButton@4", "SlotItem(Clone).OnActionButton@2", "ButtonOptionOne", "ButtonExit",
            "Settings.OnTabButton", "m_musicSlider.OnSliderChange 0.3", "ButtonExit",
            "RoadView.OnButton", "wait 2", "GameScene.ButtonExit", "ButtonOptionOne"))); // the folio is written on leaving a dungeon or road
        // Leaving the road wrote the hood into the folio.
        Assert.Contains("HelmetData:Hood", play.File("folio.txt"));

        // The second run reads back the slots, the folio and the preferences from the first run,
        // then changes only the interface volume.
        string[] looks = play.Run("ButtonSkip", "look", "ButtonPlunders", "look", "ButtonExit",
            "OnSlotButton 0", "ButtonOptionTwo", "Settings.OnTabButton", "m_uiSlider.OnSliderChange 0.5", "ButtonExit").Split("> look");
        Play.NoError(looks[2]);
        // Slot 1 was never used, so it reads as empty.
        Assert.Contains("Slot0: Mira Lvl:0", looks[1]);
        Assert.Contains("Slot1: Empty", looks[1]);
        Assert.Contains("Slot2: Tove Lvl:0", looks[1]);
        // The hood shows as owned at 25 gold, the price paid for it in the store.
        Assert.Matches(">Owned / </color><color=#FFEB04FF>G:25</color>\n.*m_displayName: Hood", looks[2]);
        Assert.Contains("variant=\"Hood\"", play.File("save_2.txt"));
        string prefs = play.File("PlayerPrefs.txt");
        Assert.Contains("VolumeMusic=0.3", prefs); // read back, kept when the next run saves
        Assert.Contains("VolumeUi=0.5", prefs);
    }

    [Fact]
    public void GameServicesPromptRetriesUntilDismissed()
    {
        string[] looks = new Play().Run("ButtonSkip", "OnSlotButton 0", "OnNameUpdate Mira", "ButtonCreate", "look", "ButtonOptionOne", "wait 1", "look",
            "ButtonOptionOne", "Settings.OnTabButton", "ButtonExit", "look", "ButtonOptionTwo", "Settings.OnTabButton", "ButtonExit", "look").Split("> look");
        // Creating a hero brings up the services prompt; its first option tries to connect.
        Assert.Contains("m_headingText: Disconnected!", looks[1]);
        Assert.Contains("m_optionOneText: Connect", looks[1]);
        Assert.Contains("m_headingText: Connect failed!", looks[2]); // the stand-in never signs in
        // Back on the map from the settings, the prompt is shown again until it is dismissed.
        Assert.Contains("m_headingText: Disconnected!", looks[3]);
        // The second option dismisses it, and it does not come back after another visit to the
        // settings.
        Assert.DoesNotContain("Disconnected!", looks[4]);
        Assert.DoesNotContain("[Exception]", looks[4]);
        // The one error in the run is the failed connect.
        Assert.Equal(1, Count(looks[4], "[Error]"));
        Assert.Contains("[Error] Services Connect failed", looks[4]);
    }
}
