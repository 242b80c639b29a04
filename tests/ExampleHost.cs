using Example;

namespace Tests;

/// <summary>Runs the example host's commands in-process, as its start command does.</summary>
public static class ExampleHost
{
    /// <summary>The command's output lines; without --data first, the host gets a new data folder.</summary>
    public static string[] Run(string input, params string[] args) => Run(new StringReader(input), args);

    public static string[] Run(TextReader input, params string[] args)
    {
        var output = new StringWriter();
        Program.Run(args.FirstOrDefault() == "--data" ? args : ["--data", NewFolder(), .. args], input, output);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>A new empty folder for one test's files.</summary>
    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "plugin-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public static string TimelineFile(string json)
    {
        var path = Path.Combine(NewFolder(), "timeline.json");
        File.WriteAllText(path, json);
        return path;
    }
}
