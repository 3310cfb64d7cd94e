/*
 * Code-behind whose constructor only builds the view's XAML-declared content through
 * InitializeComponent.
 */
using System.Windows;

using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView : ViewControl
    {
        public AddGoogleCalendarTimelineView()
        {
            InitializeComponent();
        }
    }
}
