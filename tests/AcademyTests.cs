// Jobs 7, 11 and 25: the academy's progression, the ready slots, the game services; run through the host.
using System.IO;
using System.Linq;
using Xunit;
using static Play;

public class AcademyTests
{
    /// <summary>
    /// The NewHero lines come first, so each test's own commands start from the state those shared
    /// opening lines leave the host in.
    /// </summary>
    private static string[] Lines(params string[] lines)
    {
        return NewHero.Concat(lines).ToArray();
    }

    [Fact]
    public void DungeonBehindAnUnstarredOneIsRefused()
    {
        string output = new Play().Run(Lines("DungeonView.OnButton@2", "wait 2", "look"));
        Play.NoError(output);
        // The refusal shows as a popup heading and the scene never changes, so both the heading
        // and the missing "scene Game" line are checked.
        Assert.Contains("m_headingText: Finish Lessons", output);
        Assert.DoesNotContain("scene Game", output);
    }

    [Fact]
    public void GateIsRefusedBeforeTheDiploma()
    {
        string output = new Play().Run(Lines("NavigateView.OnButton", "wait 3", "look"));
        // The test's premise is that no diploma exists yet, so both the button and the gate's
        // input field must be reported disabled.
        Assert.Contains("button disabled: OnButton", output);
        Assert.Contains("Gate/NavigateView(Clone)/m_input (disabled)", output);
        Assert.DoesNotContain("m_regionName: Strats", output);
    }

    [Fact]
    public void GraduationHandsOutTheDiplomaOnceAndOpensTheWayOut()
    {
        Play play = new Play { debugBuild = true };
        string first = play.Run(Lines("Settings.OnTabButton", "Debug.OnTabButton", "m_encounterToggle.OnToggleChange true",
            "ButtonGraduate", "ButtonExit", "look", "Graduation.ButtonOptionOne"));
        Play.NoError(first);
        Assert.Contains("m_headingText: Graduation!", first);
        // The flag is read from the save file that the first run left in the Play's folder, not
        // from the printed output.
        Assert.Contains("graduated=\"True\"", play.File("save_0.txt"));

        // The same Play object keeps its folder, so this second run loads the save written above
        // through slot 0; the graduation popup must not come back.
        string second = play.Run("ButtonSkip", "OnSlotButton 0", "ButtonOptionTwo", "look", "NavigateView.OnButton", "wait 3", "look");
        Play.NoError(second);
        Assert.DoesNotContain("Graduation!", second);
        // The newline right after the path shows that the input is listed without the "(disabled)"
        // suffix.
        Assert.Contains("Gate/NavigateView(Clone)/m_input\n", second);
        // Only the output after the last "wait 3" is searched, so the region name must come from
        // the navigation and not from earlier text.
        Assert.Contains("m_regionName: Strats", second.Substring(second.LastIndexOf("> wait 3")));
    }

    [Fact]
    public void HeroQuestCompletePlaysTheInductionOnce()
    {
        Play play = new Play { debugBuild = true };
        play.Run(Lines("Settings.OnTabButton", "Debug.OnTabButton", "ButtonAlmostHero", "ButtonExit", "Graduation.ButtonOptionOne"));
        string save = Path.Combine(play.folder, "save_0.txt");
        // String.Replace edits every "<quests>" in the save, adding a LostScholar entry before the
        // host loads the file again.
        File.WriteAllText(save, File.ReadAllText(save).Replace("<quests>", "<quests><quest title=\"LostScholar\" />"));

        string first = play.Run("ButtonSkip", "OnSlotButton 0", "ButtonOptionTwo", "look");
        Play.NoError(first);
        Assert.Contains("m_headingText: Hero of the Realm!", first);
        Assert.Contains("inducted=\"True\"", play.File("save_0.txt"));
        // A third load of the same save must not show the heading, which proves the inducted flag
        // is honoured.
        Assert.DoesNotContain("Hero of the Realm!", play.Run("ButtonSkip", "OnSlotButton 0", "ButtonOptionTwo", "look"));
    }

    [Fact]
    public void ReadiedScrollIsOnItsQuickButtonAndAutoUseFollowsTheCheck()
    {
        // The road's encounter is drawn at random: run again when no monster came within the scroll's range.
        string[] looks = null;
        // Up to four attempts; the loop stops as soon as the second look (looks[2], since looks[0]
        // is the text before the first look) shows the scroll down to #2.
        for (int attempt = 0; attempt < 4 && (looks == null || !looks[2].Contains("Ready2/m_text: #2")); attempt++)
        {
            string output = new Play().Run(Lines("Store.OnTabButton", "OnListButton@9", "OnActionButton@1", "Confirm.ButtonOptionOne", "ButtonExit",
                "RoadView.OnButton", "ButtonShowSummary", "Ready.OnTabButton", "Slot2.OnButton", "OnButton@5", "ButtonChoiceAccepted",
                "m_headingModel.ButtonExit", "joystick D 1", "press Action", "look", "press Ready2", "look",
                "ButtonShowSummary", "Check2.OnValueChanged true", "m_headingModel.ButtonExit", "press Action", "look"));
            Play.NoError(output);
            looks = output.Split("> look");
        }
        // The asserts read the last attempt, so if all four attempts failed, the check on looks[2]
        // below fails the test.
        Assert.Contains("Ready2/m_text: #3", looks[1]);
        Assert.Contains("Ready2/m_text: #2", looks[2]);
        // With Check2 set, pressing Action uses the scroll again, so the count no longer reads #2.
        Assert.DoesNotContain("Ready2/m_text: #2", looks[3]);
    }

    [Fact]
    public void ServiceButtonsReachMasterAndTheRatingPromptWaitsItsTurnAndIsAnswered()
    {
        Play play = new Play();
        string first = play.Run(Lines("ButtonExit", "ButtonLeaderboards", "ButtonAchievements"));
        Assert.Contains("Trying to show leaderboards while disconnected", first);
        Assert.Contains("Trying to show achievements while disconnected", first);
        // The rating prompt must not show in the first session, even after both service buttons
        // are pressed.
        Assert.DoesNotContain("[RateUs]", first);

        // WriteAllText replaces the whole prefs file, leaving only a zero delay, so the next load
        // reaches the prompt.
        File.WriteAllText(Path.Combine(play.folder, "PlayerPrefs.txt"), "RateGameDelay=0\n");
        Assert.Contains("[RateUs] Like this game?", play.Run("ButtonSkip", "OnSlotButton 0", "answer Later"));
        // Answering Later writes the delay back as 20.
        Assert.Contains("RateGameDelay=20", play.File("PlayerPrefs.txt"));
    }
}
