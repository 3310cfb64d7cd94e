/*
 * Code-behind of the configure-file window view; its constructor only loads the markup.
 */
namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;

public partial class ImportDelimitedFileWizardView : ViewControl
{
    public ImportDelimitedFileWizardView()
    {
        InitializeComponent();
    }
}
