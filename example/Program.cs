// The example host's commands: list what the plug-ins registered, ask the document retrievers
// about windows, and load a timeline's activities through its day-view loader or activity fetcher.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Example;

public static class Program
{
    private const string Usage =
        "usage: example [--data DIR] [--set NAME=VALUE]... plugins | document | day TYPE TIMELINE.json FROM TO | fetch TYPE TIMELINE.json START END";

    public static int Main(string[] args) => Run(args, Console.In, Console.Out);

    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        var dataDir = Path.Combine(Environment.CurrentDirectory, "data");
        var settings = new Dictionary<string, string>();
        var i = 0;
        // Options come in NAME VALUE pairs before the command. A lone trailing option is taken as
        // the command and ends in the usage message.
        for (; i < args.Length - 1 && args[i].StartsWith("--"); i += 2)
        {
            if (args[i] == "--data")
                dataDir = Path.GetFullPath(args[i + 1]);
            else if (args[i] == "--set" && args[i + 1].Split('=', 2) is [var name, var value])
                settings[name] = value;
            else
                return Fail(output, Usage);
        }
        var command = args.Skip(i).ToArray();
        if (command.Length == 0)
            return Fail(output, Usage);

        // The host, and so every plug-in, is created before the command is checked.
        var host = new PluginHost(dataDir, settings);
        try
        {
            switch (command)
            {
                case ["plugins"]:
                    ListPlugins(host, output);
                    return 0;
                case ["document"]:
                    AskRetrievers(host, input, output);
                    return 0;
                case ["day", var type, var json, var from, var to]:
                    return LoadDay(host, CreateTimeline(host, type, json), ParseTime(from), ParseTime(to), output);
                case ["fetch", var type, var json, var start, var end]:
                    return Fetch(host, CreateTimeline(host, type, json), DayNumber(start), DayNumber(end), output);
                default:
                    return Fail(output, Usage);
            }
        }
        finally
        {
            // Runs on every return and on exceptions from the commands.
            foreach (var plugin in host.Plugins.OfType<IDisposable>())
                plugin.Dispose();
        }
    }

    private static void ListPlugins(PluginHost host, TextWriter output)
    {
        var registry = host.Registry;
        foreach (var type in registry.TimelineTypes)
            output.WriteLine($"timeline type {type.TypeName} \"{type.GetDefaultDisplayName()}\"{(type.AllowMultipleInstances ? ", multiple instances" : "")}");
        foreach (var source in registry.SourceTypes)
        {
            // The wizard's model type is taken as the first generic argument of the registered
            // factory's type.
            var wizard = registry.AddTimelineViewModelFactories.GetValueOrDefault(source.Name)?.GetType().GetGenericArguments()[0];
            output.WriteLine($"source type {source.Name} \"{source.GetName()}\": loader {Name(registry.DayViewLoaders.GetValueOrDefault(source.Name))}, " +
                             $"fetcher {Name(registry.ActivityFetchers.GetValueOrDefault(source.Name))}, wizard {wizard?.Name ?? "none"}");
        }
        foreach (var retriever in host.DocumentRetrievers)
        {
            var attribute = retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>();
            output.WriteLine($"document retriever {retriever.GetType().FullName}, cache {attribute?.DocumentCacheOption}, call order {attribute?.CallOrder}");
        }
    }

    private static string Name(object o) => o?.GetType().Name ?? "none";

    /// <summary>Each line PROCESS TAB PID TAB TITLE is answered as it comes, by the first retriever that knows the window.</summary>
    private static void AskRetrievers(PluginHost host, TextReader input, TextWriter output)
    {
        // Reads until input ends. Flushing after each answer lets a piped reader see it at once.
        while (input.ReadLine() is { } line)
        {
            // At most three fields, so tabs inside the title are kept. A missing or non-numeric
            // PID gives null, and a missing title gives "".
            var fields = line.Split('\t', 3);
            var application = new ApplicationInfo
            {
                ProcessName = fields[0],
                ProcessId = fields.Length > 1 && int.TryParse(fields[1], out var id) ? id : null,
                WindowTitle = fields.Length > 2 ? fields[2] : ""
            };
            output.WriteLine(Document(host, application));
            output.Flush();
        }
    }

    private static string Document(PluginHost host, ApplicationInfo application)
    {
        foreach (var retriever in host.DocumentRetrievers)
        {
            try
            {
                // A null answer passes the window to the next retriever. An exception ends the
                // search and is reported, so later retrievers are not asked.
                if (retriever.GetDocument(application) is { } document)
                    return $"{document.DocumentGroupName} | {document.DocumentName} | {document.DocumentType}";
            }
            catch (Exception e)
            {
                return $"error from {retriever.GetType().Name}: {Describe(e)}";
            }
        }
        return "no document";
    }

    private static Timeline CreateTimeline(PluginHost host, string type, string jsonPath)
    {
        var timeline = host.Registry.Create(type, "");
        using var json = JsonDocument.Parse(File.ReadAllText(jsonPath));
        foreach (var member in json.RootElement.EnumerateObject())
        {
            // The name match is case-sensitive. Members without a public settable property go into
            // Properties: strings as string, others as a cloned JsonElement that outlives the
            // disposed document.
            var property = timeline.GetType().GetProperty(member.Name);
            if (property?.SetMethod?.IsPublic == true)
                property.SetValue(timeline, member.Value.Deserialize(property.PropertyType));
            else
                timeline.Properties[member.Name] = member.Value.ValueKind == JsonValueKind.String ? member.Value.GetString() : member.Value.Clone();
        }
        return timeline;
    }

    private static int LoadDay(PluginHost host, Timeline timeline, DateTime from, DateTime to, TextWriter output)
    {
        // A type with no day-view loader throws KeyNotFoundException here.
        var loader = host.Registry.DayViewLoaders[timeline.TypeName];
        var results = new Dictionary<Timeline, (DayViewLoadResult Result, Exception Error)>();
        using var done = new ManualResetEventSlim();
        loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp }, from, to, (loaded, error) =>
        {
            // The callback may run on another thread and more than once, so results is locked and
            // the event is set once the one timeline has an entry.
            lock (results)
            {
                foreach (var (key, result) in loaded)
                    results[key] = (result, error);
                if (results.Count == 1)
                    done.Set();
            }
        });
        // Gives up after two minutes without a result.
        if (!done.Wait(TimeSpan.FromMinutes(2)))
            return Fail(output, $"{timeline.DisplayName}: no result");
        var (dayResult, dayError) = results[timeline];
        // A null result means the load failed; the error passed with it is reported.
        if (dayResult == null)
            return Fail(output, $"{timeline.DisplayName}: error: {Describe(dayError)}");
        foreach (var activity in dayResult.Activities)
            Print(activity, output);
        return 0;
    }

    private static int Fetch(PluginHost host, Timeline timeline, int startDate, int endDate, TextWriter output)
    {
        var fetcher = host.Registry.ActivityFetchers[timeline.TypeName];
        try
        {
            // Enumeration is lazy, so errors raised while fetching are caught here. Activities
            // printed before the error stay printed.
            foreach (var activity in fetcher.Enumerate(timeline, startDate, endDate, null, DefaultNodeBehavior.Include))
                Print(activity, output);
        }
        catch (Exception e)
        {
            return Fail(output, $"{timeline.DisplayName}: error: {Describe(e)}");
        }
        return 0;
    }

    private static void Print(Activity activity, TextWriter output) =>
        output.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm}  {activity.EndTime:yyyy-MM-dd HH:mm}  [{activity.Group?.DisplayName}]  {activity.DisplayName}");

    /// <summary>The host's int date for a day given as yyyyMMdd: its day number.</summary>
    private static int DayNumber(string text) => DateOnly.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture).DayNumber;

    /// <summary>
    /// Text without an offset is read as local time. Text with an offset is converted to local
    /// time.
    /// </summary>
    private static DateTime ParseTime(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

    private static string Describe(Exception e)
    {
        // Follows only the first inner exception at each level.
        while (e is AggregateException { InnerException: { } inner })
            e = inner;
        return $"{e.GetType().Name}: {e.Message}";
    }

    private static int Fail(TextWriter output, string message)
    {
        output.WriteLine(message);
        return 1;
    }
}
