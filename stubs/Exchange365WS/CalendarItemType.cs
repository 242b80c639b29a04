// Stand-in for the Exchange Web Services proxy types (generated from the service's schema, and
// served by no package registry): the calendar item the plug-in reads, with the members it reads.
namespace Exchange365WS;

public class ItemIdType
{
    public string Id { get; set; }
}

public class CalendarItemType
{
    public ItemIdType ItemId { get; set; }
    public string Subject { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool IsAllDayEvent { get; set; }
    public string Location { get; set; }
    public string[] Categories { get; set; }
}
