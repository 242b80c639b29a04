// Stand-in server for the calendar web services the plug-ins call: Microsoft Graph's calendar view
// and mailbox settings, Exchange Web Services' FindItem, and Google Calendar's calendar list, events
// and colours. It listens on 127.0.0.1 and answers from a JSON data file (see sample.json): the
// events that overlap the asked range, to the right token or user name and password only.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace CalendarServer;

public sealed class CalendarServer : IDisposable
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";
    private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

    private readonly JsonNode _data;
    private readonly HttpListener _listener = new();

    private CalendarServer(string dataFile, int port)
    {
        _data = JsonNode.Parse(File.ReadAllText(dataFile));
        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        Task.Run(ServeAsync);
    }

    public string BaseAddress { get; }

    /// <summary>The settings that point the plug-ins at this server.</summary>
    public Dictionary<string, string> Settings => new()
    {
        ["GRAPH_BASE_URL"] = BaseAddress + "graph/v1.0/",
        ["EWS_URL"] = BaseAddress + "ews/Exchange.asmx",
        ["GOOGLE_CALENDAR_BASE_URL"] = BaseAddress + "calendar/v3/"
    };

    /// <summary>Starts the server on the port, or on a free one when the port is 0.</summary>
    public static CalendarServer Start(string dataFile, int port = 0)
    {
        if (port == 0)
        {
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        return new CalendarServer(dataFile, port);
    }

    public static void Main(string[] args)
    {
        if (args.Length is < 1 or > 2)
        {
            Console.WriteLine("usage: CalendarServer DATA.json [PORT]");
            return;
        }
        using var server = Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
        foreach (var (name, value) in server.Settings)
            Console.WriteLine($"export {name}={value}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
                return;
            }
            var (status, contentType, body) = Answer(context.Request);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int Status, string ContentType, string Body) Answer(HttpListenerRequest request)
    {
        var path = request.Url!.AbsolutePath;
        var query = request.QueryString;
        if (path.StartsWith("/graph/v1.0/"))
        {
            var graph = _data["graph"]!;
            if (request.Headers["Authorization"] != "Bearer " + graph["accessToken"])
                return Json(401, new JsonObject { ["error"] = new JsonObject { ["code"] = "InvalidAuthenticationToken" } });
            if (path == "/graph/v1.0/me/mailboxSettings")
                return Json(200, new JsonObject { ["timeZone"] = graph["timeZone"]!.DeepClone() });
            // Every overlapping event comes in one page with no @odata.nextLink, whereas Graph
            // splits a calendar view into pages.
            if (path == "/graph/v1.0/me/calendarView")
                return Json(200, new JsonObject { ["value"] = InRange(graph["events"], Parse(query["startDateTime"]), Parse(query["endDateTime"]), GraphTime) });
        }
        else if (path == "/ews/Exchange.asmx" && request.HttpMethod == "POST")
        {
            var ews = _data["ews"]!;
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ews["userName"]}:{ews["password"]}"));
            if (request.Headers["Authorization"] != "Basic " + credentials)
                return (401, "text/plain", "Unauthorized");
            using var reader = new StreamReader(request.InputStream);
            // Only the CalendarView range is read. The folder, traversal and item shape asked for
            // are ignored, whereas Exchange Web Services applies them.
            var view = XDocument.Parse(reader.ReadToEnd()).Descendants(Messages + "CalendarView").Single();
            var items = InRange(ews["items"], Parse((string)view.Attribute("StartDate")), Parse((string)view.Attribute("EndDate")), Parse);
            return (200, "text/xml; charset=utf-8", FindItemResponse(items).ToString());
        }
        else if (path.StartsWith("/calendar/v3/"))
        {
            var google = _data["google"]!;
            if (request.Headers["Authorization"] != "Bearer " + google["accessToken"])
                return Json(401, new JsonObject { ["error"] = new JsonObject { ["code"] = 401, ["message"] = "Invalid Credentials" } });
            var calendars = google["calendars"]!.AsArray();
            if (path == "/calendar/v3/colors")
                return Json(200, google["colors"]!.DeepClone());
            if (path == "/calendar/v3/users/me/calendarList")
                return Json(200, new JsonObject { ["items"] = new JsonArray(calendars.Select(c => Without(c, "events")).ToArray()) });
            var parts = path.Split('/');
            if (parts is [_, "calendar", "v3", "calendars", var id, "events"] && calendars.FirstOrDefault(c => (string)c!["id"] == Uri.UnescapeDataString(id)) is { } calendar)
            {
                // This stub refuses a request without singleEvents=true. Google Calendar would
                // answer it with recurring events as whole series.
                if (query["singleEvents"] != "true")
                    return Json(400, new JsonObject { ["error"] = new JsonObject { ["code"] = 400, ["message"] = "Only single events are served." } });
                return Json(200, new JsonObject { ["items"] = InRange(calendar["events"], Parse(query["timeMin"]), Parse(query["timeMax"]), GoogleTime) });
            }
        }
        return (404, "text/plain", "Not found");
    }

    /// <summary>The events that end after the range starts and start before it ends.</summary>
    private static JsonArray InRange(JsonNode events, DateTimeOffset from, DateTimeOffset to, Func<JsonNode, DateTimeOffset> time) =>
        new(events!.AsArray().Where(e => time(e!["end"]) > from && time(e!["start"]) < to).Select(e => e!.DeepClone()).ToArray());

    private static DateTimeOffset Parse(JsonNode time) => Parse((string)time);

    private static DateTimeOffset Parse(string time) =>
        DateTimeOffset.Parse(time, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

    private static DateTimeOffset GraphTime(JsonNode time)
    {
        var zone = TimeZoneInfo.FindSystemTimeZoneById((string)time["timeZone"]);
        var clock = DateTime.Parse((string)time["dateTime"], CultureInfo.InvariantCulture);
        return new DateTimeOffset(clock, zone.GetUtcOffset(clock));
    }

    /// <summary>A timed event's instant, or an all-day event's date at local midnight.</summary>
    private static DateTimeOffset GoogleTime(JsonNode time) =>
        time["dateTime"] is { } dateTime ? Parse(dateTime) : new DateTimeOffset(DateTime.Parse((string)time["date"], CultureInfo.InvariantCulture));

    private static JsonNode Without(JsonNode node, string property)
    {
        var copy = node.DeepClone().AsObject();
        copy.Remove(property);
        return copy;
    }

    private static (int, string, string) Json(int status, JsonNode body) => (status, "application/json; charset=utf-8", body.ToJsonString());

    private static XDocument FindItemResponse(JsonArray items) =>
        new(new XElement(Soap + "Envelope",
            new XElement(Soap + "Body",
                new XElement(Messages + "FindItemResponse",
                    new XElement(Messages + "ResponseMessages",
                        new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                            new XElement(Messages + "ResponseCode", "NoError"),
                            new XElement(Messages + "RootFolder", new XAttribute("TotalItemsInView", items.Count), new XAttribute("IncludesLastItemInRange", true),
                                new XElement(Types + "Items", items.Select(CalendarItem)))))))));

    private static XElement CalendarItem(JsonNode item) =>
        new(Types + "CalendarItem",
            new XElement(Types + "ItemId", new XAttribute("Id", (string)item["id"])),
            new XElement(Types + "Subject", (string)item["subject"]),
            item["categories"] is JsonArray categories ? new XElement(Types + "Categories", categories.Select(c => new XElement(Types + "String", (string)c))) : null,
            new XElement(Types + "Start", (string)item["start"]),
            new XElement(Types + "End", (string)item["end"]),
            new XElement(Types + "IsAllDayEvent", (bool?)item["isAllDayEvent"] ?? false),
            item["location"] is { } location ? new XElement(Types + "Location", (string)location) : null);
}
