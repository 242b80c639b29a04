using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
	/// <summary>
	/// Reads calendars and their events through the Calendar API.
	/// </summary>
	public static class GoogleApiService
	{
		/// <summary>
		/// For each asked calendar still in the user's list, its events that overlap the local range,
		/// recurring events as their single occurrences, with the calendar's title and colour.
		/// </summary>
		public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to,
			string[] calendarIds, IDictionary<string, ColorDefinition> calendarColors)
		{
			var calendars = (await GetCalendarListAsync(service).ConfigureAwait(false)).Items ?? new List<CalendarListEntry>();
			var groups = new List<CalendarEventGroup>();
			foreach (var calendar in (calendarIds ?? Array.Empty<string>()).Select(id => calendars.FirstOrDefault(c => c.Id == id)).Where(c => c != null))
			{
				var request = service.Events.List(calendar.Id);
				request.TimeMin = ToRfc3339(from);
				request.TimeMax = ToRfc3339(to);
				request.SingleEvents = true;
				var events = await request.ExecuteAsync().ConfigureAwait(false);
				// The calendar's own colour, else its colour in the palette.
				var color = calendar.BackgroundColor ?? calendarColors[calendar.ColorId].Background;
				groups.Add(new CalendarEventGroup
				{
					Id = calendar.Id,
					Title = calendar.Summary,
					Color = ColorHelper.ToArgb(color),
					CalendarEvents = (events.Items ?? new List<Event>()).Select(ToCalendarEvent).ToArray()
				});
			}
			return groups.ToArray();
		}

		public static Task<CalendarList> GetCalendarListAsync(CalendarService service)
		{
			return service.CalendarList.List().ExecuteAsync();
		}

		/// <summary>
		/// The palette of calendar colours by colour id.
		/// </summary>
		public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service)
		{
			return (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;
		}

		private static string ToRfc3339(DateTime localTime)
		{
			return localTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
		}

		private static CalendarEvent ToCalendarEvent(Event e)
		{
			return new CalendarEvent
			{
				Id = e.Id,
				Summary = e.Summary,
				Location = e.Location,
				Description = e.Description,
				IsAllDay = e.Start.Date != null,
				StartTime = ToLocalTime(e.Start),
				EndTime = ToLocalTime(e.End)
			};
		}

		/// <summary>
		/// A timed event's instant in local time; an all-day event's date at local midnight.
		/// </summary>
		private static DateTimeOffset ToLocalTime(EventDateTime time)
		{
			return time.DateTime?.ToLocalTime() ?? new DateTimeOffset(DateTime.ParseExact(time.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
		}
	}
}
