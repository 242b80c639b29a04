// Stand-in for the Google Calendar v3 client library, which no package registry serves: the service,
// its read-only scope, the calendar list, events and colours requests, and the data they return,
// built on the served Google.Apis base classes, so each request goes over HTTP with the signed-in
// credential. The setting GOOGLE_CALENDAR_BASE_URL points the requests at another address.
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
            Colors = new ColorsResource(this);
        }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URL") ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => Array.Empty<string>();

        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }
        public ColorsResource Colors { get; }
    }

    public abstract class CalendarBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected CalendarBaseServiceRequest(IClientService service, string restPath) : base(service)
        {
            RestPath = restPath;
            InitParameters();
        }

        public override string HttpMethod => "GET";
        public override string RestPath { get; }
        /// <summary>
        /// Generated Google requests name the method itself ("list", "get"); this stub reports the
        /// REST path instead, so anything keyed on MethodName sees "users/me/calendarList" or
        /// "calendars/{calendarId}/events".
        /// </summary>
        public override string MethodName => RestPath;

        protected void AddParameter(string name, string type, bool isRequired) =>
            RequestParameters.Add(name, new Parameter { Name = name, ParameterType = type, IsRequired = isRequired });
    }

    public class CalendarListResource(IClientService service)
    {
        public ListRequest List() => new(service);

        public class ListRequest(IClientService service) : CalendarBaseServiceRequest<Data.CalendarList>(service, "users/me/calendarList")
        {
        }
    }

    public class EventsResource(IClientService service)
    {
        public ListRequest List(string calendarId) => new(service, calendarId);

        public class ListRequest : CalendarBaseServiceRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            /// <summary>The range's start, RFC 3339.</summary>
            [RequestParameter("timeMin", RequestParameterType.Query)]
            public string TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public string TimeMax { get; set; }

            /// <summary>Whether recurring events come as their single occurrences.</summary>
            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }

            protected override void InitParameters()
            {
                base.InitParameters();
                // Only these four parameters are declared, unlike the real events list request,
                // which also takes paging, ordering and filter parameters; anything else is not
                // sent.
                AddParameter("calendarId", "path", true);
                AddParameter("timeMin", "query", false);
                AddParameter("timeMax", "query", false);
                AddParameter("singleEvents", "query", false);
            }
        }
    }

    public class ColorsResource(IClientService service)
    {
        public GetRequest Get() => new(service);

        public class GetRequest(IClientService service) : CalendarBaseServiceRequest<Data.Colors>(service, "colors")
        {
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        [JsonProperty("items")]
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonProperty("colorId")]
        public string ColorId { get; set; }
    }

    public class Events
    {
        [JsonProperty("items")]
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("start")]
        public EventDateTime Start { get; set; }

        [JsonProperty("end")]
        public EventDateTime End { get; set; }
    }

    /// <summary>An all-day event's date (yyyy-MM-dd), or a timed event's instant.</summary>
    public class EventDateTime
    {
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("dateTime")]
        public DateTimeOffset? DateTime { get; set; }
    }

    public class Colors
    {
        [JsonProperty("calendar")]
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        [JsonProperty("background")]
        public string Background { get; set; }
    }
}
