/*
 * Wizard page view model that signs the user into Google Calendar, loads their calendar list and
 * turns the ticked calendars into a new or updated timeline in the shared wizard state. For an
 * existing timeline, the list is loaded when the view loads and the Authorize command is disabled.
 * For a new timeline, Authorize first gets a credential under a per-instance tracker id and then
 * loads the list with that same id. Moving to the next page runs connect on the UI dispatcher,
 * which checks the selection and adds or updates the timeline.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Google.Apis.Auth.OAuth2;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Common.Logging;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        /// <summary>
        /// A fresh GUID for each view model. It keys both the credential request and the calendar
        /// list fetch for a new timeline, and it is stored as that timeline's TimelineKey.
        /// </summary>
        readonly private string trackerId = Guid.NewGuid().ToString();

        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            this.Name = Translation.Current[Const.TimelineTypeName];
            this.Title = Translation.Current[Const.TimelineTypeName];
            this.HelpTopic = Oblatix.CyveTor.Common.WebTopics.HelpAddGoogleTimeline;

            this.AuthorizeCommand = new DelegateCommand(this.Authorize);
            this.ConnectionErrorHelpTopic = Oblatix.CyveTor.Common.WebTopics.AuthenticationIssues;
        }

        public DelegateCommand AuthorizeCommand { get; private set; }

        #region refresh list parameters

        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private GoogleCalendarListItem[] calendarList;
        private bool calendarListVisible;
        private string connectionErrorHelpTopic;
        private UserCredential userCredential;
        /// <summary>
        /// Set only while Authorize awaits sign-in. OnCancel uses a non-null value to decide
        /// whether a sign-in is in progress.
        /// </summary>
        private CancellationTokenSource cts;

        public string Title
        {
            get { return title; }
            set { if (title == value) return; title = value; this.OnPropertyChanged(nameof(Title)); }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            // ConnectionSuccessful is derived, so its change notification is raised here as well.
            set { if (connectionStatusVisible == value) return; connectionStatusVisible = value; this.OnPropertyChanged(nameof(ConnectionStatusVisible)); this.OnPropertyChanged(nameof(this.ConnectionSuccessful)); }
        }

        public Exception Error
        {
            get { return error; }
            // Assigning a different value notifies ErrorMessage rather than Error and passes the
            // exception to ViewHelper.ShowError. Assigning the same instance again does nothing.
            set { if (error == value) return; error = value; this.OnPropertyChanged(nameof(this.ErrorMessage)); ViewHelper.ShowError(this.WindowHost, error); }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return this.calendarList; }
            set { if (this.calendarList == value) return; this.calendarList = value; this.OnPropertyChanged(nameof(CalendarList)); }
        }

        public bool CalendarListVisible
        {
            get { return this.calendarListVisible; }
            set { if (this.calendarListVisible == value) return; this.calendarListVisible = value; this.OnPropertyChanged(nameof(CalendarListVisible)); }
        }

        public string ConnectionErrorHelpTopic
        {
            get { return connectionErrorHelpTopic; }
            set
            {
                if (connectionErrorHelpTopic == value) return;
                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        public bool ConnectionSuccessful
        {
            // For example, a new timeline that got a credential but whose list load then failed
            // has Error set, so this is false.
            get { return (this.State.EditedTimeline != null || this.userCredential != null) && this.Error == null; }
        }

        #endregion


        /// <summary>
        /// Editing sets the title from the timeline, using the default title when DisplayName is
        /// empty, and loads calendars by the stored key. retrieveCalenderList catches its own
        /// exceptions, so nothing escapes this async void.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isNewTimeline = this.State.EditedTimeline == null;
            if (isNewTimeline == false)
            {
                this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ?
                    Translation.Current[Oblatix.CyveTor.Client.Const.DefaultTimelineTitle] :
                    this.State.EditedTimeline.DisplayName;

                await this.retrieveCalenderList();
            }

            this.AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// Runs in two phases. The list load runs even after sign-in was cancelled or failed, and
        /// its errors also end up in Error. ConnectionSuccessful is notified at the end because
        /// userCredential has no change notification of its own.
        /// </summary>
        private async void Authorize()
        {
            try
            {
                this.IsRefreshing = true;

                this.ShowCancelButton = false;

                this.cts = new CancellationTokenSource();

                await this.connectToGoogleCalendarAsync(this.cts.Token);
            }
            catch (OperationCanceledException)
            {
                // ignore here
            }
            catch (Exception err)
            {
                // Drops any credential so that ConnectionSuccessful reports false after a failed
                // sign-in.
                this.userCredential = null;

                this.Error = err;
            }
            finally
            {
                // Restores the buttons and drops the token source, so that OnCancel no longer
                // treats a sign-in as running.
                if (this.cts != null)
                {
                    this.ShowCancelButton = true;

                    this.IsRefreshing = false;

                    cts = null;
                }
            }

            try
            {
                await this.retrieveCalenderList();
            }
            catch (Exception err)
            {
                Error = err;
            }

            OnPropertyChanged(nameof(ConnectionSuccessful));
        }

        /// <summary>
        /// Uses the saved TimelineKey when editing and trackerId otherwise. Items whose Id is in
        /// the saved CalendarsToShow are ticked, so saved ["a","c"] against a list a, b, c ticks a
        /// and c.
        /// </summary>
        private async Task retrieveCalenderList()
        {
            try
            {
                this.ConnectionStatusVisible = true;

                var editedTimeline = this.State.EditedTimeline as GoogleCalendarTimeline;
                GoogleCalendarListItem[] allCalendarLists;
                if (editedTimeline != null)
                {
                    allCalendarLists =
                        await this.googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);
                }
                else
                {
                    allCalendarLists =
                        await this.googleCalendarService.GetCalendarList(this.trackerId);
                }
                this.CalendarList = allCalendarLists;

                if (editedTimeline?.CalendarsToShow != null)
                    this.CalendarList.Each(
                        c =>
                        {
                            if (editedTimeline.CalendarsToShow.Contains(c.Id))
                                c.IsChecked = true;
                        });
            }
            catch (Exception exc)
            {
                this.Error = exc;
            }
            finally
            {
                // Runs even when loading failed; CalendarList then keeps its previous value.
                this.CalendarListVisible = true;

                this.ConnectionStatusVisible = false;
            }
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // StartNew runs doConnect on a pool thread, which marshals connect back onto the UI
            // dispatcher and waits for it. A false result keeps the wizard on this page.
            return await Task.Factory.StartNew(this.doConnect);
        }

        private async Task<bool> connectToGoogleCalendarAsync(CancellationToken cancellationToken)
        {
            // An earlier failure no longer counts once a new sign-in starts.
            this.error = null;
            // The error field above is cleared directly, bypassing the Error setter, so neither
            // ShowError nor the ErrorMessage notification fires.
            this.userCredential = await this.googleCalendarService.GetCredentialsAsync(this.trackerId, cancellationToken);

            // Authorize ignores this result and relies on the field.
            return this.userCredential != null;
        }

        private bool doConnect()
        {
            return Application.Current.Dispatcher.Invoke(this.connect);
        }

        private bool connect()
        {
            this.ConnectionStatusVisible = true;

            // For a new timeline the cast of null yields null, which is replaced below. An edited
            // timeline must be a GoogleCalendarTimeline, or the cast throws InvalidCastException.
            var timeline = (GoogleCalendarTimeline)this.State.EditedTimeline;

            if (this.State.EditedTimeline == null)
            {
                if (this.userCredential != null)
                {
                    timeline = (GoogleCalendarTimeline)this.timelineFactory.Create(Const.TimelineTypeName, Translation.Current[Const.TimelineTypeName]);
                    timeline.SourceAddress = "";
                    timeline.TimelineKey = this.trackerId;
                    timeline.SourceTypeName = Const.TimelineTypeName;
                }
                else
                {
                    // A new timeline without a credential cannot be saved. This returns false
                    // without setting Error.
                    return false;
                }
            }
            timeline.DisplayName = !string.IsNullOrEmpty(this.Title) ? this.Title : Translation.Current[Const.DefaultTimelineTitle];
            // Every save resets the refresh interval to a fixed ten minutes.
            timeline.UpdateInterval = TimeSpan.FromMinutes(10);

            // A calendar list that was never loaded counts as no calendar ticked.
            var calendarsToShow = this.CalendarList?.Where(l => l.IsChecked).ToArray() ?? new GoogleCalendarListItem[0];
            // Saving requires at least one ticked calendar. The error is shown through the Error
            // setter and the page stays open.
            if (calendarsToShow.Any() == false)
            {
                this.Error = new ArgumentException("Please select at least one calendar to show");

                this.ConnectionStatusVisible = false;

                return false;
            }
            // Only the ids are stored, so ticked a and c become ["a","c"].
            timeline.CalendarsToShow = calendarsToShow.Select(c => c.Id).ToArray();
            // The original EditedTimeline, not the local variable, decides between adding and
            // updating.
            if (this.State.EditedTimeline == null)
                this.State.AddTimeline(timeline);
            else
                this.State.UpdateTimeline(timeline);
            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is a single-page wizard, so there is no next page.
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        protected override void OnCancel()
        {
            // Acts only while a sign-in is running. It cancels the token given to
            // GetCredentialsAsync, and Authorize swallows the resulting
            // OperationCanceledException. The wizard is then closed with Cancel. Otherwise this
            // override does nothing.
            if (this.cts != null)
            {
                this.cts.Cancel();
                this.cts.Dispose();
                this.OnCloseRequested(MessageButtons.Cancel);
            }
        }
    }
}
