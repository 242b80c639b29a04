/*
 * Loads calendar events for the day view on a worker thread and reports each timeline through its
 * own callback. For each key, events between the two local times are wrapped in a
 * DayViewLoadResult with no folders and passed on with a null error. A failing timeline is logged
 * and reported with a null result and its exception, and the loop moves on to the next one. Only
 * the dictionary's keys are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory _timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;

		public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			_timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;
		}

		public void BeginLoad(Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// BeginLoad returns at once, and every onLoadComplete call arrives on the worker
			// thread rather than the caller's.
			ThreadHelper.QueueUserWorkItem(() =>
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						try
						{
							var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
							// The day start shift is read from a fresh settings snapshot for each
							// timeline.
							onLoadComplete(new[] { timeline }.ToDictionary(
								a => a,
								a => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
									outlookCalendarTimeline.OutlookCalendars,
									outlookCalendarTimeline.UseCategories,
									() => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
									() => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
									fromLocalTime,
									toLocalTime,
									dayStartShift: (TimeSpan)_globalAppSettings.GetSnapshot().GetDayStartShift()),
									new Folder[] { }, null)), null);
						}
						catch (Exception ex)
						{
							ApplicationLog.WriteError(ex);

							onLoadComplete(new[] { timeline }.ToDictionary(
								a => a,
								a => (DayViewLoadResult)null), ex);
						}
					}
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(
						a => a,
						a => (DayViewLoadResult)null), ex);
				}
			});
		}
	}
}
