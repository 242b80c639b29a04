namespace Tests;

/// <summary>Starts the stand-in calendar server once, on a free loopback port, and points the plug-ins at it.</summary>
public static class CalendarServerSettings
{
    private static readonly Lazy<CalendarServer.CalendarServer> Server = new(() =>
    {
        // The expected lines read the sample's times on a machine clock set to UTC.
        Environment.SetEnvironmentVariable("TZ", "UTC");
        TimeZoneInfo.ClearCachedData();
        var server = CalendarServer.CalendarServer.Start(Path.Combine(AppContext.BaseDirectory, "sample.json"));
        foreach (var (name, value) in server.Settings)
            Environment.SetEnvironmentVariable(name, value);
        return server;
    });

    public static void Apply() => _ = Server.Value;
}
