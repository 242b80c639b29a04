using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.OutlookCalendar;

/// <summary>
/// Source and timeline type names are the same string; keep both in step when changing either.
/// </summary>
[Plugin]
public class OutlookCalendarPlugin
{
    private const string PluginName = "ManicTime.Plugin.OutlookCalendar.Name";

    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";
}
