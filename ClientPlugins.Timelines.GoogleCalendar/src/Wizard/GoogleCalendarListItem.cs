/*
 * A checkable row for one Google calendar in the wizard's list, with its id, summary, description
 * and a WPF brush for its colour.
 */
namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class GoogleCalendarListItem
    {
        public bool IsChecked { get; set; }
        public string Summary { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public System.Windows.Media.Brush BackgroundColor { get; set; }
    }
}
