/*
 * Timeline subtype that keeps its calendar list and category flag in the base Properties
 * dictionary, writing a default back on the first read of a missing value.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarTimeline(
    TimelineType timelineType,
    string typeName,
    string genericTypeName,
    Func<Timeline, string> getDefaultDisplayName)
    : Finkit.ManicTime.Plugins.Timelines.Timeline(timelineType, typeName, genericTypeName, getDefaultDisplayName)
{
    public List<OutlookCalendar> OutlookCalendars
    {
        // If nothing is stored, the setter saves a new empty list and that same list is returned,
        // so callers can add to it directly.
        get => base.GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ?? (OutlookCalendars = new List<OutlookCalendar>());
        set => Properties["OutlookCalendars"] = value;
    }

    public bool UseCategories
    {
        // A missing value reads as true and is stored from then on.
        get => base.GetPropertyValueOrDefault<bool?>("UseCategories") ?? (UseCategories = true);
        set => Properties["UseCategories"] = value;
    }
}
