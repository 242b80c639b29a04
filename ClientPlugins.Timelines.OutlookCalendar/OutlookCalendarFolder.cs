/*
 * Holds a calendar folder's name and identifier as a settable pair.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarFolder
	{
		public string Name { get; set; }

		public string Id { get; set; }
	}
}
