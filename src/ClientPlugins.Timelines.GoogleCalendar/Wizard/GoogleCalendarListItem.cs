using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// One calendar in the add page's list, with change notification so the checkbox binding stays in sync.
    /// </summary>
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public string Id { get; set; }
        public string? Summary { get; set; }
        public string? Description { get; set; }
        public Brush BackgroundColor { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
