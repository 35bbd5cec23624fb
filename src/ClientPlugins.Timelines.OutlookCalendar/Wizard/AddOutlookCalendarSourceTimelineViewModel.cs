/*
 * Runs a single wizard page where the user picks Outlook calendar folders, a title, an update
 * interval in seconds and a categories switch, then creates a new timeline or edits an existing
 * one. On view load it lists the calendar folders, checks a lone folder and, when editing, copies
 * the timeline's settings into the page. When the wizard asks to advance, CanMove runs on the UI
 * dispatcher. It cleans up the interval and calls CreateOrUpdateTimeline, which builds calendar
 * entries from the checked folders, fills the timeline, imports a day of events and adds or
 * updates it in the wizard state. Failures appear through Error and ConnectionStatusVisible.
 */
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Shared;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;
        /// <summary>
        /// Held as text for binding and read as whole seconds: TimeSpan.FromSeconds on save,
        /// TotalSeconds on load.
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval == value)
                {
                    return;
                }
                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                {
                    return;
                }
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value)
                {
                    return;
                }
                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                {
                    return;
                }
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                {
                    return;
                }
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// True while the list is still null or holds more than one folder. Changing
        /// OutlookCalendars does not raise a change for this property, so OnViewLoaded raises it
        /// itself at its end.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars == null || OutlookCalendars.Count > 1;

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value)
                {
                    return;
                }
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
            // Both start as the localized new-timeline name, and when an existing timeline is
            // edited its values replace them on load.
            Name = Translation.Current["Name_NewTimeline"];
            Title = Translation.Current["Name_NewTimeline"];
            // Fifteen seconds, the same value CanMove and CreateOrUpdateTimeline fall back to.
            UpdateInterval = "15";
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            try
            {
                OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders().Select(x => new OutlookCalendarModelItem {OutlookCalendarFolder = x}).ToList();
            }
            catch (Exception exception)
            {
                // If the folder list cannot be read, the error is shown and the wizard closes with
                // Cancel. The return keeps the code below from using a null list.
                ViewHelper.ShowError(WindowHost, exception);
                OnCloseRequested(MessageButtons.Cancel);
                return;
            }

            if (OutlookCalendars.Count == 1)
            {
                // Only one calendar, just select it
                OutlookCalendars[0].IsChecked = true;
            }

            if (State.EditedTimeline != null)
            {
                // The edited timeline must be an OutlookCalendarTimeline, or the cast throws.
                // Folders are checked when their Id matches a stored OutlookCalendarId, and stored
                // ids with no matching folder are skipped.
                OutlookCalendars.Where(x => ((OutlookCalendarTimeline) State.EditedTimeline).OutlookCalendars.Any(y => y.OutlookCalendarId == x.OutlookCalendarFolder.Id)).Each(x => x.IsChecked = true);
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["Name_UnnamedCalendar"] : State.EditedTimeline.DisplayName;
                // Converts the stored TimeSpan back to seconds text, so 15 minutes becomes "900".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // CanMove reads bound properties and calls the Outlook importer, so Dispatcher.Invoke
            // runs it on the UI thread. Meanwhile a thread-pool thread waits for its result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(CanMove));
        }

        /// <summary>
        /// Keeps the colour already stored for a folder when an existing timeline is edited, so
        /// folders that are checked again keep their colours. New folders get RGB (30, 144, 255).
        /// If SingleOrDefault finds duplicate ids, it throws inside CreateOrUpdateTimeline's try,
        /// and the exception becomes Error.
        /// </summary>
        private int GetFolderColor(string folderId)
        {
            if (State.EditedTimeline != null)
            {
                var calendar = ((OutlookCalendarTimeline) State.EditedTimeline).OutlookCalendars.SingleOrDefault(x => x.OutlookCalendarId == folderId);
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }
            return ColorHelper.RgbValuesToColor(30, 144, 255); // Dodger blue
        }

        private bool CreateOrUpdateTimeline()
        {
            try
            {
                var checkedCalendars = OutlookCalendars.Where(x => x.IsChecked).Select(x => new OutlookCalendar { Name = x.OutlookCalendarFolder.Name, OutlookCalendarId = x.OutlookCalendarFolder.Id, Color = GetFolderColor(x.OutlookCalendarFolder.Id) }).ToList();

                // With nothing checked this returns false and leaves Error as it was. CanMove then
                // shows the connection status with no new exception.
                if (checkedCalendars.Count() == 0)
                {
                    return false;
                }

                // A new timeline comes from the factory with the plugin's type names. When
                // editing, the same instance is changed in place.
                OutlookCalendarTimeline timeline = State.EditedTimeline == null
                    ? (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.SourceTypeName)
                    // Modifies an existing timeline
                    : (OutlookCalendarTimeline)State.EditedTimeline;

                timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
                timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Name_UnnamedCalendar"];
                // Empty text falls back to 15 seconds. CanMove has already replaced text that is
                // not a number, so int.Parse sees digits here.
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 15 : int.Parse(UpdateInterval));
                timeline.UseCategories = UseCategories;

                timeline.OutlookCalendars = checkedCalendars;
                // Imports events from today's midnight to tomorrow's midnight, shifted by the day
                // start setting. The two factories create groups and activities tied to this
                // timeline. Any exception from Outlook goes to the catch below.
                OutlookCalendarImporter.GetEvents(
                    checkedCalendars,
                    UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now().Date, Clock.Now().AddDays(1).Date, globalAppSettings.GetSnapshot().GetDayStartShift());

                timeline.SourceAddress = "";

                // Uses the same EditedTimeline test as above to choose between adding a new
                // timeline and updating the existing one.
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(timeline);
                }
                else
                {
                    State.UpdateTimeline(timeline);
                }
            }
            catch (Exception exception)
            {
                // Stored for the view to bind to. Returning false stops the wizard from moving on.
                Error = exception;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hide Next button, as this is a single page wizard
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        /// <summary>
        /// Together with GetNextPage returning null, this makes the page the wizard's only and last
        /// step.
        /// </summary>
        public override bool IsLastPage => true;

        private bool CanMove()
        {
            // Empty or non-numeric text, such as "abc", is reset to "15" before saving. Values
            // such as "0" or "-5" pass TryParse and are kept.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
            {
                UpdateInterval = "15";
            }

            if (!CreateOrUpdateTimeline())
            {
                // Shown for any failure, including having no folder checked.
                ConnectionStatusVisible = true;
                return false;
            }

            return true;
        }
    }
}
