/*
 * Turns a process's window title into a document group and document name using tab-separated regex
 * rules from a shared rules file and a per-user rules file. GetDocument first checks a
 * RecentFileCache, then tries each rule for the process in order, taking the group from the title
 * pattern and the name from the document pattern or the group itself; the first rule giving a
 * non-empty group wins. When the jump-list retriever is enabled, a recent file path it returns
 * replaces the document name. Rules load lazily, and the watcher's Changed event clears them so
 * the next call reloads. One lock guards the rules, the cache and the watcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using JumpList;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle {
  [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Never, CallOrder = 11)]
  public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable {
    private readonly string commonRulesDir;
    private readonly string localRulesDir;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly RecentFileCache cache;

    /// <summary>
    /// The first read also starts the file watcher; since the path is then stored, later reads
    /// never start another.
    /// </summary>
    private string localRulesFilePath {
      get {
        if (rulesFilePath == null) {
          rulesFilePath = GetLocalRulesFilePath();
          ListenForChanges();
        }
        return rulesFilePath;
      }
    }

    private string commonRulesFilePath => commonRulesFile ?? (commonRulesFile = GetCommonRulesFilePath());

    private TitleRule[] rules {
      get {
        if (loadedRules == null) {
          // Local rules come first, so for the same process a user rule is tried before a common
          // one. TitleRule defines no equality, so Union compares by reference and identical lines
          // from both files are both kept. LoadRules returns an empty array on failure, so this is
          // never null.
          loadedRules = LoadRules(localRulesFilePath).Union(LoadRules(commonRulesFilePath)).ToArray();
        }
        return loadedRules;
      }
    }

    private class TitleRule {
      public string ProcessName { get; set; }
      public string TitlePattern { get; set; }
      public string DocumentPattern { get; set; }
      public string TitleReplacement { get; set; }
      public string DocumentReplacement { get; set; }
    }

    private readonly object lockObject = new object();

    private CustomTitleFileWatcher watcher;
    private TitleRule[] loadedRules;
    private string rulesFilePath;
    private string commonRulesFile;

    public CustomTitleRetreiver(string commonRulesDir, string localRulesDir,
                                JumpListRecentFileRetriever jumpListRecentFileRetriever) {
      this.commonRulesDir = commonRulesDir;
      this.localRulesDir = localRulesDir;
      this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
      cache = new RecentFileCache();
    }

    public string GetCommonRulesFilePath() {
      return Path.Combine(commonRulesDir, "customtitle.txt");
    }

    public string GetLocalRulesFilePath() {
      return Path.Combine(localRulesDir, "customtitle.user.txt");
    }

    public DocumentInfo GetDocument(ApplicationInfo application) {
      lock (lockObject) {
        if (rules != null) {
          // A cache hit returns before any regex work is done.
          var doc = cache.GetOrClearFromCache(application);
          if (doc != null) {
            return doc;
          }
          foreach (var rule in rules.Where(r => string.Equals(application.ProcessName, r.ProcessName, StringComparison.InvariantCultureIgnoreCase))) {
            var groupName = "";
            var documentName = "";
            // With a replacement template, the rule is skipped unless the pattern matches the
            // title.
            if (rule.TitleReplacement != null) {
              if (!TryMatchRegexTemplatesFromTitles(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out var val)) {
                continue;
              }
              groupName = val;
            }
            else {
              // Without a template, a failed match just leaves groupName empty; the rule is then
              // passed over by the empty-group check below rather than by continue.
              var match = Regex.Match(application.WindowTitle, rule.TitlePattern);
              if (match.Success && match.Groups.Count >= 2) {
                // get first group that is nonempty, if any (useful when you want to match different patterns)
                for (var i = 1; i < match.Groups.Count; i++) {
                  groupName = match.Groups[i].ToString().Trim();
                  if (!string.IsNullOrEmpty(groupName)) {
                    break;
                  }
                }
              }
            }
            if (rule.DocumentPattern != null) {
              if (rule.DocumentReplacement != null) {
                if (!TryMatchRegexTemplatesFromTitles(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out var val)) {
                  continue;
                }
                documentName = val;
              }
              else {
                var match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                if (match.Success && match.Groups.Count >= 2) {
                  // get first group that is nonempty, if any (useful when you want to match different patterns)
                  for (var i = 1; i < match.Groups.Count; i++) {
                    documentName = match.Groups[i].ToString().Trim();
                    if (!string.IsNullOrEmpty(documentName)) {
                      break;
                    }
                  }
                }
              }
            }
            else {
              documentName = groupName;
            }

            // A rule whose document pattern matched but whose title pattern gave nothing is
            // ignored, and the next rule is tried.
            if (!string.IsNullOrEmpty(groupName)) {
              if (jumpListRecentFileRetriever.IsEnabled) {
                // Needs application.ProcessId to have a value, since .Value throws on a null
                // nullable.
                var (recentFilePathDocument, canCache) =
                  jumpListRecentFileRetriever.GetRecentFilePathDocument(groupName, application.ProcessId!.Value);
                doc = new DocumentInfo { DocumentGroupName = groupName, DocumentName = (recentFilePathDocument ?? documentName), DocumentType = $"CustomProcessData1_v{Version.PluginVersion}" };
                if (canCache) {
                  // A result without a recent file path is cached only once
                  // CheckJumpListFileRetryExceeded(true) returns true, so until then the jump-list
                  // lookup runs again on later calls.
                  if (recentFilePathDocument != null || cache.CheckJumpListFileRetryExceeded(true)) {
                    cache.Cache(application, doc);
                  }
                }
              }
              else {
                doc = new DocumentInfo { DocumentGroupName = groupName, DocumentName = documentName, DocumentType = $"CustomProcessData1_v{Version.PluginVersion}" };
                cache.Cache(application, doc);
              }

              return doc;
            }
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Regex.Replace returns the title unchanged when nothing matches, so counting evaluator calls
    /// is how a match is detected. Result expands $1 or ${name} in the template, and unmatched
    /// parts of the title stay in the output: pattern "(.*) - Editor" with "$1" turns "a.txt -
    /// Editor" into "a.txt".
    /// </summary>
    private bool TryMatchRegexTemplatesFromTitles(string title, string windowTitleRegex, string template, out string result) {
      var matchCount = 0;
      result = Regex.Replace(title, windowTitleRegex, m => {
        matchCount++;
        return m.Result(template);
      });
      return matchCount > 0;
    }

    public void Dispose() {
      lock (lockObject) {
        StopListenForChanges();
      }
    }

    /// <summary>
    /// Errors are only logged; the rules already loaded still work, they just won't reload on
    /// edits.
    /// </summary>
    private void ListenForChanges() {
      try {
        StopListenForChanges();
        // rulesFilePath is already set by the property before this runs, so reading
        // localRulesFilePath here does not recurse.
        watcher = new CustomTitleFileWatcher(localRulesFilePath);
        watcher.Start();
        watcher.Changed += WatcherChanged;
      }
      catch (Exception e) {
        ApplicationLog.WriteError(e);
      }
    }

    private void StopListenForChanges() {
      if (watcher != null) {
        watcher.Changed -= WatcherChanged;
        watcher.Stop();
        watcher = null;
      }
    }

    private void WatcherChanged(object sender, EventArgs e) {
      lock (lockObject) {
        // The next read of rules reloads both files, not only the user file.
        loadedRules = null;
      }
    }

    /// <summary>
    /// Each line holds process name, title pattern, then optional document pattern, title
    /// replacement and document replacement, separated by tabs. Lines starting with "#" or without
    /// a tab after the first character are dropped, so x[1] always exists. A missing file leaves
    /// text empty and yields no rules.
    /// </summary>
    private static TitleRule[] LoadRules(string filePath) {
      try {
        var text = string.Empty;
        IOHelper.PerformIOActionWithRetry(() => {
          if (File.Exists(filePath)) {
            text = File.ReadAllText(filePath, Encoding.UTF8);
          }
        });

        // Lines end in "\r\n" or a bare '\n', whatever the system's own line ending.
        var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        return lines
          .Where(x => !x.StartsWith("#") && x.IndexOfAny(new[] { '\t' }) > 0)
          .Select(x => x.Split('\t'))
          .Select(x => new TitleRule {
            ProcessName = x[0].Trim(),
            TitlePattern = x[1].Trim(),
            DocumentPattern = GetTrimmedPart(x, 2),
            TitleReplacement = GetTrimmedPart(x, 3),
            DocumentReplacement = GetTrimmedPart(x, 4)
          })
          .ToArray();
      }
      catch (Exception e) {
        // Any error yields an empty set for this file alone; the other file still loads.
        ApplicationLog.WriteError(e);
        return new TitleRule[0];
      }
    }

    /// <summary>
    /// Missing or blank columns become null, which is what GetDocument tests: for "a\tb\t\t$1",
    /// index 2 gives null and index 3 gives "$1".
    /// </summary>
    internal static string GetTrimmedPart(string[] parts, int index) =>
      parts.Length > index && parts[index]?.Trim() is { } str && !string.IsNullOrEmpty(str) ? str : null;
  }
}
