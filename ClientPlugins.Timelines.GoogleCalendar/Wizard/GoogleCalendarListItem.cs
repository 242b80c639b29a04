using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// A calendar as the page lists it, ticked when the timeline shows it.
    /// </summary>
    public class GoogleCalendarListItem
    {
        public bool IsChecked { get; set; }
        public string Summary { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public SolidColorBrush BackgroundColor { get; set; }
    }
}
