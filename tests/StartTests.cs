// Jobs 1-3 and 24: the start, the title's save slots, creating a character; run through the host.
using Xunit;

public class StartTests
{
    private static readonly string[] Create = { "ButtonSkip", "OnSlotButton 0", "OnNameUpdate Mira", "ButtonCreate", "look" };

    [Fact]
    public void StartReachesTheTitleWithNoErrorLogged()
    {
        string output = new Play().Run("ButtonSkip", "look");
        Play.NoError(output);
        Assert.Contains("scene Title", output);
        Assert.Contains("Slot0: Empty", output);
    }

    [Fact]
    public void CreatedCharacterIsSavedAndContinuesIntoTheMapOnTheNextStart()
    {
        Play play = new Play();
        string first = play.Run("ButtonSkip", "OnSlotButton 0", "ButtonCreate", "look", "OnNameUpdate Mira", "ButtonCreate", "look");
        Play.NoError(first);
        Assert.Contains("scene Character", first);
        Assert.Contains("button Character/m_buttonCreate (disabled)", first);
        Assert.Contains("m_playerName: Mira", first);
        Assert.Contains("<player name=\"Mira\"", play.File("save_0.txt"));

        string second = play.Run("ButtonSkip", "look", "OnSlotButton 0", "look");
        Play.NoError(second);
        Assert.Contains("Slot0: Mira", second);
        Assert.Contains("scene Map", second);
        Assert.Contains("m_playerName: Mira", second);
    }

    [Fact]
    public void DeletingEmptiesTheSlot()
    {
        Play play = new Play();
        play.Run(Create);
        string output = play.Run("ButtonSkip", "OnDeleteButton 0", "look");
        Assert.Contains("Slot0: Empty", output);
        Assert.Null(play.File("save_0.txt"));
    }
}
