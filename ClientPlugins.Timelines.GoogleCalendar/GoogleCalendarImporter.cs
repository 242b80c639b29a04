/*
 * Turns Google Calendar events into activities for one time range. GetEvents waits synchronously
 * on the calendar service, then creates one group per returned calendar and one activity per kept
 * event, linking each activity to its calendar's group. The passed-in factories supply the new
 * Group and Activity objects.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using Finkit.ManicTime.Shared.Time;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarImporter
	{
		private readonly GoogleCalendarService _googleCalendarService;
		private readonly GlobalAppSettings _globalAppSettings;

		public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
		{
			_googleCalendarService = googleCalendarService;
			_globalAppSettings = globalAppSettings;
		}

		public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity,
			string[] calendarIds, DateTime from, DateTime to)
		{
			return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
				.SelectMany(delegate(CalendarEventGroup x)
				{
					Group group = createGroup();
					group.DisplayName = x.Title;
					group.DisplayKey = group.DisplayName;
					group.Color = x.Color;
					group.SourceId = x.Id;
					// The day start shift is read from a settings snapshot for each calendar group
					// and is used to compare all-day dates against the range.
					DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();
					return x.CalendarEvents
						.Where(delegate(CalendarEvent a)
						{
							// Timed events always pass. An all-day event is kept only when it
							// starts no later than the start day of the range and ends no earlier
							// than its end day, so it covers the whole range.
							if (!a.IsAllDay)
							{
								return true;
							}
							if (DateTimeHelper.FromUnshiftedDateTime(a.StartTime.DateTime) > from.AsStartDate((TimeSpan)dayStartShift))
							{
								return false;
							}
							return !(DateTimeHelper.FromUnshiftedDateTime(a.EndTime.DateTime) < to.AsStartDate((TimeSpan)dayStartShift));
						})
						.Select(delegate(CalendarEvent a)
						{
							string description = a.Description;
							Activity activity = createActivity();
							activity.SourceId = group.GroupId + "-" + a.Id;
							// For example, summary "Standup" with location "Room 2" becomes
							// "Standup @Room 2". Without a location, only the summary is used.
							activity.DisplayName = a.Summary + ((!string.IsNullOrEmpty(a.Location)) ? (" @" + a.Location + "") : "");
							activity.Group = group;
							activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
							activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
							if (a.IsAllDay)
							{
								// All-day events fill the whole requested range and are marked
								// inactive.
								activity.StartTime = from;
								activity.EndTime = to;
								activity.IsActive = false;
							}
							else
							{
								// Timed events are clipped to the range, so an event from 08:00 to
								// 10:00 loaded from 09:00 starts at 09:00.
								activity.StartTime = ((from > a.StartTime.DateTime) ? from : a.StartTime.DateTime);
								activity.EndTime = ((to < a.EndTime.DateTime) ? to : a.EndTime.DateTime);
							}
							return activity;
						});
				})
				.ToArray();
		}
	}
}
