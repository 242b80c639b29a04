/*
 * Plain data record for one chosen calendar: display name, color and source identifier.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendar
{
    public string Name { get; set; }
        
    public int Color { get; set; }
        
    public string OutlookCalendarId { get; set; }
}
