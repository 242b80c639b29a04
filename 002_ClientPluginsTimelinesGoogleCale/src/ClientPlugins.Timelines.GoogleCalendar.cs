using System.Diagnostics.CodeAnalysis;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar;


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
    /// <summary>
    /// Source and timeline type share one string; changing either alters how stored timelines are
    /// matched.
    /// </summary>
    public const string SourceTypeName = "ManicTime/GoogleCalendar";

       public const string TimelineTypeName = "ManicTime/GoogleCalendar";

    private const string GoogleCalendarPluginName = "ManicTime.Plugin.GoogleCalendar.Name";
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
        // The service is built once here from the plugin's content folder, so every resolve gets
        // this same instance rather than one the container creates.
        var service = new GoogleCalendarService(sourceInstanceDir);

        services.AddSingleton(service);
        // These singletons can receive the calendar service registered above through the
        // container.
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
    }
}
