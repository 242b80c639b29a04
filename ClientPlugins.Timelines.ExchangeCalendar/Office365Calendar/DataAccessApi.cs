using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar
{
    /// <summary>
    /// Reads the signed-in user's calendar through Microsoft Graph with the user's access token.
    /// The setting GRAPH_BASE_URL points the calls at another address.
    /// </summary>
    public class DataAccessApi
    {
        private static readonly HttpClient HttpClient = new HttpClient();
        /// <summary>
        /// Web defaults match names case-insensitively, so the JSON "value" fills Value.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        private static string BaseUrl => Environment.GetEnvironmentVariable("GRAPH_BASE_URL") ?? "https://graph.microsoft.com/v1.0/";

        /// <summary>
        /// The events, and occurrences of recurring events, that overlap the local range, page by page.
        /// </summary>
        public async Task<CalendarItem[]> GetCalendarItems(string accessToken, DateTime from, DateTime to)
        {
            var items = new List<CalendarItem>();
            // The range goes out in UTC with a Z suffix. For example, 09:00 local at UTC+2 becomes
            // 07:00:00Z.
            var url = $"{BaseUrl}me/calendarView?startDateTime={ToUtcText(from)}&endDateTime={ToUtcText(to)}";
            // Pages are followed until a page comes without @odata.nextLink. That link is a full
            // URL and replaces the first one.
            while (url != null)
            {
                var page = await GetAsync<CalendarItemsPage>(accessToken, url).ConfigureAwait(false);
                // A page without a value member adds nothing, because Value keeps its empty list.
                items.AddRange(page.Value);
                url = page.NextLink;
            }
            return items.ToArray();
        }

        public Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
        {
            return GetAsync<Office365TimeZone>(accessToken, BaseUrl + "me/mailboxSettings");
        }

        private static string ToUtcText(DateTime localTime)
        {
            return localTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        private static async Task<T> GetAsync<T>(string accessToken, string url)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // An error status has already thrown above, so only success bodies are deserialized.
            return await response.Content.ReadFromJsonAsync<T>(JsonOptions).ConfigureAwait(false);
        }

        private class CalendarItemsPage
        {
            public List<CalendarItem> Value { get; set; } = new List<CalendarItem>();

            [JsonPropertyName("@odata.nextLink")]
            public string NextLink { get; set; }
        }
    }
}
