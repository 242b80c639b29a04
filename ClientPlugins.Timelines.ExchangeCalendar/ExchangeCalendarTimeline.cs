/*
 * Describes a calendar timeline whose settings are kept in the base timeline's Properties
 * dictionary rather than in fields: its colour, its access token and token cache with the cache's
 * format, an expiry text and the chosen calendar id. Each setter writes an entry there, and each
 * getter reads the same entry back.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar {
  using System;
  using Finkit.ManicTime.Plugins.Timelines;


  public class ExchangeCalendarTimeline : Timeline {
    /// <summary>
    /// The colour of a new timeline, the blue of the importer's "Exchange" group.
    /// </summary>
    public const int DefaultColor = unchecked((int)0xFF0000CC);

    /// <summary>
    /// Each key comes from nameof, so renaming a property changes the key it is stored under, and
    /// values saved under the old name would no longer be read.
    /// </summary>
    public int Color {
      get => this.GetPropertyValueOrDefault<int>(nameof(this.Color));

      set => this.Properties[nameof(this.Color)] = value;
    }


    public string AccessToken {
      get => this.GetPropertyValueOrDefault<string>(nameof(this.AccessToken));

      set => this.Properties[nameof(this.AccessToken)] = value;
    }


    public int[] SerializedTokenCache {
      get => this.GetPropertyValueOrDefault<int[]>(nameof(this.SerializedTokenCache));

      set => this.Properties[nameof(this.SerializedTokenCache)] = value;
    }


    /// <summary>
    /// Kept as a string, so any parsing of it into a time is left to callers.
    /// </summary>
    public string ValidUntilUtc {
      get => this.GetPropertyValueOrDefault<string>(nameof(this.ValidUntilUtc));

      set => this.Properties[nameof(this.ValidUntilUtc)] = value;
    }


    public string SerializedTokenCacheFormat {
      get => this.GetPropertyValueOrDefault<string>(nameof(this.SerializedTokenCacheFormat));

      set => this.Properties[nameof(this.SerializedTokenCacheFormat)] = value;
    }


    public string ExchangeCalendarId {
      get => this.GetPropertyValueOrDefault<string>(nameof(this.ExchangeCalendarId));

      set => this.Properties[nameof(this.ExchangeCalendarId)] = value;
    }


    public ExchangeCalendarTimeline(
      TimelineType timelineType,
      string typeName,
      string genericTypeName,
      Func<Timeline, string> getDefaultDisplayName
    )
      : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) { }
  }
}
