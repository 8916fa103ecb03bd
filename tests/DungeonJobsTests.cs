// Jobs 8-18 of the plan, in the dungeon: each run through the host from the start. A dungeon is drawn at random (its
// line blocks, monsters and loot), so these runs read what the host prints after each line and play on from it.
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class DungeonJobsTests
{
    private static readonly string[] Fighter = { "ButtonSkip", "OnSlotButton 0", "OnNameUpdate Mira", "ButtonCreate", "ButtonOptionTwo" };
    // graduated (both academy dungeons open, no potions given any more), encounters on the way off
    private static readonly string[] Graduate = { "Settings.OnTabButton", "Debug.OnTabButton", "m_encounterToggle.OnToggleChange true",
        "ButtonGraduate", "ButtonExit", "Graduation.ButtonOptionOne" };
    private static readonly string[] Abandon = { "GameScene.ButtonExit", "Ok.ButtonOptionOne" };

    private static string[] Hero(int vocation, params string[] more)
    {
        return Fighter.Take(2).Concat(new[] { "Vocations.SetSelectedIndex " + vocation }).Concat(Fighter.Skip(2)).Concat(more).ToArray();
    }

    private static int Number(string look, string text)
    {
        return int.Parse(Regex.Match(look, Regex.Escape(text) + "([0-9]+)").Groups[1].Value);
    }

    private static int Count(string text, string part)
    {
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }

    private static string[] Lines(string[] start, params string[] more)
    {
        return start.Concat(more).ToArray();
    }

    [Fact]
    public void EnteringBuildsTheDungeonAroundTheHeroAndARoadLoadsItsMap()
    {
        using (Session run = new Session(true))
        {
            run.Do(Lines(Fighter, Graduate));
            string cellar = run.Do("DungeonView.OnButton", "look");
            Assert.Contains("scene Game", cellar);
            Assert.Contains("lastJunction=\"Cellar\"", run.play.File("save_0.txt"));
            Assert.Contains("m_heartText: 121/121", cellar);
            Assert.Contains("m_goldText: 100", cellar);
            Assert.Contains("Ready1/m_text: t8", cellar); // the vocation's readied Cleave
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
        string[] looks = new Play().Run(Lines(Fighter, "DungeonView.OnButton", "look",
            "joystick UR 3", "joystick U 3", "look", // into the start block's top right corner: walls all round
            "joystick L 0.7", "joystick U 1", "look")).Split("> look"); // along the top wall to the gap and through it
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
            run.Do(Hero(vocation, "DungeonView.OnButton"));
            run.Explore(look => look.Contains("m_targetName"));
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
            run.Do(Lines(Fighter, "DungeonView.OnButton"));
            string result = run.Explore(look => false);
            Assert.Contains("scene Result", result);
            int killed = Number(result, "m_monsterCount: "), total = Number(result, "m_monsterCount: " + killed + "/");
            Assert.Contains("m_monsterPercent: " + killed * 100 / total + "%", result);
            Assert.Contains(killed == total ? "You earned your first star!" : "No new star this time.", result);
            Assert.Contains("m_starCount: " + (killed == total ? 1 : 0) + "/", run.Do("ButtonDone", "look"));
            Assert.Contains("lastJunction=\"Cellar\"", run.play.File("save_0.txt"));

            run.Do("RoadView.OnButton", "wait 2");
            Assert.Contains("scene Map", run.Explore(look => false));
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

    public Session(bool debugBuild = false)
    {
        play = new Play { debugBuild = debugBuild };
        m_host = play.Start();
        m_host.ErrorDataReceived += (sender, line) => { lock (m_log) m_log.AppendLine(line.Data); };
        m_host.BeginErrorReadLine();
    }

    public string Do(params string[] lines)
    {
        StringBuilder output = new StringBuilder();
        foreach (string line in lines)
        {
            m_host.StandardInput.WriteLine(line);
            m_host.StandardInput.WriteLine("wait 0");
            for (string read; (read = m_host.StandardOutput.ReadLine()) != null && read != "> wait 0"; )
                output.AppendLine(read);
        }
        return output.ToString();
    }

    // Plays on as a player would until the look says so or the dungeon is left: fights what is in sight, walks up the
    // column of blocks to the exit at the top, past a block's top corner along its wall to the gap, closes each popup.
    public string Explore(Func<string, bool> until, int steps = 400)
    {
        int fights = 0, quiet = 0;
        for (int step = 0; step < steps; step++)
        {
            string look = Do("look");
            if (until(look) || !look.Contains("scene Game") || look.Contains("Defeated!"))
                return look;
            if (look.Contains("[RewardPopupModel]"))
                Do("Reward.ButtonContinue");
            else if (look.Contains("Game/LevelUp/m_headingModel ["))
                Do("m_headingModel.ButtonExit");
            else if (look.Contains("Game/Ok [PopupOneModel]"))
                Do("Ok.ButtonOptionOne");
            else if (look.Contains("m_targetName:") && fights++ < 12)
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
        return Do("look");
    }

    // Ends the run; returns the log.
    public string End()
    {
        m_host.StandardInput.Close();
        m_host.StandardOutput.ReadToEnd();
        Assert.True(m_host.WaitForExit(120000), "host did not end");
        m_host.WaitForExit();
        lock (m_log)
            return m_log.ToString();
    }

    public void Dispose()
    {
        if (!m_host.HasExited)
            m_host.Kill();
        m_host.Dispose();
    }
}
