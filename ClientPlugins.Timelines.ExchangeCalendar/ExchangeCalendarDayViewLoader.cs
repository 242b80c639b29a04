/*
 * Fetches calendar events for a batch of day-view timelines on a worker thread and hands them back
 * through a callback. For each timeline it may push the timeline's token into the shared
 * credentials, attaches entity factories to the timeline, and asks the importer for events between
 * the two local times, using the configured day start shift. On any failure, every requested
 * timeline is reported as null along with the exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Microsoft.Identity.Client;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

#pragma warning disable 612

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalendarService;
        private readonly IPE _pe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalendarService, IPE pe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalendarService = office365CalendarService;
            _pe = pe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // The load runs off the caller's thread, so onLoadComplete is invoked from the worker
            // rather than from the thread that called BeginLoad.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var loadResults = new Dictionary<Timeline, DayViewLoadResult>();
                try
                {
                    // The shift is read once from a settings snapshot, so every timeline in this
                    // batch uses the same value.
                    var dayStartShift = (TimeSpan)_globalAppSettings.GetSnapshot().GetDayStartShift();

                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        // Each key must be an ExchangeCalendarTimeline; any other type makes this
                        // cast throw, which aborts the whole batch.
                        var exchangeTimeline = (ExchangeCalendarTimeline)timeline;
                        // A timeline signed in through Office 365 hands its saved token to the
                        // shared credentials that the calendar service reads.
                        if (exchangeTimeline.AccessToken != null)
                        {
                            _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);
                        }
                        // The factories are stored on the timeline and also passed to the
                        // importer, so groups and activities it creates belong to this timeline.
                        timeline.FindGroup = () => _timelineEntityFactory.Create<Group>(timeline);
                        timeline.CreateActivity = () => _timelineEntityFactory.Create<Activity>(timeline);
                        // No folders are returned, and the third result argument stays null.
                        loadResults[timeline] = new DayViewLoadResult(ExchangeCalendarImporter.GetEvents(exchangeTimeline, timeline.FindGroup, timeline.CreateActivity, fromLocalTime, toLocalTime, _office365CalendarService, _pe.Decrypt, dayStartShift), Array.Empty<Folder>(), null);
                    }
                    onLoadComplete(loadResults, null);
                }
                catch (Exception ex)
                {
                    // Entries already filled for earlier timelines are overwritten, so the caller
                    // gets a null for each timeline instead of partial results.
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        loadResults[timeline] = null;
                    }
                    onLoadComplete(loadResults, ex);
                }
            });
        }
    }
}

#pragma warning restore 612
