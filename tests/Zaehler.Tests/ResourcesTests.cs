/*
 * Checks the wording of the delete and save questions on the readings pages, and that each answer
 * decides whether a reading is stored. After each step it counts the stored readings in the app's
 * local SQLite database with Readings. Each test starts from a new Phone and uses the meter
 * Beispiel-Zähler.
 */
using SQLite;

namespace Zaehler.Tests;

public class ResourcesTests
{
    /// <summary>
    /// Counts only rows whose DELETION_TIME is null, so a reading marked as deleted no longer
    /// counts. A new connection per call reads whatever the app has written up to that step.
    /// </summary>
    static int Readings(Phone phone)
    {
        using var db = new SQLiteConnection(phone.LocalFile("Zaehler.db3"));
        return db.ExecuteScalar<int>("SELECT Count(*) FROM MeterReading_T WHERE DELETION_TIME Is Null");
    }

    [Fact]
    public void DeleteQuestionShowsItsOwnWordsAndItsSecondAnswerKeepsTheReading()
    {
        var phone = new Phone();
        phone.Run("select Beispiel-Zähler", "tap Show", "tap Add", "type txtMeterQuantity 123", "tap Save", "select 9");
        string s = phone.Send("tap Delete");
        // Carriage returns are removed so that the expected text, written with \n, matches on any
        // line-ending convention.
        Assert.Contains("---- alert: Delete ----\nDo you really want to delete this reading (quantity 123) of meter 'Beispiel-Zähler'?\nanswer: [1] No  [2] Yes", s.Replace("\r", ""));
        Assert.Contains("123.00", phone.Run("answer No", "back"));
        Assert.Equal(1, Readings(phone));
        // The second deletion is answered Yes, and the reading leaves both the list and the count,
        // so the earlier No is shown to have kept it.
        Assert.DoesNotContain("123.00", phone.Run("select 9", "tap Delete", "answer Yes"));
        Assert.Equal(0, Readings(phone));
    }

    [Fact]
    public void MainPageTextsAndTheSaveQuestionOnBackWhoseAnswersSaveOrDrop()
    {
        var phone = new Phone();
        Assert.Contains("menu: [3] Zähler erfassen  [4] Settings  [5] Buy app  [6] Export  [7] Import readings  [8] Relations", phone.Screen);
        string s = phone.Run("select Beispiel-Zähler", "tap Show", "tap Add", "type txtMeterQuantity 123", "back");
        Assert.Contains("---- alert: Save ----\nWollen Sie Ihre Änderungen speichern?\nanswer: [1] No  [2] Yes", s.Replace("\r", ""));
        Assert.Contains("(MeterReadingsPage)", phone.Send("answer No"));
        Assert.Equal(0, Readings(phone));
        // Back on unsaved input raises the save question again, and this time Yes stores the
        // reading.
        Assert.Contains("123.00", phone.Run("tap Add", "type txtMeterQuantity 123", "back", "answer Yes"));
        Assert.Equal(1, Readings(phone));
    }
}
