// Stand-in for the host client's wizard pages, views and day view: what the add-timeline pages and loaders use.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Folders;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string name);
    }

    /// <summary>What an add-timeline wizard works on: the edited timeline, or the timelines it adds.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline? EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    /// <summary>One page of a wizard; the host shows it and moves on when CanMoveToNextPage allows.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public event Action<MessageButtons>? CloseRequested;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public string? ErrorMessage { get; set; }
        public TState State { get; set; } = new();
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; } = true;
        public Window? WindowHost { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Oblatix.CyveTor.Client.Main.Views
{
    using Oblatix.CyveTor.Client.Views;

    /// <summary>The base of the plug-ins' views.</summary>
    public class ViewControl : UserControl
    {
    }

    public static class ViewHelper
    {
        public static IServiceProvider? Services { get; set; }
        public static Oblatix.CyveTor.Shared.Plugins.IPluginServiceProvider? PluginServices { get; set; }

        public static MessageBoxResult ShowMessage(Window? owner, string message, string caption, MessageButtons buttons) =>
            owner == null
                ? MessageBox.Show(message, caption, buttons == MessageButtons.Ok ? MessageBoxButton.OK : MessageBoxButton.OKCancel)
                : MessageBox.Show(owner, message, caption, buttons == MessageButtons.Ok ? MessageBoxButton.OK : MessageBoxButton.OKCancel);

        public static void ShowError(Window? owner, Exception error) =>
            ShowMessage(owner, error.Message, "Error", MessageButtons.Ok);
    }
}

namespace Oblatix.CyveTor.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object? state)
        {
            Activities = activities;
            Folders = folders;
            State = state;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object? State { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Oblatix.CyveTor.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Oblatix.CyveTor.Common.Core
{
    /// <summary>A command bound to a button; the button is enabled while CanExecute holds.</summary>
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action _execute;
        private bool _canExecute = true;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool System.Windows.Input.ICommand.CanExecute(object? parameter) => CanExecute;

        public void Execute(object? parameter) => _execute();
    }
}
