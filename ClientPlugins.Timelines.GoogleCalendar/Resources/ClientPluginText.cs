namespace ClientPlugins.Timelines.GoogleCalendar.Resources
{
	/// <summary>
	/// The plug-in's texts; their names are the translation keys.
	/// </summary>
	public static class ClientPluginText
	{
		public const string GoogleCalendarTimelineName = "Google Calendar";
	}
}
