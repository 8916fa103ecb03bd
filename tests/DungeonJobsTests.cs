// Jobs 8-18 of the plan, in the dungeon: each run through the host from the start. A dungeon is drawn at random (its
// line blocks, monsters and loot), so these runs read what the host prints after each line and play on from it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static Play;

public class DungeonJobsTests
{
    // graduated (both academy dungeons open, no potions given any more), encounters on the way off
    private static readonly string[] Graduate = { "Settings.OnTabButton", "Debug.OnTabButton", "m_encounterToggle.OnToggleChange true",
        "ButtonGraduate", "ButtonExit", "Graduation.ButtonOptionOne" };
    /// <summary>
    /// Leaves the dungeon through the exit popup's first option without finishing it.
    /// </summary>
    private static readonly string[] Abandon = { "GameScene.ButtonExit", "Ok.ButtonOptionOne" };

    // A new hero with this choice made on the character screen.
    private static string[] Hero(string choice, params string[] more)
    {
        // Puts the choice third: NewHero[0], NewHero[1], the choice, the rest of NewHero, then
        // more.
        return NewHero.Take(2).Concat(new[] { choice }).Concat(NewHero.Skip(2)).Concat(more).ToArray();
    }

    private static int Number(string look, string text)
    {
        // Reads the digits right after the text, e.g. "m_heartText: 31/121" with "m_heartText: "
        // gives 31. With no match the group is empty and int.Parse throws a FormatException.
        return int.Parse(Regex.Match(look, Regex.Escape(text) + "([0-9]+)").Groups[1].Value);
    }

    [Fact]
    public void EnteringBuildsTheDungeonAroundTheHeroAndARoadLoadsItsMap()
    {
        using (Session run = new Session(true))
        {
            run.Do(Lines(NewHero, Graduate));
            string cellar = run.Do("DungeonView.OnButton", "look");
            Assert.Contains("scene Game", cellar);
            Assert.Contains("lastJunction=\"Cellar\"", run.play.File("save_0.txt"));
            Assert.Contains("m_heartText: 121/121", cellar);
            Assert.Contains("m_goldText: 100", cellar);
            Assert.Contains("Ready1/m_text: t8", cellar); // the vocation's readied Cleave
            // Each new entry abandons the current dungeon first, so every entry starts from the
            // map.
            Assert.Contains("scene Game", run.Do(Lines(Abandon, "RoadView.OnButton", "wait 2", "look")));
            Assert.Contains("lastJunction=\"Lane\"", run.play.File("save_0.txt"));
            Assert.Contains("scene Game", run.Do(Lines(Abandon, "DungeonView.OnButton@2", "wait 2", "look")));
            Assert.Contains("lastJunction=\"Crypt\"", run.play.File("save_0.txt"));
            string log = run.End();
            Play.NoError(log);
            Assert.Equal(2, Count(log, "Dungeon experience total(")); // a horde in each dungeon; the road has its encounter
        }
    }

    [Fact]
    public void JoystickWalksWallsStopTheHeroAndHisSightAndTheSightFollowsHim()
    {
        string[] looks = new Play().Run(Lines(NewHero, "DungeonView.OnButton", "look",
            "joystick UR 3", "joystick U 3", "look", // into the start block's top right corner: walls all round
            "joystick L 0.7", "joystick U 1", "look")).Split("> look"); // along the top wall to the gap and through it
        // The last segment holds everything printed after the final look.
        Play.NoError(looks[3]);
        Assert.DoesNotContain("m_targetName", looks[1]);
        Assert.DoesNotContain("m_targetName", looks[2]);
        Assert.Contains("m_targetName", looks[3]); // monsters of the next block in sight
    }

    [Theory]
    [InlineData(1, "Dagger", "Bow")]
    [InlineData(2, "Staff", "Wand")]
    public void EachWeaponStrikesAMonsterThatStrikesBackAndAKillPays(int vocation, string primary, string offHand)
    {
        using (Session run = new Session())
        {
            run.Do(Hero("Vocations.SetSelectedIndex " + vocation, "DungeonView.OnButton"));
            run.Explore(look => look.Contains("m_targetName"));
            // The loop condition does all the work: up to 30 rounds of strikes until a drop is in
            // sight.
            for (int i = 0; i < 30 && !run.Do("press Secondary 0.3", "press Primary 0.3", "press Action 1", "look").Contains("m_plunderName"); i++)
            {
            }
            string summary = run.Do("ButtonShowSummary", "look", "m_headingModel.ButtonExit");
            Assert.InRange(Number(summary, "m_experience: Experience: "), 1, 1000); // a kill's experience
            run.Do(Abandon); // the folio is written on leaving
            string log = run.End();
            Play.NoError(log);
            Assert.Contains("Player assault animation empty: " + primary, log); // each hit resolved at once: no clip to play
            Assert.Contains("Player assault animation empty: " + offHand, log);
            Assert.Matches("\\) assault animation empty", log); // a monster's
            Assert.Contains("<monster key=", run.play.File("folio.txt"));
        }
    }

    [Fact]
    public void StepOnTheExitShowsTheResultThenTheMapAndARoadLeadsBackToTheMap()
    {
        using (Session run = new Session())
        {
            run.Do(Lines(NewHero, "DungeonView.OnButton"));
            string result = run.Explore(look => false);
            Assert.Contains("scene Result", result);
            // The second call searches past "killed/", so "m_monsterCount: 7/9" gives killed 7 and
            // total 9. The percent uses integer division, 700 / 9 = 77. A total of 0 would throw.
            int killed = Number(result, "m_monsterCount: "), total = Number(result, "m_monsterCount: " + killed + "/");
            Assert.Contains("m_monsterPercent: " + killed * 100 / total + "%", result);
            Assert.Contains(killed == total ? "You earned your first star!" : "No new star this time.", result);
            Assert.Contains("m_starCount: " + (killed == total ? 1 : 0) + "/", run.Do("ButtonDone", "look"));
            Assert.Contains("clears=\"" + (killed == total ? 1 : 0) + "\"", run.play.File("folio.txt"));
            Assert.Contains("lastJunction=\"Cellar\"", run.play.File("save_0.txt"));

            run.Do("RoadView.OnButton", "wait 2");
            Assert.Contains("scene Map", run.Explore(look => false));
            Play.NoError(run.End());
        }
    }

    [Fact]
    public void QuickButtonsUseAnAssaultAnAspectABoostAndAScrollAndAutoUseFollowsItsCheck()
    {
        using (Session run = new Session(true))
        {
            // a wizard of level 4 (30000 experience): Flame, Ward and Frost Staff are known
            run.Do(Hero("Vocations.SetSelectedIndex 2", "Settings.OnTabButton", "Debug.OnTabButton"));
            run.Do(Enumerable.Repeat("ButtonExperiencePlus", 30).ToArray());
            run.Do("ButtonExit", "DungeonView.OnButton", "ButtonShowSummary", "Ready.OnTabButton",
                "Slot3.OnButton", "OnButton@3", "ButtonChoiceAccepted", "Slot4.OnButton", "OnButton@4", "ButtonChoiceAccepted",
                "Check1.OnValueChanged true", "m_headingModel.ButtonExit");
            // This Do has only one press, so [1] is the press's output followed by the second
            // look.
            string ward = run.Do("look", "press Ready3", "look").Split("> press")[1];
            Assert.Contains("Ready3/m_text: t30", ward);
            Assert.Contains("Ready4/m_text: t20", ward);
            Assert.Contains("Hud/Ongoing1/m_text: <color=", ward); // the ward's traits on the hero
            run.Explore(look => look.Contains("m_targetName"));
            string look = "";
            // Up to 20 tries until the fire scroll drops from three uses to two.
            for (int i = 0; i < 20 && !look.Contains("Ready2/m_text: #2"); i++)
                look = run.Do("press Ready2 0.3", "press Action 1", "look");
            Assert.Contains("Ready2/m_text: #2", look); // the vocation's fire scroll, three uses
            // These presses are not checked here; only the log at the end shows that the staff was
            // used.
            for (int i = 0; i < 10; i++)
                run.Do("press Ready4 0.3", "press Action 1"); // a monster comes within the staff's reach
            string log = run.End();
            Play.NoError(log);
            Assert.Contains("Player ongoing animation empty: Shield", log); // the ward's aspect
            Assert.Contains("Player assault animation empty: FrostStaff", log);
            Assert.Contains("Player assault animation empty: FireScroll", log);
            Assert.Contains("Player assault animation empty: Flame", log); // used by the action button, its check set
        }
    }

    // Seen by the next block's monsters, the hero goes back to the start block's gap and waits there, against the map's edge.
    private static string Wait(Session run, Func<string, bool> until)
    {
        // The loop stops after 200 steps even if the condition never held. The last look is
        // returned anyway, and callers assert on it.
        string look = run.Do("joystick U 2", "joystick D 3", "look");
        for (int i = 0; i < 200 && !until(look); i++)
            look = run.Do("joystick D 1", "look");
        return look;
    }

    [Fact]
    public void LowHealthDrinksAPotionAndEntryTopsThemUp()
    {
        using (Session run = new Session())
        {
            run.Do(NewHero);
            Assert.Contains("type=\"Potion\" variant=\"Potion\" degrade=\"0\" uses=\"0\"", run.play.File("save_0.txt"));
            Assert.Contains("m_potionText: 5", run.Do("DungeonView.OnButton", "look")); // the academy's minimum
            // This waits until the count is no longer 5, that is, until a potion is drunk.
            string look = Wait(run, seen => !seen.Contains("m_potionText: 5"));
            Assert.Contains("m_potionText: 4", look);
            // A quarter of 121 is 30.25, so a potion drunk above a quarter leaves at least 31.
            Assert.InRange(Number(look, "m_heartText: "), 31, 121); // drunk before a quarter was left
            Play.NoError(run.End());
        }
    }

    [Fact]
    public void AKillPastTheNextLevelRaisesItShowsItAndGrantsItsHitPoints()
    {
        Play play = new Play();
        play.Run(NewHero);
        string save = Path.Combine(play.folder, "save_0.txt");
        // Starting at 1990 experience, any kill's experience passes the next level. The test
        // expects a level up from the first kill.
        File.WriteAllText(save, File.ReadAllText(save).Replace("experience=\"0\"", "experience=\"1990\""));
        using (Session run = new Session(play))
        {
            Assert.Contains("m_heartText: 121/121", run.Do("ButtonSkip", "OnSlotButton 0", "ButtonOptionTwo", "DungeonView.OnButton", "look"));
            // Explore tests its condition before closing popups, so it stops on the level-up popup
            // instead of closing it.
            string look = run.Explore(seen => seen.Contains("Game/LevelUp/m_headingModel ["));
            Assert.Contains("m_headingText: Level 1", look);
            Assert.Contains("m_experienceText: Level 1", look);
            Assert.Contains("m_heartText: 131/131", look); // healed to the new maximum
            Assert.Contains("LevelUp/m_details: <b>Increases</b> / Health: +10 / Combat: +1", look);
            Play.NoError(run.End());
        }
    }

    [Fact]
    public void AbandonLeavesUnsavedUnlessTheDifficultyForbidsItAndDefeatSavesOrGoesToTheStore()
    {
        using (Session run = new Session(true))
        {
            // With difficulty 2, Graduate's lines follow the choice as the rest of the new hero's
            // lines.
            run.Do(Hero("OnSliderChange 2", Graduate)); // no potions
            Assert.Contains("DIFFICULTY=\"2\"", run.play.File("save_0.txt"));
            string refused = run.Do("DungeonView.OnButton", "GameScene.ButtonExit", "look", "Exit.ButtonOptionTwo", "look");
            Assert.Contains("m_headingText: Abandon Disabled!", refused);
            Assert.Contains("Do you wish to save your progress?", refused);
            // Only the text after the cancel is checked: the abandon popup must be gone there.
            Assert.DoesNotContain("Abandon Disabled!", refused.Split("> Exit.ButtonOptionTwo")[1]); // cancelled: play on

            Assert.Contains("m_headingText: Defeated!", Wait(run, look => look.Contains("Defeated!")));
            // The teleport is refused first. After its Ok the defeat popup is back, and its first
            // option saves and shows the result.
            string store = run.Do("Defeat.ButtonOptionTwo", "look", "Ok.ButtonOptionOne", "look", "Defeat.ButtonOptionOne", "look");
            Assert.Contains("You may not teleport and abandon progress at higher difficulty settings.", store);
            Assert.Contains("m_headingText: Defeated!", store.Split("> Ok.ButtonOptionOne")[1]);
            Assert.Contains("scene Result", store.Split("> Defeat.ButtonOptionOne")[1]); // saved
            Play.NoError(run.End());
        }
        using (Session run = new Session(true))
        {
            run.Do(Lines(NewHero, Graduate));
            run.Do("DungeonView.OnButton");
            string save = run.play.File("save_0.txt");
            string abandoned = run.Do("joystick U 1", "GameScene.ButtonExit", "look", "Ok.ButtonOptionOne", "look");
            Assert.Contains("m_headingText: Abandon Progress!", abandoned);
            Assert.Contains("scene Map", abandoned.Split("> Ok.ButtonOptionOne")[1]);
            // The save is compared with its text from before entering, so any write during the
            // abandon fails the test.
            Assert.Equal(save, run.play.File("save_0.txt")); // nothing saved

            run.Do("DungeonView.OnButton");
            Assert.Contains("m_headingText: Defeated!", Wait(run, look => look.Contains("Defeated!")));
            string store = run.Do("Defeat.ButtonOptionTwo", "look", "Ok.ButtonOptionOne", "look");
            Assert.Contains("m_headingText: Teleport To Store", store);
            Assert.Contains("scene Store", store.Split("> Ok.ButtonOptionOne")[1]);
            Play.NoError(run.End());
        }
    }

    [Fact]
    public void PopupsSetZoomVolumesAndMenuSideShowTheMapEquipThroughTheSummaryListTheReadySlotsAndPageTips()
    {
        Play play = new Play();
        string[] looks = play.Run(Lines(NewHero, "Store.OnTabButton", "SlotList(Clone).OnListButton@4", "SlotItem(Clone).OnActionButton@2",
            "ButtonOptionOne", "ButtonExit", "DungeonView.OnButton", // a hood bought besides the cap
            "ButtonShowSettings", "look", "ButtonZoom 8", "ButtonSound 0.5", "ButtonAmbient 0.25", "ButtonCombat 0.2", "ButtonMenuSwap", "m_headingModel.ButtonExit",
            "ButtonShowMiniMap", "look", "m_headingModel.ButtonExit",
            "ButtonShowSummary", "m_helmet.OnButton", "look", "Slot(Clone).OnButton@2", "ButtonChoiceAccepted", "m_helmet.OnButton", "look",
            "m_headingModel.ButtonExit", "Ready.OnTabButton", "look", "m_headingModel.ButtonExit",
            "ButtonShowHelp", "look", "ButtonNextTip", "look", "m_headingModel.ButtonExit", "look")).Split("> look");
        // Eight looks make nine segments, and looks[8] is everything after the last one.
        Play.NoError(looks[8]);
        Assert.Contains("m_headingText: Settings", looks[1]);
        Assert.Contains("m_headingText: Areas Visited", looks[2]);
        Assert.Contains("m_detailText: <b>Leather Cap</b>", looks[3]);
        Assert.Contains("m_detailText: <b>Hood</b>", looks[4]); // worn now
        Assert.Contains("ReadyPanel/Slot1/m_rate: t8", looks[5]);
        // Without Singleline, ".*" stops at the end of the line, so only the first tip's text is
        // kept, to check that the next tip differs.
        string tip = Regex.Match(looks[6], "m_tipText: (.*)").Groups[1].Value;
        Assert.Contains("m_headingText: Hints & Tips", looks[6]);
        Assert.Contains("m_tipText: ", looks[7]);
        Assert.DoesNotContain(tip, looks[7]);
        Assert.DoesNotContain("m_headingText", looks[8]); // all closed
        string prefs = play.File("PlayerPrefs.txt");
        foreach (string pref in new[] { "Zoom=8", "VolumeSound=0.5", "VolumeAmbient=0.25", "VolumeCombat=0.2", "MenuSwap=1" })
            Assert.Contains(pref, prefs);
    }

    [Fact]
    public void ChestsAndDoorsOpenAndDropsArePickedUp()
    {
        using (Session run = new Session())
        {
            run.Do(Lines(NewHero, "DungeonView.OnButton"));
            // the start block's chest, beside its top left corner; its loot is drawn at random: enter again while it is empty
            string look = "";
            // The first pass enters nothing new, and each later pass abandons and enters again, up
            // to ten times.
            for (int i = 0; i < 10 && !look.Contains("m_targetName: Chest"); i++)
                look = run.Do(Lines(i > 0 ? Lines(Abandon, "DungeonView.OnButton") : new string[0], "joystick L 3", "joystick U 3", "look"));
            Assert.Contains("m_targetName: Chest", look);
            Assert.Matches("m_plunderName: .", run.Do("press Action 0.5", "look")); // the chest's drop
            run.Do("joystick R 0.6"); // picking it up, back to the middle of the block
            string result = run.Explore(seen => false);
            Assert.InRange(Number(result, "m_treasureCount: "), 1, 5);
            Assert.Contains("m_targetName: Door", run.printed); // opened on the way: the exit lies beyond
            run.Do("ButtonDone");
            // The hero starts with 100 gold, as the entry look shows, so any amount above 100
            // means gold was picked up.
            Assert.InRange(Number(run.play.File("save_0.txt"), "variant=\"Purse\" degrade=\"0\" uses=\"0\" gold=\""), 101, 10000); // gold picked up
            Play.NoError(run.End());
        }
    }

    [Fact]
    public void BossAndPersonQuestsAndEachKindOfMissionAreFinishedRewardedAndSaved()
    {
        Play play = new Play { debugBuild = true };
        play.Run(Lines(NewHero, "Settings.OnTabButton", "Debug.OnTabButton", "m_encounterToggle.OnToggleChange true", "ButtonExit"));
        // a hero of level 2 with a star in the Cellar, and a mission in each of the academy's four arenas
        string save = Path.Combine(play.folder, "save_0.txt");
        // {0} is both the title and the template, {1} is the arena, and three trophies are needed
        // for each mission.
        string mission = "<mission title=\"{0}\" level=\"0\" arena=\"{1}\" template=\"{0}\" targetFirst=\"Finn\" targetLast=\"Smith\" trophies=\"0\" needed=\"3\" />";
        File.WriteAllText(save, File.ReadAllText(save).Replace("experience=\"0\"", "experience=\"7000\"")
            .Replace("<stars />", "<stars><region location=\"Cellar\" /></stars>")
            .Replace("<missions />", "<missions>" + string.Format(mission, "Brigand", "DungeonData:Cellar") + string.Format(mission, "Rescue", "RoadData:Lane")
                + string.Format(mission, "RatHunt", "RoadData:Brook") + string.Format(mission, "Errand", "DungeonData:Crypt") + "</missions>"));
        using (Session run = new Session(play))
        {
            run.Do("ButtonSkip", "OnSlotButton 0", "ButtonOptionTwo", "DungeonView.OnButton");
            Assert.Contains("scene Result", run.Explore(look => false)); // the quest's Old Grey and the mission's brigand at the top
            Assert.Contains("<quest title=\"GreyMenace\" />", play.File("save_0.txt"));
            Assert.DoesNotContain("Brigand", play.File("save_0.txt"));

            // the roads: their monsters come from afar and are fought at the bottom, then the captive is looked for
            string[] road = { "U 14", "D 16", "U 3", "L 2", "R 4", "L 2" };
            run.Do("ButtonDone", "RoadView.OnButton", "wait 2");
            run.Walk(road.Concat(road).ToArray());
            Assert.Contains("scene Map", run.Explore(look => false));
            Assert.DoesNotContain("Rescue", play.File("save_0.txt"));
            run.Do("RoadView.OnButton@2", "wait 2");
            run.Walk(road);
            Assert.Contains("scene Map", run.Explore(look => false));
            Assert.DoesNotContain("RatHunt", play.File("save_0.txt"));

            // the Crypt, twice through the bottom rows of its blocks, where the people to find stand
            string[] tour = { "U 10", "L 3", "R 6", "L 3", "U 11", "L 3", "R 6", "L 3", "U 12", "L 3", "R 6", "L 3" };
            run.Do("DungeonView.OnButton@2", "wait 2");
            run.Walk(tour.Concat(new[] { "D 45", "U 2" }).Concat(tour).ToArray());
            Assert.Contains("scene Result", run.Explore(look => false));
            Assert.Contains("<quest title=\"LostScholar\" />", play.File("save_0.txt"));
            Assert.Contains("<missions />", play.File("save_0.txt"));
            foreach (string done in new[] { "Old Grey is dead and the cellar is quiet.", "will trouble <color=aqua>Academy</color> no more.",
                "is safe, and <color=aqua>Academy's</color> folk are grateful.", "of <color=aqua>Academy</color> are fewer now.",
                "Master Orrin is found, and gives you a gem from Strats.", "of <color=aqua>Academy</color> thanks you for the news." })
                Assert.Contains(done, run.printed); // each reward's popup
            Play.NoError(run.End());
        }
    }
}

// The host run line by line, so that a run can follow the dungeon's draw: each line's output is read before the next is
// typed. The log (standard error) is kept for the end.
sealed class Session : IDisposable
{
    private readonly Process m_host;
    private readonly StringBuilder m_log = new StringBuilder();
    public readonly Play play;

    public Session(bool debugBuild = false) : this(new Play { debugBuild = debugBuild })
    {
    }

    public Session(Play play)
    {
        this.play = play;
        m_host = play.Start();
        // This handler runs on another thread, hence the lock, which End takes too. Data is null
        // at the end of the stream, which appends an empty line.
        m_host.ErrorDataReceived += (sender, line) => { lock (m_log) m_log.AppendLine(line.Data); };
        m_host.BeginErrorReadLine();
    }

    // All that the host printed so far.
    public string printed { get { return m_printed.ToString(); } }
    private readonly StringBuilder m_printed = new StringBuilder();

    public string Do(params string[] lines)
    {
        StringBuilder output = new StringBuilder();
        foreach (string line in lines)
        {
            m_host.StandardInput.WriteLine(line);
            // The host echoes each typed line as "> line". The echo of this "wait 0" marks where
            // the previous line's output ends, and reading stops there, or when standard output
            // closes.
            m_host.StandardInput.WriteLine("wait 0");
            for (string read; (read = m_host.StandardOutput.ReadLine()) != null && read != "> wait 0"; )
                output.AppendLine(read);
        }
        // Everything read is also kept, so tests can search all output since the start, not only
        // the last Do.
        m_printed.Append(output);
        return output.ToString();
    }

    // Closes the popup on screen, if one is (a reward, a level up, a broken item); says whether one was.
    private bool Close(string look)
    {
        // Only one popup is closed per call. Callers look again, because closing it may bring up
        // another.
        if (look.Contains("[RewardPopupModel]"))
            Do("Reward.ButtonContinue");
        else if (look.Contains("Game/LevelUp/m_headingModel ["))
            Do("m_headingModel.ButtonExit");
        else if (look.Contains("Game/Ok [PopupOneModel]"))
            Do("Ok.ButtonOptionOne");
        else
            return false;
        return true;
    }

    // Steps one cell at a time along the route ("U 10": ten steps up), acting before each step.
    public void Walk(params string[] route)
    {
        foreach (string leg in route)
            for (int step = 0; step < int.Parse(leg.Split(' ')[1]); step++)
            {
                Act();
                Do("joystick " + leg.Split(' ')[0] + " 0.1");
            }
        // This covers the cell reached by the last step.
        Act();
    }

    // Closes popups and uses the action button on what is in sight (a monster, a door, a chest, someone to talk to), a
    // few times at most.
    private void Act()
    {
        // There are at most 12 rounds per call, and a popup closed uses one of them, so Act never
        // stalls on a target that stays in sight.
        for (int i = 0; i < 12; i++)
        {
            string look = Do("look");
            if (Close(look))
                continue;
            if (!look.Contains("m_targetName:"))
                return;
            Do("press Action 1");
        }
    }

    // Plays on as a player would until the look says so or the dungeon is left: fights what is in sight, walks up the
    // column of blocks to the exit at the top, past a block's top corner along its wall to the gap, closes each popup.
    public string Explore(Func<string, bool> until, int steps = 400)
    {
        int fights = 0, quiet = 0;
        for (int step = 0; step < steps; step++)
        {
            string look = Do("look");
            // The condition is checked before popups are closed, so a popup can be what it waits
            // for. Leaving the Game scene or a defeat also ends it.
            if (until(look) || !look.Contains("scene Game") || look.Contains("Defeated!"))
                return look;
            if (Close(look))
                continue;
            // At most 12 strikes in a row. After that the hero takes one step up, which resets the
            // count, so a target that can't be reached doesn't hold him forever.
            if (look.Contains("m_targetName:") && fights++ < 12)
            {
                Do("press Action 1");
                quiet = 0;
            }
            else if (++quiet > 14)
            {
                Do("joystick UR 3", "joystick UL 3");
                fights = quiet = 0;
            }
            else
            {
                Do("joystick U 0.1");
                fights = 0;
            }
        }
        // All steps are used up without the condition holding: the current look is returned, and
        // callers assert on it.
        return Do("look");
    }

    // Ends the run; returns the log.
    public string End()
    {
        // Closing the input ends the host's lines. Standard output is drained so the host can't
        // block on a full pipe while it exits.
        m_host.StandardInput.Close();
        m_host.StandardOutput.ReadToEnd();
        // This allows two minutes. Then the parameterless wait also waits for the redirected error
        // stream to be read to its end, so the log is complete.
        Assert.True(m_host.WaitForExit(120000), "host did not end");
        m_host.WaitForExit();
        lock (m_log)
            return m_log.ToString();
    }

    public void Dispose()
    {
        // This is reached when a test fails before End, and it leaves no host running behind it.
        if (!m_host.HasExited)
            m_host.Kill();
        m_host.Dispose();
    }
}
