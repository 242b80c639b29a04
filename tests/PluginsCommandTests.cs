using Plugins.CustomTitle;

namespace Tests;

public class PluginsCommandTests
{
    [Fact]
    public void PluginsListsWhatEachPlugInRegisteredAndStartCreatesTheUserRulesFile()
    {
        // A fresh folder, so the user rules file checked below can only come from this run.
        var data = ExampleHost.NewFolder();

        var lines = ExampleHost.Run("", "--data", data, "plugins");

        // Timeline types come first, then source types, then document retrievers. Display names
        // are resource keys, left unresolved. Retrievers of call order 0 come before CustomTitle
        // with 11.
        Assert.Equal([
            "timeline type ManicTime/ExchangeCalendar \"ManicTime.Plugin.Timelines.ExchangeCalendar.NameShort\", multiple instances",
            "timeline type ManicTime/GoogleCalendar \"ManicTime.Plugin.GoogleCalendar.Name\", multiple instances",
            "timeline type ManicTime/OutlookCalendar \"ManicTime.Plugin.OutlookCalendar.Name\", multiple instances",
            "source type ManicTime/ExchangeCalendar \"ManicTime.Plugin.Timelines.ExchangeCalendar.Name.Exchange\": loader ExchangeCalendarDayViewLoader, " +
            "fetcher ExchangeCalendarActivityFetcher, wizard AddExchangeCalendarSourceTimelineViewModel",
            "source type ManicTime/GoogleCalendar \"ManicTime.Plugin.GoogleCalendar.Name\": loader GoogleCalendarDayViewLoader, " +
            "fetcher GoogleCalendarActivityFetcher, wizard AddGoogleCalendarTimelineViewModel",
            "source type ManicTime/OutlookCalendar \"ManicTime.Plugin.OutlookCalendar.Name\": loader OutlookCalendarDayViewLoader, " +
            "fetcher OutlookCalendarActivityFetcher, wizard AddOutlookCalendarSourceTimelineViewModel",
            "document retriever Plugins.Acrobat.AcrobatRetreiver, cache PerPath, call order 0",
            "document retriever Plugins.AutoCAD.AutoCADRetriever, cache GlobalCached, call order 0",
            "document retriever Plugins.AutoDeskInventor.InventorRetriever, cache LastActive, call order 0",
            "document retriever Plugins.MsProject.MsProjectRetriever, cache ByProcess, call order 0",
            "document retriever Plugins.Visio.VisioRetriever, cache Disabled, call order 0",
            "document retriever Plugins.CustomTitle.CustomTitleRetreiver, cache Never, call order 11"], lines);
        // Running the host writes the default rules content into the user rules file.
        Assert.Equal(Resource.DefaultRulesFileContent, File.ReadAllText(CustomTitleTests.UserRules(data)));
    }
}
