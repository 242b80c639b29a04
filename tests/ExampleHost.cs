using Example;

namespace Tests;

/// <summary>Runs the example host's commands in-process, as its start command does.</summary>
public static class ExampleHost
{
    public static string[] Run(string input, params string[] args)
    {
        var output = new StringWriter();
        Program.Run(args, new StringReader(input), output);
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }
}
