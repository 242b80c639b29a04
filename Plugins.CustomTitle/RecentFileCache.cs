using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

/// <summary>
///     Remembers the document of the last window, while that window keeps its title.
/// </summary>
public class RecentFileCache
{
    /// <summary>
    ///     How many jump-list misses for one window are tried before the miss is cached.
    /// </summary>
    private const int MaxJumpListFileRetries = 3;

    private (string processName, int? processId, string windowTitle) _window;
    private DocumentInfo? _document;
    private int _jumpListFileRetries;

    /// <summary>
    ///     The cached document when the application is the same window with the same title;
    ///     otherwise the cache and the retry count are cleared and null is returned.
    /// </summary>
    public DocumentInfo? GetOrClearFromCache(ApplicationInfo application)
    {
        var window = (application.ProcessName, application.ProcessId, application.WindowTitle);
        if (window != _window)
        {
            _window = window;
            _document = null;
            _jumpListFileRetries = 0;
        }

        return _document;
    }

    public void Cache(ApplicationInfo application, DocumentInfo document)
    {
        _window = (application.ProcessName, application.ProcessId, application.WindowTitle);
        _document = document;
    }

    /// <summary>
    ///     Counts one more try when asked to, and tells whether the tries for this window are used up.
    /// </summary>
    public bool CheckJumpListFileRetryExceeded(bool countTry)
    {
        if (countTry)
        {
            _jumpListFileRetries++;
        }

        return _jumpListFileRetries > MaxJumpListFileRetries;
    }
}
