using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

/// <summary>
///     Represents an AutomaticDestination with its timestamp.
///     The timestamp is the time when the file of the
///     jump list was created by Windows.
/// </summary>
public class AutomaticDestinationWithTimestamp
{
    /// <summary>
    ///     Represents an AutomaticDestination with its timestamp.
    ///     The timestamp is the time when the file of the
    ///     jump list was created by Windows.
    /// </summary>
    public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
    {
        // Keeps the destination paired with the jump-list file's creation time so entries can be
        // ordered by when they were written.
        AutomaticDestination = automaticDestination;
        Timestamp = timestamp;
    }

    /// <summary>
    ///     AutomaticDestination
    /// </summary>
    public AutomaticDestination AutomaticDestination { get; }

    /// <summary>
    ///     Timestamp
    /// </summary>
    public DateTime Timestamp { get; }
}
