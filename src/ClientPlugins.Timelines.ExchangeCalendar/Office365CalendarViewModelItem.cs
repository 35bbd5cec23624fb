using System.ComponentModel;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// One calendar in the add page's list, with change notification so the checkbox binding stays in sync.
    /// </summary>
    public class Office365CalendarViewModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public string Id { get; set; }
        public string Name { get; set; }
        public System.Drawing.Color CalendarColor { get; set; }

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
