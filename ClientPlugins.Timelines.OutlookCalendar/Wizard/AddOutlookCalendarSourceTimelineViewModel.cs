using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>
/// Last wizard page for a mail-client calendar timeline: lists the client's calendar folders and
/// saves the ticked ones into a new or an edited timeline.
/// </summary>
public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory _timelineFactory;
    private string _title;
    private bool _useCategories = true;
    /// <summary>
    /// Starts empty, so if loading the folders fails, SaveSelection finds nothing ticked instead of
    /// a null array.
    /// </summary>
    private OutlookCalendarModelItem[] _calendars = Array.Empty<OutlookCalendarModelItem>();
    private Exception _error;

    public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
    {
        _timelineFactory = timelineFactory;
        Name = Translation.Current["OutlookCalendarTimelineName"];
        Title = Translation.Current["OutlookCalendarTimelineName"];
    }

    public string Title
    {
        get => _title;
        set
        {
            // Raises a change only on a real change. Calendars and Error compare by reference.
            if (_title == value)
            {
                return;
            }

            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool UseCategories
    {
        get => _useCategories;
        set
        {
            if (_useCategories == value)
            {
                return;
            }

            _useCategories = value;
            OnPropertyChanged(nameof(UseCategories));
        }
    }

    public OutlookCalendarModelItem[] Calendars
    {
        get => _calendars;
        set
        {
            if (_calendars == value)
            {
                return;
            }

            _calendars = value;
            OnPropertyChanged(nameof(Calendars));
        }
    }

    public Exception Error
    {
        get => _error;
        set
        {
            if (_error == value)
            {
                return;
            }

            _error = value;
            OnPropertyChanged(nameof(Error));
        }
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        // Null for a new timeline. An edited timeline of another type throws here.
        var edited = (OutlookCalendarTimeline)State.EditedTimeline;
        if (edited != null)
        {
            Title = string.IsNullOrEmpty(edited.DisplayName) ? Translation.Current["OutlookCalendarTimelineName"] : edited.DisplayName;
            UseCategories = edited.UseCategories;
        }

        try
        {
            // The calendars the edited timeline already shows are ticked, matched by folder id.
            Calendars = OutlookCalendarImporter.GetAllCalendarFolders()
                .Select(folder => new OutlookCalendarModelItem
                {
                    OutlookCalendarFolder = folder,
                    IsChecked = edited != null && edited.OutlookCalendars.Any(c => c.OutlookCalendarId == folder.Id)
                })
                .ToArray();
        }
        catch (Exception ex)
        {
            // The failure is only logged and shown through Error. Calendars keeps its previous
            // value, so on a first load nothing can be ticked and finishing stays blocked.
            ApplicationLog.WriteError(ex);
            Error = ex;
        }
    }

    private bool SaveSelection()
    {
        var selected = Calendars.Where(c => c.IsChecked).ToArray();
        // An empty selection blocks finishing and leaves the wizard state untouched.
        if (!selected.Any())
        {
            Error = new ArgumentException("Select calendar");
            return false;
        }

        OutlookCalendarTimeline timeline;
        if (State.EditedTimeline == null)
        {
            // A new timeline gets this plug-in's source type and an empty source address.
            timeline = (OutlookCalendarTimeline)_timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, "");
            timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
            timeline.SourceAddress = "";
        }
        else
        {
            timeline = (OutlookCalendarTimeline)State.EditedTimeline;
        }

        timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["OutlookCalendarTimelineName"] : Title;
        timeline.UseCategories = UseCategories;
        // The list is rebuilt from the ticked folders only, so calendars unticked here are dropped
        // from an edited timeline.
        timeline.OutlookCalendars = selected
            .Select(c => new OutlookCalendar
            {
                Name = c.OutlookCalendarFolder.Name,
                Color = RandomColorGenerator.GetRandomColor(c.OutlookCalendarFolder.Name),
                OutlookCalendarId = c.OutlookCalendarFolder.Id
            })
            .ToList();

        // An edited timeline has already been changed in place above; UpdateTimeline only reports
        // it.
        if (State.EditedTimeline == null)
        {
            State.AddTimeline(timeline);
        }
        else
        {
            State.UpdateTimeline(timeline);
        }

        return true;
    }

    public override Task<bool> CanMoveToNextPage()
    {
        // The selection is read from bound properties, so it is saved on the dispatcher thread.
        return Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(SaveSelection));
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        // No page follows; finishing here ends the wizard.
        return null;
    }

    public override bool IsLastPage => true;
}
