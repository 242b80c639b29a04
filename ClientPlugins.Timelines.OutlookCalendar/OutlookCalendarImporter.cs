/*
 * Reads calendar items from a running or newly started Outlook instance through late-bound COM
 * calls and turns them into Activity objects for a time window. GetEvents attaches to the
 * application and builds one group per category. Then, for each requested calendar, it restricts
 * the items to the window, filters them again in code, assigns each a group and clips its times
 * before collecting it. GetAllCalendarFolders starts an instance and lets the recursive GetFolders
 * walk the folder tree, collecting folders of item kind 1 with backslash-joined paths. COM objects
 * are released with Marshal.ReleaseComObject once each is done, and the application object is
 * released in a finally block.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns one Activity per calendar item that passes the window tests, across the given
        /// calendars in list order. getNewGroup and getNewActivity supply fresh instances that are
        /// filled in here. useCategories chooses between grouping by the item's first category and
        /// grouping by subject, and dayStartShift only affects the test for all-day items.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            // Declared outside the try so the finally block can release whatever application
            // object was obtained, and skip the release when none was.
            object outlook = null;
            try
            {
                try
                {
                    try
                    {
                        // Attaches to an already running instance first; a new one is created only
                        // when attaching fails with a COMException.
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException ex)
                    {
                        // Only a FileNotFoundException that mentions the ProgID is logged and
                        // retried once; any other one propagates. A COMException from the retry
                        // still reaches the handler below, but a second FileNotFoundException
                        // propagates.
                        if (!ex.Message.Contains("Outlook.Application"))
                        {
                            throw;
                        }
                        ApplicationLog.WriteError(ex);
                        outlook = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException ex)
                {
                    ApplicationLog.WriteError(ex);
                    // No running instance could be reached, so a new one is started from the
                    // ProgID.
                    var type = Type.GetTypeFromProgID("Outlook.Application");
                    outlook = Activator.CreateInstance(type);
                }
                // The MAPI namespace is the entry point for both the categories and the calendar
                // folders used below.
                var nameSpace = outlook.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, outlook, new object[] { "MAPI" });
                var result = new List<Activity>();
                var outlookGroups = new OutlookGroups();
                try
                {
                    // Category groups are built once and shared by all calendars. DisplayName
                    // doubles as DisplayKey and SourceId, and it is the value GetGroup matches
                    // against.
                    var categories = (System.Collections.IEnumerable)nameSpace.GetType().InvokeMember("Categories", BindingFlags.GetProperty, null, nameSpace, Array.Empty<object>());
                    foreach (var cat in categories)
                    {
                        Group group = getNewGroup();
                        group.DisplayName = (cat.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, cat, Array.Empty<object>()).ToString());
                        // A category colour outside 0 to 25 throws ArgumentOutOfRangeException,
                        // which is caught below like a COMException, so the import still runs.
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)cat.GetType().InvokeMember("Color", BindingFlags.GetProperty, null, cat, Array.Empty<object>()));
                        group.DisplayKey = group.DisplayName;
                        group.SourceId = group.DisplayName;
                        outlookGroups.Add(group);
                    }
                    Marshal.ReleaseComObject(categories);
                }
                catch (Exception ex) when (ex is COMException || ex is ArgumentOutOfRangeException)
                {
                }
                // The window is first applied through Restrict, with both dates formatted by the
                // current culture's short "g" pattern, so seconds are dropped. Items starting at
                // or before to and ending after from pass. For example, with from 09:00 and to
                // 17:00, an item from 08:00 to 09:00 is excluded because its end is not after
                // from.
                var filter = "[Start] <= '" + to.ToString("g") + "' AND [End] > '" + from.ToString("g") + "'";
                foreach (var outlookCalendar in outlookCalendars)
                {
                    // A calendar without an id falls back to the namespace's default folder of
                    // kind 9; otherwise its folder is looked up by entry id.
                    var calendarFolder = outlookCalendar.OutlookCalendarId != null ? nameSpace.GetType().InvokeMember("GetFolderFromID", BindingFlags.InvokeMethod, null, nameSpace, new object[] { outlookCalendar.OutlookCalendarId }) : nameSpace.GetType().InvokeMember("GetDefaultFolder", BindingFlags.InvokeMethod, null, nameSpace, new object[] { 9 });
                    var outlookItems = calendarFolder.GetType().InvokeMember("Items", BindingFlags.GetProperty, null, calendarFolder, null);
                    // Each calendar gets its own fallback group carrying the calendar's name,
                    // colour and id. It is used for items whose first category matches no category
                    // group.
                    var calendarGroup = getNewGroup();
                    calendarGroup.Color = outlookCalendar.Color;
                    calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;
                    calendarGroup.DisplayName = outlookCalendar.Name;
                    calendarGroup.DisplayKey = calendarGroup.DisplayName;
                    // SetDefaultGroup removes the previous calendar's fallback from outlookGroups,
                    // so the category groups persist across calendars while the fallback changes.
                    outlookGroups.SetDefaultGroup(calendarGroup);
                    // Sorting by [Start] before turning on IncludeRecurrences and then calling
                    // Restrict makes the restricted set yield the individual occurrences of
                    // recurring items.
                    outlookItems.GetType().InvokeMember("Sort", BindingFlags.InvokeMethod, null, outlookItems, new object[] { "[Start]", false });
                    outlookItems.GetType().InvokeMember("IncludeRecurrences", BindingFlags.SetProperty, null, outlookItems, new object[] { true });
                    var restrictItems = outlookItems.GetType().InvokeMember("Restrict", BindingFlags.InvokeMethod, null, outlookItems, new object[] { filter });
                    var restrictItem = restrictItems.GetType().InvokeMember("GetFirst", BindingFlags.InvokeMethod, null, restrictItems, null);
                    // Subject groups are keyed by lower-cased subject and recreated per calendar,
                    // so the same subject in two calendars yields two separate groups.
                    var activityGroups = new Dictionary<string, Group>();
                    // Items are walked with GetFirst/GetNext, and null marks the end of the
                    // restricted set.
                    while (restrictItem != null)
                    {
                        var restrictStart = (DateTime)restrictItem.GetType().InvokeMember("Start", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>());
                        var restrictEnd = (DateTime)restrictItem.GetType().InvokeMember("End", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>());
                        var restrictIsAllday = (Boolean)restrictItem.GetType().InvokeMember("AllDayEvent", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>());
                        // The window is checked again in code. Timed items must overlap the open
                        // window and have positive length, so a zero-length item is dropped.
                        // All-day items are kept when their start, converted by
                        // FromUnshiftedDateTime, is not after the day start derived from from and
                        // dayStartShift.
                        if ((!restrictIsAllday && restrictStart < to && restrictEnd > from && restrictStart < restrictEnd) ||
                            (restrictIsAllday && restrictStart.FromUnshiftedDateTime() <= from.AsStartDate(dayStartShift)))
                        {
                            var restrictSubject = restrictItem.GetType().InvokeMember("Subject", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>()).ToString();
                            var location = restrictItem.GetType().InvokeMember("Location", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>()).ToString();
                            var categories = restrictItem.GetType().InvokeMember("Categories", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>()).ToString();
                            var body = restrictItem.GetType().InvokeMember("Body", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>()).ToString();
                            var entryId = restrictItem.GetType().InvokeMember("EntryID", BindingFlags.GetProperty, null, restrictItem, Array.Empty<object>()).ToString();
                            var activity = getNewActivity();
                            activity.SourceId = entryId;
                            // For example, subject "Standup" with location "Room 2" gives "Standup
                            // (Room 2)", while an empty location adds nothing.
                            activity.DisplayName = restrictSubject + (!string.IsNullOrEmpty(location) ? $" ({location})" : "");
                            if (useCategories)
                            {
                                // Categories is a semicolon-separated string. GetGroup uses only
                                // its first entry and falls back to this calendar's default group.
                                activity.Group = outlookGroups.GetGroup(categories);
                            }
                            else
                            {
                                var groupName = restrictSubject;
                                // Case is ignored when matching subjects, and the group keeps the
                                // casing of the first item seen. For example, "Standup" followed
                                // by "STANDUP" both land in a group named "Standup".
                                if (!activityGroups.ContainsKey(groupName.ToLower()))
                                {
                                    var activityGroup = getNewGroup();
                                    activityGroup.DisplayName = groupName;
                                    activityGroup.DisplayKey = activityGroup.DisplayName;
                                    activityGroup.Color = RandomColorGenerator.GetRandomColor(groupName);
                                    activityGroup.SourceId = groupName;
                                    activityGroups.Add(groupName.ToLower(), activityGroup);
                                }
                                
                                activity.Group = activityGroups[groupName.ToLower()];
                            }
                            activity.TooltipDescription = !string.IsNullOrEmpty(body) ? $@"Description: {body}" : "";
                            // The prefixed body is copied to a local before TooltipDescription is
                            // overwritten, so the details and the final tooltip are both built
                            // from the same text rather than from each other.
                            var tooltip = activity.TooltipDescription;
                            activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, tooltip);
                            activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, tooltip);
                            if (restrictIsAllday)
                            {
                                // All-day items cover the whole requested window instead of their
                                // own times, and they are flagged inactive.
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed items are clipped to the window. For example, with from
                                // 09:00, to 17:00 and an item from 08:30 to 10:00, the activity
                                // runs from 09:00 to 10:00.
                                activity.StartTime = from > restrictStart ? from : restrictStart;
                                activity.EndTime = to < restrictEnd ? to : restrictEnd;
                            }
                            result.Add(activity);
                        }
                        // Each item is released before the next is fetched, so only one item
                        // object is held at a time.
                        Marshal.ReleaseComObject(restrictItem);
                        restrictItem = restrictItems.GetType().InvokeMember("GetNext", BindingFlags.InvokeMethod, null, restrictItems, null);
                    }
                    // The restricted set, the items collection and the folder are released when
                    // this calendar is done, before the next calendar is opened.
                    Marshal.ReleaseComObject(restrictItems);
                    Marshal.ReleaseComObject(outlookItems);
                    Marshal.ReleaseComObject(calendarFolder);
                }
                
                Marshal.ReleaseComObject(nameSpace);
               
                return result.ToArray();
            }
            finally
            {
                // Runs on success and on failure, so the application object is released even when
                // a COM call above throws.
                if (outlook != null)
                {
                    Marshal.ReleaseComObject(outlook);
                }
            }
        }

        /// <summary>
        /// Always starts a new application instance, unlike GetEvents, which prefers a running one.
        /// It returns the kind-1 folders that GetFolders finds, in traversal order.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            var outlookType = Type.GetTypeFromProgID("Outlook.Application");
            var outlook = Activator.CreateInstance(outlookType);
            try
            {
                var nameSpace = outlook.GetType().InvokeMember("GetNamespace", BindingFlags.InvokeMethod, null, outlook, new object[] { "MAPI" });
                var folders = nameSpace.GetType().InvokeMember("Folders", BindingFlags.GetProperty, null, nameSpace, Array.Empty<object>());

                var resultList = new List<OutlookCalendarFolder>();
                // Starts at depth 0 with an empty parent path, so top-level names appear without a
                // leading backslash.
                GetFolders(resultList, "", folders, 0);

                Marshal.ReleaseComObject(nameSpace);
                Marshal.ReleaseComObject(folders);
                return resultList;
            }
            finally
            {
                if (outlook != null)
                {
                    Marshal.ReleaseComObject(outlook);
                }
                
            }
        }

        /// <summary>
        /// Appends folders of item kind 1 to list, walking each level with GetFirst/GetNext and
        /// recursing into subfolders. A folder is descended when it is itself of kind 1 or its
        /// depth is 0 or 1. For example, Root (depth 0), then Root\Calendar (depth 1, kind 1), then
        /// Root\Calendar\Team (depth 2) is found, but a kind-1 folder under a depth-2 folder of
        /// another kind is not.
        /// </summary>
        private static void GetFolders(List<OutlookCalendarFolder> list, string parentFolder, object folders, int depth)
        {
            object folder = folders.GetType().InvokeMember("GetFirst", BindingFlags.InvokeMethod, null, folders, null);

            while (folder != null)
            {
                try
                {
                    var defaultItemType = folder.GetType().InvokeMember("DefaultItemType", BindingFlags.GetProperty, null, folder, Array.Empty<object>());
                    var name = folder.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, folder, Array.Empty<object>());
                    if ((int)defaultItemType == 1)
                    {
                        var entryId = folder.GetType().InvokeMember("EntryID", BindingFlags.GetProperty, null, folder, Array.Empty<object>());
                        // The path is the name alone at top level, otherwise the parent path, a
                        // backslash and the name. The recursive call below builds its parent path
                        // by the same rule.
                        list.Add(new OutlookCalendarFolder() 
                        { 
                            Name = string.IsNullOrEmpty(parentFolder) ? name.ToString() : parentFolder + (@"\") + (name != null ? name.ToString() : null),
                            Id = entryId.ToString()
                        });
                    }
                    var subfolders = folder.GetType().InvokeMember("Folders", BindingFlags.GetProperty, null, folder, Array.Empty<object>());
                    if ((int)defaultItemType == 1 || depth <= 1)
                    {
                        GetFolders(list, string.IsNullOrEmpty(parentFolder) ? name.ToString() : parentFolder + (@"\") + (name != null ? name.ToString() : null), subfolders, depth + 1);
                    }
                    Marshal.ReleaseComObject(subfolders);
                }
                catch (Exception exc)
                {
                    // A failure on one folder, such as a property that cannot be read, is logged
                    // and that folder is skipped; its siblings are still visited.
                    ApplicationLog.WriteError(exc);
                }
                finally
                {
                    // Releasing and advancing in finally keeps an error on one folder from ending
                    // the walk or revisiting the same folder.
                    Marshal.ReleaseComObject(folder);
                    folder = folders.GetType().InvokeMember("GetNext", BindingFlags.InvokeMethod, null, folders, null);
                }
            }
        }
    }
}
