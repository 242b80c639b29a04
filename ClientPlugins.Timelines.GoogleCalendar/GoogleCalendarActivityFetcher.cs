/*
 * Supplies activities for a Google Calendar timeline by asking the importer for one day of events
 * at a time, from the end date back to the start date. Each day's bounds are shifted by the global
 * day-start setting, and the events are yielded latest-ending first.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            this._timelineEntityFactory = timelineEntityFactory;
            this._googleCalendarImporter = googleCalendarImporter;
            this._globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline,
            int startDate,
            int endDate,
            string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // The cast throws if the timeline is not a GoogleCalendarTimeline.
            var eventTimeline = (GoogleCalendarTimeline)timeline;
            var timelineKey = eventTimeline.TimelineKey;

            // These factory delegates go to the importer, so the groups and activities it builds
            // belong to this timeline.
            Group CreateGroup() => _timelineEntityFactory.Create<Group>(timeline);
            Activity CreateActivity() => _timelineEntityFactory.Create<Activity>(timeline);

            // The day-start shift is read once per enumeration and applied to every day's bounds.
            var windowsDayShift = (System.TimeSpan)_globalAppSettings.GetSnapshot(null, false)
                .GetDayStartShift();
            var calendars = eventTimeline.CalendarsToShow;
            // Days run backwards: start 10 and end 12 query 12, 11, 10. If endDate is below
            // startDate, nothing is yielded.
            while (endDate >= startDate)
            {
                var googleEvents = _googleCalendarImporter
                    .GetEvents(timelineKey, CreateGroup, CreateActivity, calendars, WindowsDayStartShiftHelper.AsStartDateTime(endDate, windowsDayShift), WindowsDayStartShiftHelper.AsEndDateTime(endDate, windowsDayShift));
                // The iterator is lazy, so each day's import runs only when the caller reaches it.
                foreach (var e in googleEvents.OrderByDescending(a => a.EndTime))
                    yield return e;
                endDate--;
            }
        }
    }
}
