using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace Tests;

public class OutlookCalendarTests
{
    [Fact]
    public void DayReportsTheTimelinesComFailure()
    {
        var timeline = ExampleHost.TimelineFile("""{"DisplayName": "Work", "OutlookCalendars": [{"Name": "Calendar", "Color": 255}]}""");

        var lines = ExampleHost.Run("", "day", OutlookCalendarPlugin.TimelineTypeName, timeline, "2026-12-14T00:00", "2026-12-15T00:00");

        // The failure comes back as one error line for the timeline.
        Assert.Equal(["Work: error: ArgumentNullException: Value cannot be null. (Parameter 'type')"], lines);
    }

    [Fact]
    public void CategoryGroups()
    {
        var travel = new Group { DisplayName = "Travel" };
        var work = new Group { DisplayName = "Work" };
        var calendar = new Group { DisplayName = "Calendar" };
        var other = new Group { DisplayName = "Other calendar" };
        var groups = new OutlookGroups { travel, work };
        // Before a default group is set, GetGroup throws even for a listed category.
        Assert.Throws<Exception>(() => groups.GetGroup("Travel"));

        groups.SetDefaultGroup(calendar);
        // A second default replaces the first instead of adding to the list.
        groups.SetDefaultGroup(other);

        Assert.Equal([travel, work, other], groups);
        Assert.Same(work, groups.GetGroup(" Work ; Travel"));
        // Only the first category decides: "Holiday" is unknown, so the default wins although
        // Travel is listed.
        Assert.Same(other, groups.GetGroup("Holiday; Travel"));
        // Matching is case-sensitive.
        Assert.Same(other, groups.GetGroup("travel"));
        Assert.Same(other, groups.GetGroup(""));
    }

    [Fact]
    public void CategoryColours()
    {
        Assert.Equal(ColorHelper.RgbValuesToColor(252, 41, 191), OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(ColorHelper.RgbValuesToColor(224, 255, 255), OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
    }
}
