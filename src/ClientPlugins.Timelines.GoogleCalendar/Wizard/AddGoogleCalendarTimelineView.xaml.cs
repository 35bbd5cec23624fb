/*
 * Code-behind whose constructor only loads the view's XAML markup through InitializeComponent.
 */
using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public partial class AddGoogleCalendarTimelineView : ViewControl
{
    public AddGoogleCalendarTimelineView()
    {
        InitializeComponent();
    }
}
