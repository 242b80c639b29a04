using Plugins.CustomTitle;

namespace Tests;

public class CustomTitleTests
{
    /// <summary>
    /// The user rules file, relative to the data folder given with --data. The start-up move tests
    /// expect the rules to end up here.
    /// </summary>
    public static string UserRules(string data) => Path.Combine(data, "Plugins", "Plugins.CustomTitle", "customtitle.user.txt");

    /// <summary>
    /// Writes a rules file at the older location and returns its path, so a test can check that
    /// start-up removed it.
    /// </summary>
    private static string OldRules(string data, string text)
    {
        var path = Path.Combine(data, "Plugins", "CustomTitle", "CustomTitle.Rules.csv");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    private static string DataWithRules(string rules)
    {
        var data = ExampleHost.NewFolder();
        Directory.CreateDirectory(Path.GetDirectoryName(UserRules(data))!);
        // A raw literal keeps the source file's line breaks. Normalising them means the rules file
        // has the platform's line endings whatever the checkout did.
        File.WriteAllText(UserRules(data), rules.ReplaceLineEndings());
        return data;
    }

    [Fact]
    public void StartMovesUserRulesFromTheOldPlaceAndDropsDefaultOnes()
    {
        var moved = ExampleHost.NewFolder();
        var oldUserRules = OldRules(moved, "notepad\t(.*) - Notepad");
        var dropped = ExampleHost.NewFolder();
        // An old file whose content equals the shipped defaults is removed as well, and the user
        // file then holds the defaults only once.
        var oldDefaultRules = OldRules(dropped, Resource.DefaultRulesFileContent);

        // Empty input with the "plugins" command only starts the host, which is enough to trigger
        // the move.
        ExampleHost.Run("", "--data", moved, "plugins");
        ExampleHost.Run("", "--data", dropped, "plugins");

        Assert.False(File.Exists(oldUserRules));
        Assert.Equal("notepad\t(.*) - Notepad", File.ReadAllText(UserRules(moved)));
        Assert.False(File.Exists(oldDefaultRules));
        Assert.Equal(Resource.DefaultRulesFileContent, File.ReadAllText(UserRules(dropped)));
    }

    [Fact]
    public void RulesTurnTitlesIntoDocuments()
    {
        // The comment line, the blank line and the line without a tab carry no rule. Columns:
        // process, title pattern, optional path pattern, optional name template, optional path
        // template.
        var data = DataWithRules("""
            # comment	with a tab

            no tab on this line
            edit	^(?:\[(.*)\]|(.*) - Edit)$
            edit	^\((.*)\)$	^\((.*)\)$	$1!
            edit	^Project (.*): (.*)$	: (.*)$
            code	(.*) - (.*) - Code	(.*) - (.*) - Code	$2	$2/$1
            """);

        // Input lines are process, id and title separated by tabs. The first matching rule for the
        // process wins, and a title no rule matches gives "no document".
        var lines = ExampleHost.Run("edit\t1\ta.txt - Edit\nedit\t2\t[b.txt]\nedit\t3\t(c)\nedit\t4\tProject x: y.txt\nedit\t5\tnothing\n" +
                                    "code\t6\tmain.cs - shop - Code\ncode\t6\tsettings\nwordpad\t7\tx - WordPad\n", "--data", data, "document");

        // Worked examples: "(c)" fits the second edit rule, so $1! gives the name "c!" and the
        // path pattern gives "c". "main.cs - shop - Code" gives the name $2 = "shop" and the path
        // $2/$1 = "shop/main.cs".
        Assert.Equal([
            "a.txt | a.txt | CustomProcessData1_v1",
            "b.txt | b.txt | CustomProcessData1_v1",
            "c! | c | CustomProcessData1_v1",
            "x | y.txt | CustomProcessData1_v1",
            "no document",
            "shop | shop/main.cs | CustomProcessData1_v1",
            "no document",
            "no document"], lines);
    }

    [Fact]
    public void AnEditOfTheUserRulesIsPickedUpByTheNextLine()
    {
        var data = DataWithRules("notepad\t(.*) - Notepad");
        var steps = new Queue<Func<string>>([
            () => "wordpad\t1\tletter.rtf - WordPad",
            () =>
            {
                File.AppendAllText(UserRules(data), Environment.NewLine + "wordpad\t(.*) - WordPad");
                // Gives the host time to see the appended rule before the second line is read.
                Thread.Sleep(1000);
                return "wordpad\t1\tletter.rtf - WordPad";
            }]);

        var lines = ExampleHost.Run(new StepReader(steps), "--data", data, "document");

        Assert.Equal(["no document", "letter.rtf | letter.rtf | CustomProcessData1_v1"], lines);
    }

    [Fact]
    public void JumpListGivesTheRecentFilesFullPath()
    {
        var config = ExampleHost.NewFolder();
        // letter.rtf is listed under two folders; the entry dated later (C:\Docs) is the one
        // expected. other.rtf is not listed, so its path stays the bare name.
        JumpListFile.Write(Path.Combine(config, "Microsoft", "Windows", "Recent", "AutomaticDestinations", "1.automaticDestinations-ms"),
            (@"C:\Old\letter.rtf", new DateTime(2026, 12, 1)), (@"C:\Docs\letter.rtf", new DateTime(2026, 12, 13)), (@"C:\Docs\notes.txt", new DateTime(2026, 12, 10)));
        var data = DataWithRules("wordpad\t(.*) - WordPad");
        const string input = "wordpad\t1\tletter.rtf - WordPad\nwordpad\t1\tother.rtf - WordPad\n";
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // Environment variables are process-wide, so the old value is restored in finally for the
        // other tests.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            Assert.Equal(["letter.rtf | C:\\Docs\\letter.rtf | CustomProcessData1_v1", "other.rtf | other.rtf | CustomProcessData1_v1"],
                ExampleHost.Run(input, "--data", data, "--set", "CustomTitleEnabled=true", "document"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        }
    }

    private class StepReader(Queue<Func<string>> steps) : TextReader
    {
        /// <summary>
        /// Each ReadLine runs the next step, so a step's side effect happens just when the host
        /// asks for that line. Null after the last step ends the input.
        /// </summary>
        public override string ReadLine() => steps.TryDequeue(out var step) ? step() : null;
    }
}
