using System.Collections.Generic;
using System.Text.Json;
using Finkit.ManicTime.Client.Extensions;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.AppSettings;
using Finkit.ManicTime.Common.Logging;
using Finkit.ManicTime.Common.Servers.AbstractProvider;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Services;
using Microsoft.Identity.Client;
using ClientPlugins.Settings;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Shared.Time;

#pragma warning disable 612

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Activity fetcher for a calendar timeline; the constructor's dependencies are stored but the
    /// enumeration below reads none of them.
    /// </summary>
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _office365CalenderService;
        private readonly IPE _iIpe;
        private readonly GlobalAppSettings _globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _office365CalenderService = office365CalenderService;
            _iIpe = iIpe;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until the caller enumerates, and every call
        /// yields an empty sequence whatever the range, query or node behavior.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            yield break;
        }
    }
}

#pragma warning restore 612
