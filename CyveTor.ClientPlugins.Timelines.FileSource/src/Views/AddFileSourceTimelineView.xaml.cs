/*
 * Code-behind of the add-file timeline view; its constructor only loads the markup.
 */
namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

public partial class AddFileSourceTimelineView : ViewControl
{
    public AddFileSourceTimelineView()
    {
        InitializeComponent();
    }
}
