using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Example;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Google;

namespace Tests;

public class GoogleCalendarTests
{
    private const string Type = GoogleCalendarPlugin.TimelineTypeName;
    private const string Timeline = """{"DisplayName": "Google", "TimelineKey": "key", "CalendarsToShow": ["work", "home"]}""";

    /// <summary>
    /// xUnit builds a new instance for each test, so the server settings are applied before every
    /// fact.
    /// </summary>
    public GoogleCalendarTests() => CalendarServerSettings.Apply();

    /// <summary>A data folder whose token store holds the token a sign-in under "key" would have left.</summary>
    private static string SignedIn(string token)
    {
        var data = ExampleHost.NewFolder();
        var store = Path.Combine(data, "Plugins", "ClientPlugins.Timelines.GoogleCalendar");
        Directory.CreateDirectory(store);
        // FileDataStore names the file by type full name, a dash and the user key, so "key" must
        // match TimelineKey. 3153600000 seconds is 100 years, so the token never looks expired.
        File.WriteAllText(Path.Combine(store, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-key"),
            $$"""{"access_token": "{{token}}", "token_type": "Bearer", "expires_in": 3153600000, "IssuedUtc": "2026-01-01T00:00:00Z"}""");
        return data;
    }

    private static string[] Day(string data) =>
        ExampleHost.Run("", "--data", data, "day", Type, ExampleHost.TimelineFile(Timeline), "2026-12-14T00:00", "2026-12-15T00:00");

    [Fact]
    public void DayShowsTheTickedCalendarsEventsEachCalendarInItsColour()
    {
        var data = SignedIn("google-token");
        // Lines come calendar by calendar, not by start time: every Work event precedes every Home
        // one.
        Assert.Equal([
            "2026-12-14 10:00  2026-12-14 11:00  [Work]  Review @Room 3",
            "2026-12-14 00:00  2026-12-15 00:00  [Work]  Release day",
            "2026-12-14 22:00  2026-12-15 00:00  [Work]  Night shift",
            "2026-12-14 15:00  2026-12-14 16:00  [Home]  Dentist"], Day(data));
        var importer = (GoogleCalendarImporter)new PluginHost(data, new Dictionary<string, string>()).Services.GetService(typeof(GoogleCalendarImporter));
        var groups = importer!.GetEvents("key", () => new Group(), () => new Activity(), ["work", "home"], new DateTime(2026, 12, 14), new DateTime(2026, 12, 15))
            .Select(a => (a.Group.DisplayName, a.Group.Color)).Distinct();
        // unchecked is needed because these ARGB values with alpha 0xFF exceed int.MaxValue.
        Assert.Equal([("Work", unchecked((int)0xFF9FE1E7)), ("Home", unchecked((int)0xFFF83A22))], groups);
        Assert.Equal(["Google: error: GoogleApiException: The service calendar has thrown an exception. HttpStatusCode is Unauthorized. Invalid Credentials"],
            Day(SignedIn("wrong")));
    }

    [Fact]
    public void FetchGoesDayByDayNewestFirstOverAMonthsEnd()
    {
        // The 23:00 to 01:00 event crosses into December and comes back once per day, clipped at
        // midnight, newest day first.
        var lines = ExampleHost.Run("", "--data", SignedIn("google-token"), "fetch", Type, ExampleHost.TimelineFile(Timeline), "20261130", "20261201");

        Assert.Equal([
            "2026-12-01 00:00  2026-12-01 01:00  [Work]  Month end",
            "2026-11-30 23:00  2026-12-01 00:00  [Work]  Month end"], lines);
    }

    [Fact]
    public async Task WizardEditingATimelineWhoseSignInIsRefusedShowsTheError()
    {
        var host = new PluginHost(SignedIn("wrong"), new Dictionary<string, string>());
        var timeline = (GoogleCalendarTimeline)host.Registry.Create(Type, "");
        timeline.TimelineKey = "key";
        var wizard = (AddGoogleCalendarTimelineViewModel)host.Registry.AddTimelineViewModelFactories[GoogleCalendarPlugin.SourceTypeName]();
        wizard.State = new TimelineEditorWizardState { EditedTimeline = timeline };
        var commandSet = new TaskCompletionSource();
        // TrySetResult tolerates the event being raised more than once.
        wizard.AuthorizeCommand.CanExecuteChanged += (_, _) => commandSet.TrySetResult();

        wizard.OnViewLoaded(false);

        // The timeout makes the test fail instead of hanging if the command never changes.
        await commandSet.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.False(wizard.AuthorizeCommand.CanExecute);
        Assert.IsType<GoogleApiException>(wizard.Error);
    }
}
