/*
 * Loads Google Calendar events for day-view timelines on a background work item and reports each
 * timeline separately through the completion callback. Each timeline's key and calendar list go to
 * GoogleCalendarImporter, whose activities are wrapped in a DayViewLoadResult with no folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GoogleCalendarImporter _googleCalendarImporter;

		public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
			GoogleCalendarImporter googleCalendarImporter)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_googleCalendarImporter = googleCalendarImporter;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
			DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			ThreadHelper.QueueUserWorkItem(delegate
			{
				try
				{
					foreach (Timeline timeline in timelinesWithTimestamps.Keys)
					{
						try
						{
							// A single-entry dictionary per timeline lets one failing calendar
							// report on its own without holding back the others.
							onLoadComplete(new Timeline[1]
							{
								timeline
							}.ToDictionary((Timeline a) => a, delegate
							{
								// A timeline that is not a GoogleCalendarTimeline fails this cast,
								// and the catch below reports it.
								string timelineKey = ((GoogleCalendarTimeline)timeline).TimelineKey;
								return new DayViewLoadResult(
									_googleCalendarImporter.GetEvents(timelineKey, () =>
										_timelineEntityFactory.Create<Group>(timeline),
										() => _timelineEntityFactory.Create<Activity>(timeline),
										((GoogleCalendarTimeline)timeline).CalendarsToShow, fromLocalTime,
										toLocalTime), Array.Empty<Folder>(), null);
							}), null);
						}
						catch (Exception ex)
						{
							// Marks only this timeline as failed, with a null result and the
							// exception, and the loop continues.
							onLoadComplete(new Timeline[1]
							{
								timeline
							}.ToDictionary((Timeline a) => a, (Timeline a) => (DayViewLoadResult)null), ex);
						}
					}
				}
				catch (Exception ex)
				{
					// An exception escaping the per-timeline handling lands here and marks every
					// requested timeline null with that exception.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary((Timeline a) => a, (Timeline a) => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
