/*
 * Code-behind for the wizard view that adds a calendar timeline; it only builds the XAML-defined
 * layout.
 */
using System.Windows.Controls;
using System.Windows.Markup;
using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddOutlookCalendarSourceTimelineView : ViewControl
    {
        public AddOutlookCalendarSourceTimelineView()
        {
            // InitializeComponent is generated from the matching XAML file.
            this.InitializeComponent();
        }
    }
}
