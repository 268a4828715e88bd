/*
 * Checks that a fresh Phone's main page shows the trial marker, the example group and meter and a
 * buy entry without backup, and that Settings opens and back returns.
 */
namespace Zaehler.Tests;

public class StartTests
{
    [Fact]
    public void MainPageListsTheExampleMeterAndGroupAndOpensSettings()
    {
        var phone = new Phone();
        string s = phone.Screen;
        Assert.Contains("(Trial)", s);
        Assert.Contains("Gruppe 1", s);
        Assert.Contains("Beispiel-Zähler", s);
        Assert.Contains("Buy app", s);
        Assert.DoesNotContain("Backup", s);
        Assert.Contains("(OptionsPage)", phone.Send("tap Settings"));
        Assert.Contains("(MainPage)", phone.Send("back"));
    }
}
