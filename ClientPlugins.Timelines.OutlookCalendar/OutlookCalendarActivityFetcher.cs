/*
 * Lazily streams calendar events as activities for a timeline, one day at a time, from the last
 * requested date back to the first. Each day number becomes a start and end moment shifted by the
 * configured day start. The importer is asked for that window's events, with factories that create
 * groups and activities bound to the timeline. The events are yielded with the latest end time
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;

		public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Finkit.ManicTime.Plugins.Timelines.Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
		{
			// Read once per enumeration, so every day in this run uses the same shift.
			DayStartShift dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShift();

			// The reading _can_ be inclusive of given dates
			// to workaround this case we iterate over each
			// requested date, fetch the events for it and yield them
			for (int date = endDate; date >= startDate; date--)
			{
				// Because this is an iterator, a wrong timeline type only throws on the first
				// MoveNext; with startDate greater than endDate the loop never runs and no cast
				// happens.
				var calendarTimeline = (OutlookCalendarTimeline)timeline;
				var events = OutlookCalendarImporter.GetEvents(
					calendarTimeline.OutlookCalendars,
					calendarTimeline.UseCategories,
					() => _timelineEntityFactory.Create<Group>(calendarTimeline),
					() => _timelineEntityFactory.Create<Activity>(calendarTimeline),
					WindowsDayStartShiftHelper.AsStartDateTime(date, (TimeSpan)dayStartShift),
					WindowsDayStartShiftHelper.AsEndDateTime(date, (TimeSpan)dayStartShift),
					(TimeSpan)dayStartShift);
				foreach (var activity in events.OrderByDescending(a => a.EndTime))
				{
					yield return activity;
				}
			}
		}
	}
}
