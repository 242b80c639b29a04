/*
 * Runs the wizard page that connects a new Google Calendar timeline, or edits an existing one, and
 * saves the calendars the user checks. For a new timeline, the authorize command asks the service
 * for credentials under a freshly generated key and then fetches the calendar list under that key.
 * For an existing timeline, the list is fetched on load under the timeline's stored key, and its
 * saved calendars come up already checked. Moving past the page runs the save on the UI
 * dispatcher. The save creates or updates the timeline in the shared wizard state only when at
 * least one calendar is checked.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.GoogleCalendar.Resources;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Helpers.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        readonly ITimelineFactory timelineFactory;
        readonly GoogleCalendarService googleCalendarService;
        /// <summary>
        /// The key is made once per view model. It is passed to GetCredentialsAsync and to
        /// GetCalendarList for a new timeline, and it is saved as that timeline's TimelineKey,
        /// which later list fetches for the timeline use.
        /// </summary>
        readonly string googleUserKey = Guid.NewGuid().ToString();

        DelegateCommand authorizeCommand;
        string title;
        bool connectionStatusVisible;

        Exception error;
        GoogleCalendarListItem[] calendarList;
        bool calendarListVisible;

        string connectionErrorHelpTopic;
        
        /// <summary>
        /// A non-null value means sign-in succeeded on this page, and SaveSelection will not create
        /// a new timeline without it.
        /// </summary>
        UserCredential userCredential;
        /// <summary>
        /// Set only while an authorization is running, and OnCancel acts only when it is set.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            Name = Translation.Current[nameof(ClientPluginText.GoogleCalendarTimelineName)];
            Title = Translation.Current[nameof(ClientPluginText.GoogleCalendarTimelineName)];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;

            AuthorizeCommand = new DelegateCommand(OnAuthorize);
            
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public DelegateCommand AuthorizeCommand
        {
            get => authorizeCommand;
            private set => authorizeCommand = value;
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                    return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // ConnectionSuccessful is computed, so it is announced here to make bindings
                // re-read it along with the panel's visibility.
                OnPropertyChanged(nameof(ConnectionSuccessful));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                    return;
                error = value;
                // Assigning a different value goes straight to ShowError, so code that only wants
                // to clear the error writes the field instead.
                ViewHelper.ShowError(WindowHost,error);
                OnPropertyChanged(nameof(Error));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value) 
                    return;
                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value)
                    return;
                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public string ConnectionErrorHelpTopic
        {
            get => connectionErrorHelpTopic;
            set
            {
                if (connectionErrorHelpTopic == value)
                    return;
                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        /// <summary>
        /// Example: the sign-in returns a credential but the list fetch throws, so Error is set and
        /// this is false. An existing timeline needs no credential because it reuses its stored
        /// key.
        /// </summary>
        public bool ConnectionSuccessful => (State.EditedTimeline != null || userCredential != null) && Error == null;

        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // A null edited timeline means the wizard is adding a new one.
            var isNewTimeline = State.EditedTimeline == null;
            if (!isNewTimeline)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current[nameof(ClientPluginText.GoogleCalendarTimelineName)] : State.EditedTimeline.DisplayName;
                // Nothing awaits this async void handler, so a failed fetch is shown here.
                try
                {
                    await FetchCalendarListAsync();
                }
                catch (Exception ex)
                {
                    Error = ex;
                }
            }

            // Only new timelines can authorize, since existing ones already carry a key.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// Clears the old error, signs in with a cancellable token, then fetches the list and
        /// reveals the connection status, whatever the sign-in outcome.
        /// </summary>
        async void OnAuthorize()
        {
            // A new sign-in starts with no error, so an earlier failure does not hide a success.
            // The field is cleared directly, as there is no error to show.
            error = null;
            OnPropertyChanged(nameof(Error));
            try
            {
                // The busy state and the cancel button stay on until the finally block, so a
                // cancel during sign-in reaches OnCancel.
                IsRefreshing = true;
                ShowCancelButton = true;
                cancellationTokenSource = new CancellationTokenSource();
                await AuthorizeAsync(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Dropped so that SaveSelection cannot create a timeline after a failed sign-in. A
                // cancellation instead leaves the previous credential in place.
                userCredential = null;
                Error = ex;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared so that a later cancel no longer targets a finished authorization.
                cancellationTokenSource = null;
            }
            try
            {
                // This runs even after a failed or cancelled sign-in, and any error from it
                // replaces the earlier one.
                await FetchCalendarListAsync();
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            OnPropertyChanged(nameof(ConnectionSuccessful));
            ConnectionStatusVisible = true;
        }

        async Task<bool> AuthorizeAsync(CancellationToken cancellationToken)
        {
            // The credential is kept in the field, and the return value only reports whether one
            // came back.
            userCredential = await googleCalendarService.GetCredentialsAsync(googleUserKey, cancellationToken);
            return userCredential != null;
        }

        async Task FetchCalendarListAsync()
        {
            // The cast is null for a new timeline, which picks the freshly generated key below.
            var googleTimeline = (GoogleCalendarTimeline) State.EditedTimeline;
            if (googleTimeline == null)
                CalendarList = await googleCalendarService.GetCalendarList(googleUserKey);
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(googleTimeline.TimelineKey);
                // Pre-checks saved calendars. For example, with saved IDs a and c and a listed a,
                // b, c, items a and c are checked and b stays unchecked.
                if (googleTimeline.CalendarsToShow != null)
                    CalendarList.Each(l =>
                    {
                        if (googleTimeline.CalendarsToShow.Contains(l.Id))
                            l.IsChecked = true;
                    });
            }
            CalendarListVisible = true;
        }

        /// <summary>
        /// Returning false keeps the wizard on this page.
        /// </summary>
        bool SaveSelection()
        {
            ConnectionStatusVisible = false;
            GoogleCalendarTimeline edited;
            if (State.EditedTimeline == null)
            {
                if (userCredential == null)
                    return false;
                // A new timeline gets the generated key and an empty source address.
                edited = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, "");
                edited.TimelineKey = googleUserKey;
                edited.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
                edited.SourceAddress = "";
            }
            else
                edited = (GoogleCalendarTimeline)State.EditedTimeline;

            edited.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current[nameof(ClientPluginText.GoogleCalendarTimelineName)] : Title;
            // Overwrites any earlier interval on an edited timeline with a fixed 15 minutes.
            edited.UpdateInterval = TimeSpan.FromMinutes(15);

            // A missing list counts as an empty one.
            var calendarsToShow = (CalendarList ?? new GoogleCalendarListItem[0]).Where(l => l.IsChecked).ToArray();
            // An empty selection, or no list after a failed fetch, blocks moving on. The status panel
            // is shown again so the error is visible.
            if (!calendarsToShow.Any())
            {
                Error = new ArgumentException("Select calendar");
                ConnectionStatusVisible = true;
                return false;
            }
            // Only calendar IDs are stored, in list order.
            edited.CalendarsToShow = calendarsToShow.Select(l=>l.Id).ToArray();
            
            // The same null test as above decides between adding and updating in the wizard state.
            if (State.EditedTimeline == null)
                State.AddTimeline(edited);
            else
                State.UpdateTimeline(edited);

            return true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // OnPropagateResult sends SaveSelection through the application dispatcher. The save
            // touches bound properties and wizard state, so it runs on the UI thread whichever
            // thread the task uses.
            return await Task.Factory.StartNew(OnPropagateResult);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the final page, so there is no next one.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Cancels only a running authorization, and then closes with the cancel result. When
            // nothing is running, the call does nothing here.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        bool OnPropagateResult()
        {
            return Application.Current.Dispatcher.Invoke(PropagateResult);
        }

        bool PropagateResult()
        {
            return SaveSelection();
        }
    }
}
