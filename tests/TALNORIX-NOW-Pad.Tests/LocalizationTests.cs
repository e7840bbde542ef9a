/*
 * Checks how Localization.T picks a text: the table of the chosen language first, then English,
 * then the key itself. It also checks that CurrentLanguage lowers the case and turns a blank value
 * into English.
 */
using Xunit;

namespace AlvoFen.Tests;

public class LocalizationTests : IDisposable
{
    /// <summary>
    /// xUnit disposes each test's instance, so the static language goes back to English before the
    /// next test.
    /// </summary>
    public void Dispose() => Localization.CurrentLanguage = "en";

    [Fact]
    public void T_GivesTheChosenLanguage_FallsBackToEnglish_ThenToTheKey()
    {
        Localization.CurrentLanguage = "th";
        Assert.Equal("ตั้งค่า", Localization.T("Settings"));
        Assert.Equal("🎮 Pick a running game…", Localization.T("ClickToPickGame"));   // only English has it
        Assert.Equal("NoSuchKey", Localization.T("NoSuchKey"));

        // With no table for "xx", each key falls through to the English text.
        Localization.CurrentLanguage = "xx";   // a language with no table
        Assert.Equal("SETTINGS", Localization.T("Settings"));
    }

    [Fact]
    public void CurrentLanguage_TakesAnyCase_AndTurnsEmptyIntoEnglish()
    {
        Localization.CurrentLanguage = "TH";
        Assert.Equal("th", Localization.CurrentLanguage);
        Assert.Equal("ตั้งค่า", Localization.T("Settings"));
        // A whitespace-only value counts as empty.
        Localization.CurrentLanguage = " ";
        Assert.Equal("en", Localization.CurrentLanguage);
        Assert.Equal("SETTINGS", Localization.T("Settings"));
    }
}
