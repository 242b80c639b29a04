using ClientPlugins.Timelines.GoogleCalendar;
using Example;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace Tests;

public class GoogleCalendarTests
{
    private const string Type = GoogleCalendarPlugin.TimelineTypeName;
    private const string Timeline = """{"DisplayName": "Google", "TimelineKey": "key", "CalendarsToShow": ["work", "home"]}""";

    public GoogleCalendarTests() => CalendarServerSettings.Apply();

    /// <summary>A data folder whose token store holds the token a sign-in under "key" would have left.</summary>
    private static string SignedIn(string token)
    {
        var data = ExampleHost.NewFolder();
        var store = Path.Combine(data, "Plugins", "ClientPlugins.Timelines.GoogleCalendar");
        Directory.CreateDirectory(store);
        File.WriteAllText(Path.Combine(store, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-key"),
            $$"""{"access_token": "{{token}}", "token_type": "Bearer", "expires_in": 3153600000, "IssuedUtc": "2026-01-01T00:00:00Z"}""");
        return data;
    }

    private static string[] Day(string data) =>
        ExampleHost.Run("", "--data", data, "day", Type, ExampleHost.TimelineFile(Timeline), "2026-12-14T00:00", "2026-12-15T00:00");

    [Fact]
    public void PluginsListsTheTimelineAndSourceType()
    {
        var lines = ExampleHost.Run("", "plugins");

        Assert.Contains($"timeline type {Type} \"ManicTime.Plugin.GoogleCalendar.Name\", multiple instances", lines);
        Assert.Contains($"source type {Type} \"ManicTime.Plugin.GoogleCalendar.Name\": loader GoogleCalendarDayViewLoader, " +
                        "fetcher GoogleCalendarActivityFetcher, wizard AddGoogleCalendarTimelineViewModel", lines);
    }

    [Fact]
    public void DayShowsTheTickedCalendarsEvents()
    {
        Assert.Equal([
            "2026-12-14 10:00  2026-12-14 11:00  [Work]  Review @Room 3",
            "2026-12-14 00:00  2026-12-15 00:00  [Work]  Release day",
            "2026-12-14 22:00  2026-12-15 00:00  [Work]  Night shift",
            "2026-12-14 15:00  2026-12-14 16:00  [Home]  Dentist"], Day(SignedIn("google-token")));
        Assert.Equal(["Google: error: GoogleApiException: The service calendar has thrown an exception. HttpStatusCode is Unauthorized. Invalid Credentials"],
            Day(SignedIn("wrong")));
    }

    [Fact]
    public void FetchGoesDayByDayNewestFirst()
    {
        var lines = ExampleHost.Run("", "--data", SignedIn("google-token"), "fetch", Type, ExampleHost.TimelineFile(Timeline), "20261213", "20261215");

        Assert.Equal([
            "2026-12-15 00:00  2026-12-16 00:00  [Home]  Trip",
            "2026-12-15 00:00  2026-12-15 02:00  [Work]  Night shift",
            "2026-12-14 00:00  2026-12-15 00:00  [Work]  Release day",
            "2026-12-14 22:00  2026-12-15 00:00  [Work]  Night shift",
            "2026-12-14 15:00  2026-12-14 16:00  [Home]  Dentist",
            "2026-12-14 10:00  2026-12-14 11:00  [Work]  Review @Room 3",
            "2026-12-13 16:00  2026-12-13 17:00  [Work]  Deploy"], lines);
    }

    [Fact]
    public void EachCalendarIsOneGroupInItsColour()
    {
        var host = new PluginHost(SignedIn("google-token"), new Dictionary<string, string>());
        var importer = host.Services.GetService(typeof(GoogleCalendarImporter)) as GoogleCalendarImporter;

        var activities = importer!.GetEvents("key", () => new Group(), () => new Activity(), ["home", "work", "unknown"],
            new DateTime(2026, 12, 14), new DateTime(2026, 12, 15));

        var groups = activities.GroupBy(a => a.Group).Select(g => (g.Key.DisplayName, g.Key.SourceId, g.Key.Color, g.Count())).ToArray();
        Assert.Equal([("Home", "home", unchecked((int)0xFFF83A22), 1), ("Work", "work", unchecked((int)0xFF9FE1E7), 3)], groups);
        Assert.All(activities, a => Assert.StartsWith(a.Group.SourceId + "-", a.SourceId));
        Assert.Equal([true, false, true], activities.Where(a => a.Group.SourceId == "work").Select(a => a.IsActive));
    }
}
