// Jobs 1-3 and 24: the start, the title's save slots, creating a character; run through the host.
using System.Linq;
using Xunit;

public class StartTests
{
    /// <summary>
    /// These inputs create a character named Mira in slot 0 on the default choices and then look;
    /// DeletingEmptiesTheSlot uses them to have a save to delete.
    /// </summary>
    private static readonly string[] Create = { "ButtonSkip", "OnSlotButton 0", "OnNameUpdate Mira", "ButtonCreate", "look" };

    [Fact]
    public void StartReachesTheTitleWithNoErrorLogged()
    {
        // The slot command with the @0 suffix is expected to be reported as not a number instead
        // of failing, which leaves the title showing with slot 0 still empty.
        string output = new Play().Run("ButtonSkip", "OnSlotButton@0 0", "look");
        Play.NoError(output);
        Assert.Contains("not a number: 0", output);
        Assert.Contains("scene Title", output);
        Assert.Contains("Slot0: Empty", output);
    }

    [Fact]
    public void CreatedCharacterIsSavedAndContinuesIntoTheMapOnTheNextStart()
    {
        Play play = new Play();
        // The first look shows the default preview before any choice is made. The second look
        // comes after picking vocation 2, lineage 0, gender 1 and difficulty 2, and the third look
        // comes after naming and creating.
        string first = play.Run("ButtonSkip", "OnSlotButton 0", "ButtonCreate", "look", "Vocations.SetSelectedIndex 2", "Lineages.SetSelectedIndex 0",
            "Genders.SetSelectedIndex 1", "OnSliderChange 2", "look", "OnNameUpdate Mira", "ButtonCreate", "look");
        Play.NoError(first);
        // Index 0 holds the output before the first look, so looks[n] holds what the nth look
        // printed, plus any later output up to the next look.
        string[] looks = first.Split("> look");
        Assert.Contains("scene Character", looks[1]);
        // With no name entered yet, creating is not allowed.
        Assert.Contains("button Character/m_buttonCreate (disabled)", looks[1]);
        Assert.Contains("m_combat/m_valueText: 14", looks[1]); // the preview: a human fighter, then an elf wizard
        Assert.Contains("m_magic/m_valueText: 14", looks[2]);
        Assert.Contains("m_combat/m_valueText: 10", looks[2]);
        Assert.Contains("m_difficultySlider/m_value: Fearless", looks[2]);
        Assert.Contains("m_playerName: Mira", looks[3]);
        Assert.Contains("m_playerDetails: Lvl:0 Elf Wizard", looks[3]);
        // File returns the text of the saved file, or null when that file does not exist, which
        // the delete test relies on.
        string save = play.File("save_0.txt");
        Assert.Contains("<player name=\"Mira\" lineage=\"Elf\" sex=\"FEMALE\" vocation=\"Wizard\"", save);
        // Slider position 2 is saved as DIFFICULTY 2, and the preview above shows it as Fearless.
        Assert.Contains("DIFFICULTY=\"2\"", save);

        // Reusing the same Play keeps the save from the first run, so this restart finds Mira in
        // slot 0 and choosing her goes straight to the map.
        string second = play.Run("ButtonSkip", "look", "OnSlotButton 0", "look");
        Play.NoError(second);
        Assert.Contains("Slot0: Mira", second);
        Assert.Contains("scene Map", second);
        Assert.Contains("m_playerName: Mira", second);
    }

    [Fact]
    public void TitleReachesSettingsCreditsAndBothFolios()
    {
        // Each ButtonExit after a look returns to the title so the next title button can be
        // pressed, and the final look confirms the title.
        string output = new Play().Run(Play.Lines(Play.NewHero, "ButtonExit", "ButtonSettings", "look", "ButtonExit", "ButtonCredits", "look", "ButtonExit",
            "ButtonMonsters", "look", "ButtonExit", "ButtonPlunders", "look", "ButtonExit", "look"));
        string[] looks = output.Split("> look");
        Assert.Contains("scene Settings", looks[1]);
        Assert.Contains("button Settings/Tabs/Player/m_button (disabled)", looks[1]); // a hero played, but on the title no save is loaded
        Assert.Contains("scene Credits", looks[2]);
        Assert.Contains("scene MonsterFolio", looks[3]);
        Assert.Contains("scene PlunderFolio", looks[4]);
        Assert.Contains("scene Title", looks[5]);
        Assert.DoesNotContain("[Exception]", output);
        // with no save loaded the player tab still asks Master for the potion range, which logs that no save is loaded
        Assert.Equal(new[] { "[Error] Get game setting save missing" }, output.Split('\n').Where(l => l.StartsWith("[Error]")).Distinct());
    }

    [Fact]
    public void DeletingEmptiesTheSlot()
    {
        Play play = new Play();
        play.Run(Create);
        // A fresh start after creating leaves the title able to delete the now-filled slot.
        string output = play.Run("ButtonSkip", "OnDeleteButton 0", "look");
        Assert.Contains("Slot0: Empty", output);
        Assert.Null(play.File("save_0.txt"));
    }
}
