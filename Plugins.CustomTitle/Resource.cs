using System;

namespace Plugins.CustomTitle;

/// <summary>
///     Texts the plug-in ships.
/// </summary>
public static class Resource
{
    /// <summary>
    ///     The content of a new user rules file: comments that say what the columns are.
    /// </summary>
    public static readonly string DefaultRulesFileContent = string.Join(Environment.NewLine,
        "# Custom title rules, one rule per line, columns separated by a tab:",
        "# process name, title pattern (a regular expression), then optionally",
        "# document pattern, title template and document template ($1 stands for a pattern's first group).",
        "# Lines starting with # are comments.",
        "");
}
