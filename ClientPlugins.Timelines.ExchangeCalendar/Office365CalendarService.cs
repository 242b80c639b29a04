/*
 * Fetches Office 365 calendar items and the calendar time zone setting through a data access API,
 * using the access token held in one shared credentials object. Before each request, a token check
 * renews the credentials when they expire within two minutes: full authentication runs when there
 * is no token cache, and a silent refresh runs otherwise. When a timeline is passed, the renewed
 * credentials are copied onto it and saved through the timelines message client, and the timestamp
 * returned by that save replaces the timeline's own.
 */
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _globalCredentials;
        private readonly TimelinesMessageClient _timelinesMessageClient;
        private readonly DataAccessApi _dataAccessApi;

        public Office365CalendarService(Office365Credentials globalCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient,
            DataAccessApi dataAccessApi)
        {
            _globalCredentials = globalCredentials;
            _authentication = authentication;
            _timelinesMessageClient = timelinesMessageClient;
            _dataAccessApi = dataAccessApi;
        }

        public Task<CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            return GetCalendarItemsAsync();
            async Task<CalendarItem[]> GetCalendarItemsAsync()
            {
                // The token check runs first, so the access token is read only after any renewal.
                await CheckTokenRefreshAsync(timeline).ConfigureAwait(false);

                return await _dataAccessApi.GetCalendarItems(_globalCredentials.AccessToken, from, to).ConfigureAwait(false);
            }
        }

        public Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline timeline = null)
        {
            return GetTimezoneSettingAsync();

            async Task<Office365TimeZone> GetTimezoneSettingAsync()
            {
                await CheckTokenRefreshAsync(timeline).ConfigureAwait(false);

                return await _dataAccessApi.GetCalendarTimeZoneSetting(_globalCredentials.AccessToken).ConfigureAwait(false);
            }
        }

        private async Task CheckTokenRefreshAsync(ExchangeCalendarTimeline timeline, CancellationToken cancellationToken = default)
        {
            // Example: a token valid until 10:01 UTC, checked at 10:00 UTC, is renewed because
            // 10:01 is earlier than 10:02.
            if (_globalCredentials.ValidUntilUtc < DateTime.UtcNow.AddMinutes(2))
            {
                if (_globalCredentials.SerializedTokenCache == null)
                    await _authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                else
                    await _authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);

                // Without a timeline, the renewal still happens but nothing is saved here.
                if (timeline != null)
                    SaveTokenToTimeline(timeline);
            }
        }

        private void SaveTokenToTimeline(ExchangeCalendarTimeline timeline)
        {
            StoreCredentialsOnTimeline(timeline);

            // Result blocks this thread until the save completes.
            var timelineFromServer = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            // The server's timestamp is copied back so the local timeline matches the saved copy.
            timeline.Timestamp = timelineFromServer.Timestamp;
        }

        /// <summary>
        /// Writes the shared credentials into the timeline's properties, without saving it.
        /// </summary>
        internal void StoreCredentialsOnTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = _globalCredentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_globalCredentials.ValidUntilUtc);
            // Each element of the serialized token cache is cast to int for storage on the
            // timeline.
            timeline.SerializedTokenCache = _globalCredentials.SerializedTokenCache.Select(a => (int)a).ToArray();
            timeline.SerializedTokenCacheFormat = _globalCredentials.SerializedTokenCacheFormat;
        }
    }
}
