/*
 * Code-behind for the XAML view of the Exchange calendar timeline wizard page; its constructor
 * only loads the markup.
 */
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

/// <summary>
/// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
/// </summary>
public partial class AddExchangeCalendarSourceTimelineView : ViewControl
{
    public AddExchangeCalendarSourceTimelineView()
    {
        InitializeComponent();
    }
}
