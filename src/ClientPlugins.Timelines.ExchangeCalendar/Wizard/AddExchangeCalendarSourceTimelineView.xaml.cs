using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

/// <summary>
/// The view of <see cref="AddExchangeCalendarSourceTimelineViewModel"/>.
/// </summary>
public partial class AddExchangeCalendarSourceTimelineView : ViewControl
{
    public AddExchangeCalendarSourceTimelineView()
    {
        this.InitializeComponent();
    }
}
