/*
 * Registers a calendar timeline type and source type with the host's registries, and sets up the
 * services they use. The configurator builds one GoogleCalendarService over the plugin's content
 * directory and registers it, along with the loader, importer and fetcher, as singletons. The
 * plugin constructor receives those services through injection and hands them to the registries
 * under the shared type name. The configurator's registrations therefore have to be in place
 * before the plugin can be constructed.
 */
using System.Diagnostics.CodeAnalysis;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar;


using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

using ManicTime;

using Microsoft.Extensions.DependencyInjection;

using Finkit.ManicTime.Shared;


[Plugin]
public class GoogleCalendarPlugin
{
    public const string SourceTypeName = "ManicTime/GoogleCalendar";

       /// <summary>
       /// Holds the same string as SourceTypeName, so the timeline registry and the source registry
       /// are keyed by one identical name.
       /// </summary>
       public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    private const string GoogleCalendarPluginName = "ManicTime.Plugin.GoogleCalendar.Name";

    public GoogleCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, GoogleCalendarDayViewLoader loader, Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
    {
        // Multiple instances are allowed so several accounts can each have their own timeline.
        var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(GoogleCalendarPluginName)).WithAllowMultipleInstances(true);
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // Each call of the factory creates a new timeline that shares the single timelineType
        // built above, and its display name is taken from that type's default.
        timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, "Fetch google calendar", timeline => timeline.TimelineType.GetDefaultDisplayName()));
        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(GoogleCalendarPluginName), 10).WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
    }
}

public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
{
    readonly PluginContext _context;

    public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
    {
        _context = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var sourceInstanceDir = _context.ContentDir;
        // The service is created directly here rather than by the container, so it is bound to
        // this plugin's content directory and every consumer receives this one instance.
        var service = new GoogleCalendarService(sourceInstanceDir);

        services.AddSingleton(service);
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        // Registered as transient, so each resolution yields a new view model, unlike the
        // singletons above.
        services.AddTransient<AddGoogleCalendarTimelineViewModel>();
    }
}
