/*
 * Registers the Outlook calendar integration with the host when the plugin is constructed. It
 * first registers a timeline type, along with factories for the timeline and its activity
 * entities. It then registers a source type with its day-view loader, add-timeline wizard view
 * model factory and activity fetcher. Every registration is keyed by the same type name string.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// Source and timeline type names are the same string; keep both in step when changing either.
/// </summary>
[Plugin]
public class OutlookCalendarPlugin
{
    /// <summary>
    /// This is a translation key, not display text; the name lambdas on both types look it up
    /// through the translator when invoked.
    /// </summary>
    private const string PluginName = "ManicTime.Plugin.OutlookCalendar.Name";

    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader, Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher)
    {
        // Multiple instances are allowed so several calendar selections can each have their own
        // timeline.
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginName)).WithAllowMultipleInstances(true);
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // Each call builds a new timeline that reuses the registered timelineType and takes its
        // display name from that type's default.
        timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, "Fetch outlook calendar", timeline => timeline.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        // Passed as a Func, so a view model is created only when it is invoked, not while the
        // plugin is being constructed.
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(PluginName), 10));
    }
}
