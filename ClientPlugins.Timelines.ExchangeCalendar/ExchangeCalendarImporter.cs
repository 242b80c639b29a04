/*
 * Turns calendar events into ManicTime activities for one timeline over a from–to range. GetEvents
 * picks the source. When the timeline's properties hold both a user name and a stored password, it
 * queries the legacy Exchange Web Services calendar. Otherwise it needs an access token and
 * queries Office 365 together with the mailbox time zone setting. Each path hands the raw items to
 * its own builder, which drops items outside the range, puts every activity in one "Exchange"
 * group and builds display text from subject, location and categories.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        /// <summary>
        /// Both services are asked for a window two days before from to one day after to, so the
        /// builders receive more items than the range covers and must filter them. A timeline with
        /// a password but no user name falls through to the token path.
        /// </summary>
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalendarService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            object passwordObject;
            if (timeline.Properties.TryGetValue("UserPassword", out passwordObject))
            {
                object userNameObject;
                if (timeline.Properties.TryGetValue("UserName", out userNameObject))
                {
                    var events = ExchangeCalendarService.GetCalendarItems((string)userNameObject, decryptPassword((string)passwordObject), from.AddDays(-2), to.AddDays(1));
                    return CreateExchangeWebServicesActivities(getNewActivity, getNewGroup, events.ToArray(), from, to, dayStartShift);
                }
            }

            // Reached when the credential pair is incomplete; without an access token no fetch is
            // possible, so the call fails.
            if (timeline.AccessToken == null)
            {
                throw new Exception("Timeline not logged in into a third party service, which the timeline needs...");
            }

            // Both asynchronous calls are blocked on with Result, so this method is synchronous
            // and a failed request surfaces here as an AggregateException.
            var result = office365CalendarService.GetCalendarItems(from.AddDays(-2), to.AddDays(1), timeline).Result;
            var office365timeZone = office365CalendarService.GetTimezoneSetting(timeline).Result;

            return CreateExchangeActivities(getNewActivity, getNewGroup, result, from, to, dayStartShift, office365timeZone);
        }

        /// <summary>
        /// Timed items get their times from CalendarItemService.GetTimes in the mailbox time zone,
        /// and a null result from it drops the item.
        /// </summary>
        private static Activity[] CreateExchangeActivities(Func<Activity> getNewActivity, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup, CalendarItem[] events, DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone office365timeZone)
        {
            var activities = new List<Activity>();
            // FindSystemTimeZoneById throws when the mailbox's time zone id is unknown on this
            // machine, which aborts the whole import.
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(office365timeZone.TimeZone);
            // One group is created per call and shared by every activity, so all events get the
            // same name, source id and blue colour.
            var group = getNewGroup();
            group.DisplayName = group.DisplayKey = "Exchange";
            group.SourceId = "Exchange";
            group.Color = Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(0, 0, 204);

            foreach (var eventItem in events)
            {
                string subject;
                // An all-day item is kept only when its start equals from shifted by
                // dayStartShift, so all-day items of the other fetched days are dropped; all-day
                // items bypass the null-time check below.
                if (eventItem.IsAllDay && eventItem.Start.DateTime != from.GetShiftedTime(dayStartShift))
                {
                    continue;
                }

                var time = CalendarItemService.GetTimes(eventItem, timeZone, from, to);
                if (!eventItem.IsAllDay && time == null)
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = eventItem.Id;
                // Example: subject Review, location Room 2 and categories A and B give "Review
                // [Room 2] (Categories: A; B)"; an empty location or category list adds nothing.
                activity.DisplayName = eventItem.Subject + (!string.IsNullOrEmpty(eventItem.Location?.DisplayName) ? $" [{eventItem.Location.DisplayName}]" : "") + (eventItem.Categories != null && eventItem.Categories.Count > 0 ? $" (Categories: {string.Join("; ", eventItem.Categories)})" : "");
                subject = eventItem.Subject;

                if (eventItem.IsAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    activity.StartTime = time.StartTime;
                    activity.EndTime = time.EndTime;
                }

                activity.Group = group;
                activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, subject);
                activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, subject);

                activities.Add(activity);
            }

            return activities.ToArray();
        }

        /// <summary>
        /// Builds activities from legacy Exchange Web Services items, converting their times with
        /// ToLocalTime instead of a mailbox time zone and clipping timed items itself.
        /// </summary>
        private static Activity[] CreateExchangeWebServicesActivities(Func<Activity> getNewActivity, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup, CalendarItemType[] events, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            var group = getNewGroup();
            group.DisplayName = group.DisplayKey = "Exchange";
            group.SourceId = "Exchange";
            group.Color = Finkit.ManicTime.Shared.Helpers.ColorHelper.RgbValuesToColor(0, 0, 204);

            foreach (var eventItem in events)
            {
                if (eventItem.IsAllDayEvent && eventItem.Start.ToLocalTime() != from.GetShiftedTime(dayStartShift))
                {
                    continue;
                }

                // Timed events that do not overlap the range, such as those of the neighbouring
                // fetched days, are skipped.
                if (!eventItem.IsAllDayEvent && (eventItem.End.ToLocalTime() <= from || eventItem.Start.ToLocalTime() >= to))
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = eventItem.ItemId.Id;
                // Categories are joined with a comma here, while the Office 365 builder joins them
                // with a semicolon.
                activity.DisplayName = eventItem.Subject + (!string.IsNullOrEmpty(eventItem.Location) ? $" [{eventItem.Location}]" : "") + (eventItem.Categories != null && eventItem.Categories.Length > 0 ? $" (Categories: {string.Join(", ", eventItem.Categories)})" : "");

                if (eventItem.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Timed events are clipped to the range.
                    activity.StartTime = from > eventItem.Start.ToLocalTime() ? from : eventItem.Start.ToLocalTime();
                    // Example: an event from 17:00 to 19:00 with a range ending at 18:00 ends at
                    // 18:00, so with the start clip the activity never leaves the range.
                    activity.EndTime = to < eventItem.End.ToLocalTime() ? to : eventItem.End.ToLocalTime();
                }

                activity.Group = group;
                var subject = eventItem.Subject;
                activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, subject);
                activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, subject);
                activities.Add(activity);
            }

            return activities.ToArray();
        }
    }
}
