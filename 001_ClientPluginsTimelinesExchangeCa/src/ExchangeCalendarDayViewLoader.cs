using System;
using System.Collections.Generic;
using System.Net.Http;
using Finkit.ManicTime.Client.Extensions;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.AbstractProvider;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Extensions;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Services;
using Microsoft.Identity.Client;
using ClientPlugins.Settings;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

#pragma warning disable 612

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Day-view loader for calendar timelines; loading runs on a worker thread and the outcome is
    /// delivered only through the callback.
    /// </summary>
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once; onLoadComplete is then invoked on the worker thread, so
            // callers that touch the UI must marshal back themselves.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                var loadResults = new Dictionary<Timeline, DayViewLoadResult>();
                try
                {
                    // One shared empty array is reused for every timeline's result, so each
                    // timeline currently reports no activities.
                    Activity[] activities = Array.Empty<Activity>();
                    
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        // The lambdas capture the loop variable; C# foreach gives each iteration
                        // its own variable, so each timeline's factories create entities for that
                        // timeline.
                        timeline.FindGroup = () => _timelineEntityFactory.Create<Group>(timeline);
                        timeline.CreateActivity = () => _timelineEntityFactory.Create<Activity>(timeline);
                        // Keys come from the input dictionary, so there is exactly one result per
                        // timeline and no duplicates.
                        loadResults[timeline] = new DayViewLoadResult(activities, Array.Empty<Folder>(), null);
                    }
                    // On success the exception argument is always null.
                    onLoadComplete(loadResults, null);
                }
                catch (Exception ex)
                {
                    // On failure every requested timeline maps to null, overwriting any result set
                    // before the throw, so callers can tell failed timelines apart from empty
                    // ones.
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
