/*
 * Drives a single-page wizard step that connects to an Office 365 account, lists its calendars and
 * saves an Exchange calendar timeline with the calendars the user checked. When an existing
 * timeline is being edited, OnViewLoaded copies its title and interval, loads its stored token
 * into the shared credentials and starts the connection test itself; otherwise the user starts the
 * test through TestConnectionCommand. The test refreshes the token silently and then fills
 * CalendarList, pre-checking calendars the edited timeline already uses. When the wizard asks to
 * finish, the check runs on the UI dispatcher, normalizes the interval and calls
 * CreateOrUpdateTimeline, which copies credentials and selections into a new or the edited
 * timeline and refuses to finish while no calendar is checked.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory _timelineFactory;
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalendarService;
    /// <summary>
    /// True only while OnViewLoaded starts the automatic test, so the silent refresh receives false
    /// for that first load and true for every test the user starts.
    /// </summary>
    private bool _calendarsFirstLoad;
    /// <summary>
    /// Non-null only from the start of a test until its finally block, which lets OnCancel tell
    /// whether a test is running.
    /// </summary>
    private CancellationTokenSource _testCancellationTokenSource;

    #region Fields required for timeline edit page

    private DelegateCommand _testConnectionCommand;
    /// <summary>
    /// Holds whole seconds as text; CheckCanMoveToNextPage turns unparseable text into "0" before
    /// CreateOrUpdateTimeline calls int.Parse on it.
    /// </summary>
    private string _updateInterval;
    private string _title;

    public DelegateCommand TestConnectionCommand
    {
        get => _testConnectionCommand;
        set => _testConnectionCommand = value;
    }

    public string UpdateInterval
    {
        get => _updateInterval;
        set
        {
            // Raising PropertyChanged only on a real change keeps repeated sets of the same text
            // from notifying listeners.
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
        get => _title;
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

    #endregion

    #region Fields for connection result page

    private bool _connectionStatusVisible;
    private bool _isAuthSuccess;

    public bool ConnectionStatusVisible
    {
        get => _connectionStatusVisible;
        set
        {
            if (_connectionStatusVisible == value)
                return;
            _connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
        }
    }

    public bool IsAuthSuccess
    {
        get => _isAuthSuccess;
        set
        {
            if (_isAuthSuccess == value)
                return;
            _isAuthSuccess = value;
            OnPropertyChanged(nameof(IsAuthSuccess));
        }
    }  
    
    /// <summary>
    /// Last exception from a connection test or a save; each new test clears it first.
    /// </summary>
    private Exception _error;
    
    public Exception Error 
    { 
        get => _error;
        set
        {
            // Exception does not override Equals, so this compares references and the same
            // instance set twice does not notify.
            if(Equals(_error, value))
                return;
            _error = value;
            OnPropertyChanged(nameof(Error));
        }
    }

    #endregion

    #region Fields for calendar source page
    
    private bool _noCalendarsSelectedMessageVisible;
    private string _connectionErrorHelpTopic;
    private bool _calendarListVisible;
    /// <summary>
    /// Items returned by the calendar service; their IsChecked flags are the only source
    /// CreateOrUpdateTimeline uses for the saved selection.
    /// </summary>
    private Office365CalendarViewModelItem[] _calendarList;

    public bool NoCalendarsSelectedMessageVisible
    {
        get => _noCalendarsSelectedMessageVisible;
        set
        {
            if (_noCalendarsSelectedMessageVisible == value)
            {
                return;
            }
            _noCalendarsSelectedMessageVisible = value;
            OnPropertyChanged(nameof(NoCalendarsSelectedMessageVisible));
        }
    }

    public string ConnectionErrorHelpTopic
    {
        get => _connectionErrorHelpTopic;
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

    public bool CalendarListVisible
    {
        get => _calendarListVisible;
        set
        {
            if (_calendarListVisible == value)
            {
                return;
            }
            _calendarListVisible = value;
            OnPropertyChanged(nameof(CalendarListVisible));
        }
    }
    
    public Office365CalendarViewModelItem[] CalendarList
    {
        get => _calendarList;
        set
        {
            // Arrays compare by reference, so every reload assigns a new array and notifies even
            // when the calendars are unchanged.
            if (Equals(_calendarList, value))
            {
                return;
            }
            _calendarList = value;
            OnPropertyChanged(nameof(CalendarList));
        }
    }

    #endregion
    
    public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Credentials credentials, Office365Authentication authentication, 
        Office365CalendarService office365CalenderService)
    {
        _timelineFactory = timelineFactory;
        _credentials = credentials;
        _authentication = authentication;
        _office365CalendarService = office365CalenderService;

        // Name and Title start with the same localized text; OnViewLoaded replaces Title when an
        // existing timeline is edited.
        Name = Translation.Current["PluginSettings.AddExchangeTimelineTitle"];
        Title = Translation.Current["PluginSettings.AddExchangeTimelineTitle"];
        // Sixty seconds, the same value CreateOrUpdateTimeline falls back to when the text is
        // empty.
        UpdateInterval = "60";
        HelpTopic = WebTopics.HelpAddExchangeTimeline;

        // Starts true so no failure state appears before any test has run.
        IsAuthSuccess = true;
        
        // OnTestConnectionCommandAsync is async void, so the command returns at its first await
        // and every failure is handled inside its own catch block.
        TestConnectionCommand = new DelegateCommand(() => OnTestConnectionCommandAsync()) { CanExecute = true };
        ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);
        
        // Only an edited timeline triggers setup here; a new timeline waits for the user to press
        // the test button.
        if (State.EditedTimeline != null)
        {
            Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["PluginSettings.AddExchangeTimelineTitle"] : State.EditedTimeline.DisplayName;
            // Seconds are written with the invariant culture, e.g. a 90-second interval becomes
            // "90"; a fractional value such as 90.5 gives "90.5", which int.TryParse later
            // rejects.
            UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture);

            // The cast throws InvalidCastException if the edited timeline is of another type.
            var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;

            // A stored token is loaded into the shared credentials so the silent refresh that
            // follows can use it.
            if (timeline.AccessToken != null)
            {
                _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
            }
            
            // The button stays disabled during the automatic test and is re-enabled only if that
            // test fails.
            TestConnectionCommand.CanExecute = false;
            // The flag is set and reset around a call that reads it synchronously, before its
            // first await, so only this automatic test sees it as true.
            _calendarsFirstLoad = true;
            OnTestConnectionCommandAsync();
            _calendarsFirstLoad = false;
        }
    }

    /// <summary>
    /// Runs one connection test: resets the status flags, refreshes the token, loads calendars and
    /// records success or failure; the cancel button is shown only for the duration.
    /// </summary>
    private async void OnTestConnectionCommandAsync()
    {
        Error = null;
        ConnectionStatusVisible = false;
        NoCalendarsSelectedMessageVisible = false;
        
        try
        {
            IsRefreshing = true;

            ShowCancelButton = true;
            
            _testCancellationTokenSource = new CancellationTokenSource();

            // ConfigureAwait(false) lets later property sets run off the UI thread, which is why
            // the catch block uses the dispatcher to re-enable the command.
            await _authentication.RefreshTokenSilentlyAsync(!_calendarsFirstLoad, _testCancellationTokenSource.Token).ConfigureAwait(false);

            await LoadCalendarsAsync().ConfigureAwait(false);
            
            IsAuthSuccess = true;
        }
        catch (Exception e)
        {
            // A failure at either step hides the calendar list and shows the connection status
            // with the error.
            Error = e;
            ConnectionStatusVisible = true;
            IsAuthSuccess = false;
            ApplicationLog.WriteError(e);
            CalendarListVisible = false;
            Application.Current.Dispatcher.Invoke(EnableTestConnection);
        }
        finally
        {
            ShowCancelButton = false;
            IsRefreshing = false;
            // Reset to null so OnCancel no longer treats a test as running.
            _testCancellationTokenSource = null;
        }
    }
    
    /// <summary>
    /// Fetches the account's calendars, publishes them, then checks the ones the edited timeline
    /// already lists.
    /// </summary>
    private async Task LoadCalendarsAsync()
    {
        // For a new timeline EditedTimeline is null, the cast yields null and the pre-check step
        // is skipped.
        var editedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;

        var result = await _office365CalendarService.GetCalendarViewModelItems();

        CalendarList = result;

        if (editedTimeline != null && editedTimeline.SelectedCalendars != null)
        {
            // Matching is by Id, e.g. stored ids {"a","c"} against items a, b and c checks a and c
            // and leaves b unchecked.
            result.Each(x =>
            {
                if (editedTimeline.SelectedCalendars.Contains(x.Id))
                {
                    x.IsChecked = true;
                }
            });
        }

        CalendarListVisible = true;
    }

    /// <summary>
    /// The check shows a message box and touches view state, so it is marshalled to the UI
    /// dispatcher, while Task.Run gives the caller an awaitable result.
    /// </summary>
    public override Task<bool> CanMoveToNextPage()
    {
        return Task.Run(CanMoveToNextPageOnDispatcher);
    }

    private bool CanMoveToNextPageOnDispatcher()
    {
        return Application.Current.Dispatcher.Invoke(CheckCanMoveToNextPage);
    }

    private bool CheckCanMoveToNextPage()
    {
        // Empty or non-numeric text such as "abc" becomes "0", which later gives an update
        // interval of zero seconds.
        if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
        {
            UpdateInterval = "0";
        }

        if (!CreateOrUpdateTimeline())
        {
            // The connection status is shown for a save failure unless the cause was that no
            // calendar was checked, which already has its own message.
            ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;
            return false;
        }

        return true;
    }

    /// <summary>
    /// No page follows; IsLastPage makes this step also the finish step.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        return null;
    }

    public override bool IsLastPage => true;
    
    /// <summary>
    /// Only a running test is cancelled, and the dialog is asked to close after the token is
    /// cancelled and disposed.
    /// </summary>
    protected override void OnCancel()
    {
        if (_testCancellationTokenSource != null)
        {
            // Cancel the test in progress.
            _testCancellationTokenSource.Cancel();
            _testCancellationTokenSource.Dispose();

            OnCloseRequested(MessageButtons.Cancel);
        }
    }
    
    /// <summary>
    /// Returns the assigned value, true, so the method matches the Func&lt;bool&gt; overload of
    /// Dispatcher.Invoke.
    /// </summary>
    private bool EnableTestConnection()
    {
        return (TestConnectionCommand.CanExecute = true);
    }

    #region Create or update the timeline and save the users selected calendars
    /// <summary>
    /// Copies the page's values into a timeline, saves it to the wizard state and returns false on
    /// a missing selection or any exception.
    /// </summary>
    private bool CreateOrUpdateTimeline()
    {
        try
        {
            // In this case the user wants to create the timeline
            if (State.EditedTimeline == null)
            {
                // The official type name is passed as both factory arguments.
                var timeline = (ExchangeCalendarTimeline)_timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.OfficialTimelineType,
                    ExchangeCalendarLoaderPluginConstants.OfficialTimelineType);
                // Override the default value provided when creating the timeline.
                timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.OfficialTimelineType;
            
                // Create the CyveTor timeline
                timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["PluginSettings.AddExchangeTimeline.TitleField.Text"] : Title;
                // Safe to parse here because CheckCanMoveToNextPage has already replaced
                // unparseable text with "0".
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 60 : int.Parse(UpdateInterval));
                
                // The credentials' expiry is stored as an ISO 8601 string; the two cached-token
                // entries are then removed from the timeline's properties.
                timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(ExchangeCalendarLoaderPluginConstants.MsGraphClientTokenCacheKey, out _);
                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(ExchangeCalendarLoaderPluginConstants.MoveToOutlookAppClientTokenCacheKey, out _);
            
                // Token data is copied only when a serialized cache exists; each byte is widened
                // to one int, e.g. {0x01, 0xFF} becomes {1, 255}.
                if (_credentials.SerializedTokenCache != null)
                {
                    timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
                    timeline.AccessToken = _credentials.AccessToken;
                    // GetColor returns the fixed default here because no timeline is being edited.
                    timeline.Color = GetColor();
                    timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
                }

                timeline.SourceAddress = "";
            
                // The timeline must be created with the selected calendars toggled on.
                var selectedCalendars = CalendarList.Where(x => x.IsChecked).ToArray();
            
                // Prevent the user from creating a timeline without a selected calendar, which would result in no events.
                if (selectedCalendars.Any() == false)
                {
                    // The message box and the flag both tell the user why the wizard cannot
                    // finish.
                    ViewHelper.ShowMessage(Application.Current.MainWindow, Translation.Current["PluginSettings.NoCalendarsSelected"], Translation.Current["PluginSettings.AddExchangeTimelineTitle"], MessageButtons.Ok);
                    NoCalendarsSelectedMessageVisible = true;
                    return false;
                }
                NoCalendarsSelectedMessageVisible = false;

                // Only the calendar Ids are saved on the timeline.
                timeline.SelectedCalendars = selectedCalendars.Select(x => x.Id).ToArray();

                // If is running from "Manage Timelines".
                if (State.EditedTimeline == null)
                {
                    // In this branch EditedTimeline was null on entry, so the new timeline is
                    // added.
                    State.AddTimeline(timeline);
                }
                else
                {
                    State.UpdateTimeline(timeline);
                }
            }
            // The user wants to modify the timeline
            else
            {
                // The edited instance is changed in place and then passed to UpdateTimeline.
                var timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
                // Create the CyveTor timeline
                timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["PluginSettings.AddExchangeTimeline.TitleField.Text"] : Title;
                timeline.SourceAddress = "";
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 60 : int.Parse(UpdateInterval));
                
                timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(ExchangeCalendarLoaderPluginConstants.MsGraphClientTokenCacheKey, out _);
                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(ExchangeCalendarLoaderPluginConstants.MoveToOutlookAppClientTokenCacheKey, out _);
            
                if (_credentials.SerializedTokenCache != null)
                {
                    timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
                    timeline.AccessToken = _credentials.AccessToken;
                    timeline.Color = GetColor();
                    timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(b => (int)b).ToArray();
                }

                // The timeline must be created with the selected calendars toggled on.
                var selectedCalendars = CalendarList.Where(x => x.IsChecked).ToArray();
            
                // Prevent the user from creating a timeline without a selected calendar, which would result in no events.
                if (selectedCalendars.Any() == false)
                {
                    ViewHelper.ShowMessage(Application.Current.MainWindow, Translation.Current["PluginSettings.NoCalendarsSelected"], Translation.Current["PluginSettings.AddExchangeTimelineTitle"], MessageButtons.Ok);
                    NoCalendarsSelectedMessageVisible = true;
                    return false;
                }
                NoCalendarsSelectedMessageVisible = false;
            
                timeline.SelectedCalendars = selectedCalendars.Select(x => x.Id).ToArray();
                
                // If is running from "Manage timelines".
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(timeline);
                }
                else
                {
                    State.UpdateTimeline(timeline);
                }
            }
            
            return true;
        }
        catch (Exception e)
        {
            // Any exception, for example from Where on a null CalendarList when no test has loaded
            // calendars, is shown as an auth failure instead of being thrown.
            IsAuthSuccess = false;
            Error = e;
        }
        return false;
    }

    /// <summary>
    /// An edited timeline keeps its existing color; a new one gets the fixed RGB value 27, 160,
    /// 233.
    /// </summary>
    private int GetColor()
    {
        if (State.EditedTimeline != null)
        {
            return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;
        }
        return ColorHelper.RgbValuesToColor(27, 160, 233);
    }
    #endregion
}
