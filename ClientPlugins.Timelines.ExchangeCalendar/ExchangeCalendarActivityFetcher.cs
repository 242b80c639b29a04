/*
 * Fetches calendar events for a timeline over a range of day numbers and yields them as
 * activities. The enumeration method loads saved credentials once and reads the day-start shift.
 * It then asks the importer for each day's events, from the last day to the first, passing entity
 * factories tied to the timeline. Within a day, events come out by descending end time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Microsoft.Identity.Client;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Shared.Time;

#pragma warning disable 612

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Activity fetcher for a calendar timeline: imports one requested day at a time, newest day
    /// first.
    /// </summary>
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        /// <summary>
        /// Only its Decrypt method is used, handed to the importer as a delegate.
        /// </summary>
        private readonly IPE _pe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE pe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalendarService = office365CalendarService;
            _pe = pe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until the caller enumerates; the query and node
        /// behavior are not used.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // The cast throws InvalidCastException for any other timeline type, and the throw
            // surfaces on the first MoveNext rather than at the call.
            var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
            if (exchangeTimeline.AccessToken != null)
            {
                // This runs once before the day loop, so every day's request uses this token; a
                // timeline without a token leaves the shared credentials as they were.
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
            }
            var dayStartShift = (TimeSpan)_globalAppSettings.GetSnapshot().GetDayStartShift();
            // Walks days from endDate down to startDate inclusive, each day's bounds moved by the
            // day-start shift.
            for (var date = endDate; date >= startDate; date--)
            {
                // With startDate 5 and endDate 7 this runs three times, for days 7, 6 and 5; if
                // startDate exceeds endDate, nothing is fetched or yielded.
                var events = ExchangeCalendarImporter.GetEvents(exchangeTimeline,
                    () => _timelineEntityFactory.Create<Group>(timeline),
                    () => _timelineEntityFactory.Create<Activity>(timeline),
                    WindowsDayStartShiftHelper.AsStartDateTime(date, dayStartShift),
                    WindowsDayStartShiftHelper.AsEndDateTime(date, dayStartShift),
                    _office365CalendarService, _pe.Decrypt, dayStartShift);
                // OrderByDescending is stable, so events with equal end times keep the importer's
                // order.
                foreach (var activity in events.OrderByDescending(a => a.EndTime))
                {
                    yield return activity;
                }
            }
        }
    }
}

#pragma warning restore 612
