/*
 * A bindable list entry that pairs a calendar folder with a checked flag. Each setter raises
 * PropertyChanged only when the value changes, so bound views refresh just on real edits.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public class OutlookCalendarModelItem : INotifyPropertyChanged
	{
		private bool _isChecked;
		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				// An equal assignment raises no event.
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged(nameof(IsChecked));
				}
			}
		}

		private OutlookCalendarFolder _outlookCalendarFolder;
		public OutlookCalendarFolder OutlookCalendarFolder
		{
			get => _outlookCalendarFolder;
			set
			{
				if (_outlookCalendarFolder != value)
				{
					_outlookCalendarFolder = value;
					OnPropertyChanged(nameof(OutlookCalendarFolder));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			// The null-conditional call skips raising when no handler is attached.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
