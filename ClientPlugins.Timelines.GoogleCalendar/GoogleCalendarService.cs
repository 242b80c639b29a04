/*
 * Reads a user's Google calendars and their events with read-only access. Each public call
 * authorizes through GetCredentialsAsync, builds a fresh CalendarService around the resulting
 * credential, passes it to GoogleApiService, and disposes it when the call ends. OAuth tokens are
 * kept per timeline key in a file-backed store, so later calls reuse them instead of asking again.
 * Color definitions are fetched on the first event request and cached in CalendarColors.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#region using Declarations
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Helpers;
using System.Windows.Media;
using System.Drawing;
#endregion

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        /// <summary>
        /// File-backed token store rooted at keyPath, shared by every authorization this instance
        /// performs.
        /// </summary>
        private readonly FileDataStore dataStore;
        private readonly string clientSecret;
        private readonly string clientId;

        /// <summary>
        /// Stays null until the first GetCalendarEvents call fills it; setting it back to null
        /// makes the next event request load it again.
        /// </summary>
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public GoogleCalendarService(string keyPath)
        {
            clientSecret = StringLookup.GetString(36375);
#region Set Secrets
            clientId = StringLookup.GetString(36177);
#endregion
#region Save Credentials
            dataStore = new FileDataStore(keyPath, ConstantTables.GetInt(2) != 0);
            #endregion
        }

        /// <summary>
        /// Requests only the calendar read-only scope, with timelineKey as the user key, so each
        /// timeline keeps its own stored token.
        /// </summary>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            #region Keep Secrets
            var clientSecrets = new ClientSecrets { ClientId = clientId, ClientSecret = clientSecret };
            try
            {
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, new[] { CalendarService.Scope.CalendarReadonly }, timelineKey, cancellationToken, dataStore, null).ConfigureAwait(ConstantTables.GetInt(3) != 0);
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the broker surfaces as a plain Exception with a fixed
                // message.
                throw new Exception(StringLookup.GetString(36630));
            }
            #endregion
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, String[] calendarIds)
        {
            // Colors load before events because the event conversion receives CalendarColors; on a
            // first call this authorizes twice, once per service.
            if (CalendarColors == null)
                await LoadColorsAsync(timelineKey);

            // Every call builds a new service and authorizes again, reusing the stored token; the
            // service and its HTTP client are disposed when the call ends.
            using var service = await CreateCalendarServiceAsync(timelineKey).ConfigureAwait(ConstantTables.GetInt(3) != 0);

            return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors).ConfigureAwait(ConstantTables.GetInt(3) != 0);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            using var service = await CreateCalendarServiceAsync(timelineKey).ConfigureAwait(ConstantTables.GetInt(3) != 0);

            // Each calendar list entry becomes one list item through ToListItem.
            return (await GoogleApiService.GetCalendarListAsync(service)).Items.Select(ToListItem).ToArray();
        }

        private async Task LoadColorsAsync(string timelineKey)
        {
            using var service = await CreateCalendarServiceAsync(timelineKey).ConfigureAwait(ConstantTables.GetInt(3) != 0);
            CalendarColors = await GoogleApiService.GetColorsAsync(service);
        }

        /// <summary>
        /// Splits a packed ARGB int into channels via System.Drawing; for example 0xFF336699 gives
        /// A=255, R=0x33, G=0x66, B=0x99.
        /// </summary>
        private System.Windows.Media.Color ToMediaColor(int argb)
        {
            var color = System.Drawing.Color.FromArgb(argb);

            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// The caller owns the returned service and must dispose it; authorization here passes
        /// CancellationToken.None, so it cannot be cancelled.
        /// </summary>
        private async Task<CalendarService> CreateCalendarServiceAsync(string timelineKey)
        {
            return new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = await GetCredentialsAsync(timelineKey, CancellationToken.None),
                ApplicationName = StringLookup.GetString(36532)
            });
        }

        private GoogleCalendarListItem ToListItem(CalendarListEntry entry)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = ConstantTables.GetInt(3) != 0,
                Summary = entry.Summary,
                Id = entry.Id,
                Description = entry.Description,
                BackgroundColor = new SolidColorBrush(this.ToMediaColor(ColorHelper.ToArgb(entry.BackgroundColor)))
            };
        }
    }
}
