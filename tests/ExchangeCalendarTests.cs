using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Example;
using Finkit.ManicTime.Client.Views;

namespace Tests;

public class ExchangeCalendarTests
{
    private const string Type = "ManicTime/ExchangeCalendar";

    /// <summary>
    /// xUnit builds a new instance for every test, so the server settings are applied before each
    /// one.
    /// </summary>
    public ExchangeCalendarTests() => CalendarServerSettings.Apply();

    private static string[] Day(string timeline) =>
        ExampleHost.Run("", "day", Type, ExampleHost.TimelineFile(timeline), "2026-12-14T00:00", "2026-12-15T00:00");

    /// <summary>
    /// ValidUntilUtc lies far ahead, so the access token is used as given without renewal.
    /// </summary>
    private static string Token(string token) =>
        $$"""{"DisplayName": "Mailbox", "AccessToken": "{{token}}", "ValidUntilUtc": "2099-01-01T00:00:00Z", "SerializedTokenCache": [200, 300]}""";

    [Fact]
    public void DayThroughTheSavedToken()
    {
        Assert.Equal([
            "2026-12-14 09:00  2026-12-14 09:30  [Exchange]  Standup [Room 1] (Categories: Team; Daily)",
            "2026-12-14 23:00  2026-12-15 00:00  [Exchange]  Late review",
            "2026-12-14 00:00  2026-12-15 00:00  [Exchange]  Conference (Categories: Travel)"], Day(Token("graph-token")));
        Assert.Equal(["Mailbox: error: HttpRequestException: Response status code does not indicate success: 401 (Unauthorized)."], Day(Token("wrong")));
        // A token that ran out a minute ago is renewed first; sign-in is not rebuilt here, so the renewal fails.
        var expired = Token("graph-token").Replace("2099-01-01T00:00:00Z", DateTime.UtcNow.AddMinutes(-1).ToString("O"));
        Assert.StartsWith("Mailbox: error: MsalClientException: ", Assert.Single(Day(expired)));
    }

    [Fact]
    public void WizardShowsTheEditedTimelinesIntervalInMinutes()
    {
        var host = new PluginHost(ExampleHost.NewFolder(), new Dictionary<string, string>());
        var timeline = host.Registry.Create(Type, "");
        timeline.UpdateInterval = TimeSpan.FromMinutes(45);
        // The wizard comes from the factory registered for the type. OnViewLoaded(false) reads the
        // edited timeline, and 45 minutes show as "45".
        var wizard = (AddExchangeCalendarSourceTimelineViewModel)host.Registry.AddTimelineViewModelFactories[Type]();
        wizard.State = new TimelineEditorWizardState { EditedTimeline = timeline };

        wizard.OnViewLoaded(false);

        Assert.Equal("45", wizard.UpdateInterval);
    }

    [Fact]
    public void DayThroughTheSavedTokenUnderADayStartShiftClipsToTheShiftedDay()
    {
        // With the day starting at 04:00, Late review keeps its full 23:00–01:00 instead of being
        // cut at midnight, and the all-day Conference is clipped to 04:00–04:00.
        var lines = ExampleHost.Run("", "--set", "DayStartShift=04:00", "day", Type, ExampleHost.TimelineFile(Token("graph-token")), "2026-12-14T04:00", "2026-12-15T04:00");

        Assert.Equal([
            "2026-12-14 09:00  2026-12-14 09:30  [Exchange]  Standup [Room 1] (Categories: Team; Daily)",
            "2026-12-14 23:00  2026-12-15 01:00  [Exchange]  Late review",
            "2026-12-14 04:00  2026-12-15 04:00  [Exchange]  Conference (Categories: Travel)"], lines);
    }

    [Fact]
    public void DayThroughTheStoredPassword()
    {
        const string timeline = """{"DisplayName": "Mailbox", "UserName": "ann@example.com", "UserPassword": "c2VjcmV0"}""";

        Assert.Equal([
            "2026-12-14 11:00  2026-12-14 12:00  [Exchange]  Budget [Room 2] (Categories: Finance, Q4)",
            "2026-12-14 00:00  2026-12-15 00:00  [Exchange]  Offsite"], Day(timeline));
        Assert.Equal(["Mailbox: error: HttpRequestException: Response status code does not indicate success: 401 (Unauthorized)."],
            Day(timeline.Replace("c2VjcmV0", "d3Jvbmc=")));
    }

    [Fact]
    public void FetchGoesDayByDayNewestFirst()
    {
        // Days run from 15 back to 13. An event crossing midnight appears on both days, split at
        // 00:00, as Late review shows. Within a day, the order is not by start time.
        var lines = ExampleHost.Run("", "fetch", Type, ExampleHost.TimelineFile(Token("graph-token")), "20261213", "20261215");

        Assert.Equal([
            "2026-12-15 10:00  2026-12-15 11:00  [Exchange]  Retro",
            "2026-12-15 00:00  2026-12-15 01:00  [Exchange]  Late review",
            "2026-12-14 23:00  2026-12-15 00:00  [Exchange]  Late review",
            "2026-12-14 00:00  2026-12-15 00:00  [Exchange]  Conference (Categories: Travel)",
            "2026-12-14 09:00  2026-12-14 09:30  [Exchange]  Standup [Room 1] (Categories: Team; Daily)",
            "2026-12-13 00:00  2026-12-14 00:00  [Exchange]  Holiday",
            "2026-12-13 14:00  2026-12-13 15:00  [Exchange]  Planning"], lines);
    }
}
