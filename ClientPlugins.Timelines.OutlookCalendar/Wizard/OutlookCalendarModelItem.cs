/*
 * Bindable wizard row that pairs a calendar folder with a checked flag; both setters ignore
 * unchanged values and otherwise raise PropertyChanged so bound controls refresh.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class OutlookCalendarModelItem : INotifyPropertyChanged
{
    private bool _isChecked;
    private OutlookCalendarFolder _outlookCalendarFolder;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked == value)
            {
                return;
            }

            _isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    public OutlookCalendarFolder OutlookCalendarFolder
    {
        get => _outlookCalendarFolder;
        set
        {
            // The cast to object makes this a reference comparison, so any equality operator
            // defined on the folder type is bypassed.
            if ((object)_outlookCalendarFolder == value)
            {
                return;
            }

            _outlookCalendarFolder = value;
            OnPropertyChanged(nameof(OutlookCalendarFolder));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null check
    /// when there are no subscribers.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
}
