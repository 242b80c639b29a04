/*
 * Drives the single wizard page that adds or edits an Exchange calendar timeline. On load it
 * copies the edited timeline's title and interval into bound properties. It then runs a connection
 * test that refreshes the Office 365 token and fetches today's calendar items, and the test's
 * outcome sets IsAuthSuccess. When the wizard asks to finish, CanMoveToNextPage goes through a
 * worker thread back onto the UI dispatcher. There it repairs a bad interval and saves the
 * timeline only if the last test succeeded. OnCancel stops a running test through the shared
 * cancellation source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory _timelineFactory;
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalendarService;
    private readonly IPE _pe;
    /// <summary>
    /// Starts false and is set to true in OnViewLoaded. TestConnection passes its negation as the
    /// first argument of RefreshTokenSilentlyAsync, so every test run after the view has loaded
    /// passes false.
    /// </summary>
    private bool _refreshToken;
    private readonly GlobalAppSettings _globalAppSettings;
    private DelegateCommand _testConnectionCommand;
    private string _updateInterval;
    private string _title;
    private bool _connectionStatusVisible;
    private bool _isAuthSuccess;
    private Exception _error;
    private string _connectionErrorHelpTopic;
    /// <summary>
    /// Non-null only while TestConnection is running. OnCancel uses it to stop the token refresh.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    public DelegateCommand TestConnectionCommand
    {
        get { return _testConnectionCommand; }
        set { _testConnectionCommand = value; }
    }

    public string UpdateInterval
    {
        get { return _updateInterval; }
        set
        {
            if (_updateInterval == value)
            {
                return;
            }

            _updateInterval = value;
            OnPropertyChanged(nameof(UpdateInterval));
        }
    }

    public string Title
    {
        get { return _title; }
        set
        {
            if (_title == value)
            {
                return;
            }

            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool ConnectionStatusVisible
    {
        get { return _connectionStatusVisible; }
        set
        {
            if (_connectionStatusVisible == value)
            {
                return;
            }

            _connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
        }
    }

    public bool IsAuthSuccess
    {
        get { return _isAuthSuccess; }
        set
        {
            if (_isAuthSuccess == value)
            {
                return;
            }

            _isAuthSuccess = value;
            OnPropertyChanged(nameof(IsAuthSuccess));
        }
    }

    public Exception Error
    {
        get { return _error; }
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

    public string ConnectionErrorHelpTopic
    {
        get { return _connectionErrorHelpTopic; }
        set
        {
            if (_connectionErrorHelpTopic == value)
            {
                return;
            }

            _connectionErrorHelpTopic = value;
            OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
        }
    }

    public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365Authentication authentication,
        Office365CalendarService office365CalendarService, IPE pe, GlobalAppSettings globalAppSettings)
    {
        _timelineFactory = timelineFactory;
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _authentication = authentication;
        _office365CalendarService = office365CalendarService;
        _pe = pe;
        _globalAppSettings = globalAppSettings;
        Name = Translation.Current["ExchangeCalendarTimelineName"];
        Title = Translation.Current["ExchangeCalendarTimelineName"];
        UpdateInterval = "30";
        HelpTopic = WebTopics.HelpAddExchangeTimeline;
        IsAuthSuccess = false;
        // Bound so the user can rerun the same test that OnViewLoaded starts.
        TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
        ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        // A null EditedTimeline means a new timeline is being added, so the constructor defaults
        // stay in place.
        if (State.EditedTimeline != null)
        {
            Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["ExchangeCalendarTimelineName"] : State.EditedTimeline.DisplayName;
            // The interval is shown in minutes, the unit of the default. For example, a 30-minute
            // interval appears as "30".
            UpdateInterval = State.EditedTimeline.UpdateInterval.TotalMinutes.ToString();
            // The edited timeline is cast, on the assumption that it is an
            // ExchangeCalendarTimeline, to reach its stored token.
            var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
            if (timeline.AccessToken != null)
            {
                // Only a timeline with a stored token is handed to the shared credentials, and
                // this happens before the test below runs.
                _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
            }
        }

        _refreshToken = true;
        // The test runs on every load, including reloads. Because TestConnection is async void,
        // OnViewLoaded returns without waiting for the test's result.
        TestConnection();
    }

    private async void TestConnection()
    {
        // Clears the previous attempt's error and status so a rerun starts from a blank display.
        Error = null;
        ConnectionStatusVisible = false;

        try
        {
            IsRefreshing = true;
            // A fresh source is made for each test. Its token goes only to the token refresh; the
            // calendar fetch takes none.
            _cancellationTokenSource = new CancellationTokenSource();
            ShowCancelButton = true;
            await _authentication.RefreshTokenSilentlyAsync(_refreshToken == false, _cancellationTokenSource.Token);
            // Both bounds are today's date. The test counts as passed only if this fetch also
            // completes without throwing.
            await _office365CalendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date);
            IsAuthSuccess = true;
        }
        catch (Exception ex)
        {
            // Any exception, cancellation included, counts as a failed test: the error is shown,
            // logged, and blocks saving.
            Error = ex;
            ConnectionStatusVisible = true;
            ApplicationLog.WriteError(ex);
            IsAuthSuccess = false;
        }
        finally
        {
            IsRefreshing = false;
            ShowCancelButton = false;
            // Cleared so that OnCancel acts only while a test is in flight.
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Keeps the edited timeline's colour; a new timeline gets the default colour.
    /// </summary>
    private int GetTimelineColor()
    {
        int color;
        if (State.EditedTimeline != null)
        {
            color = ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
        }
        else
        {
            color = ExchangeCalendarTimeline.DefaultColor;
        }
        return color;
    }

    /// <summary>
    /// Reads the outcome of the last connection test and, when that succeeded, saves the page into
    /// a new or the edited timeline.
    /// </summary>
    private bool SaveTimelineIfConnected()
    {
        // Uses the last completed test result and does not start a new test. A result of false
        // makes CanMoveToNextPageAsync show the status.
        if (!IsAuthSuccess)
        {
            return false;
        }

        // A new timeline comes from the factory, given the plugin's type name and an empty second
        // argument.
        var timeline = State.EditedTimeline == null
            ? (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, "")
            : (ExchangeCalendarTimeline)State.EditedTimeline;
        timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["ExchangeCalendarTimelineName"] : Title;
        // Read back in minutes, the unit OnViewLoaded shows it in.
        timeline.UpdateInterval = TimeSpan.FromMinutes(int.Parse(UpdateInterval));
        timeline.Color = GetTimelineColor();
        // The signed-in credentials, stored as Office365CalendarService stores a renewed token.
        _office365CalendarService.StoreCredentialsOnTimeline(timeline);

        // Only new timelines get the source type and an empty address before being added. Edited
        // timelines keep their source and are updated in place.
        if (State.EditedTimeline == null)
        {
            timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
            timeline.SourceAddress = "";
            State.AddTimeline(timeline);
        }
        else
        {
            State.UpdateTimeline(timeline);
        }
        return true;
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        // The wizard has this one page, so there is no next page.
        return null;
    }

    public override bool IsLastPage => true;

    protected override void OnCancel()
    {
        // Acts only during a running test. It cancels and disposes the source and asks the wizard
        // to close with Cancel.
        if (_cancellationTokenSource != null)
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            OnCloseRequested(MessageButtons.Cancel);
        }
    }

    public override Task<bool> CanMoveToNextPage()
    {
        // Runs on the thread pool. The body marshals back to the UI thread because it touches
        // bound properties and wizard state.
        return Task.Run(CanMoveToNextPageAsync);
    }

    [SuppressMessage("ReSharper", "RedundantBoolCompare")]
    private bool CanMoveToNextPageAsync()
    {
        // Invoke blocks the worker thread until the UI thread has finished the validation and
        // save.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            if (string.IsNullOrEmpty(UpdateInterval) || int.TryParse(UpdateInterval, out _) == false)
            {
                // An empty or non-numeric interval falls back to the default of 30 minutes before
                // saving.
                UpdateInterval = "30";
            }

            if (SaveTimelineIfConnected() == false)
            {
                // Saving was refused because the last test failed, so the status and error are
                // shown and the wizard stays open.
                ConnectionStatusVisible = true;
                return false;
            }
            return true;
        });
    }
}
