/*
 * Drives the single, final wizard page that creates or edits a timeline read from a CSV file. When
 * the view loads, an existing CSV timeline's path, settings and display name are copied onto the
 * page. The configure command opens the import dialog and keeps whatever settings it returns,
 * which also updates the shown file path. Finishing runs on the UI dispatcher and writes those
 * settings into a new timeline from the factory, or into State.EditedTimeline, then adds or
 * updates it in the wizard state.
 */
using CyveTor.ClientPlugins.Timelines.FileSource.Wizard.ImportDelimitedFile;

namespace CyveTor.ClientPlugins.Timelines.FileSource.Wizard;

public class AddFileSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    private readonly ITimelineFactory _timelineFactory;
    private readonly Func<ImportDelimitedFileWizardViewModel> _createImportDelimitedFileViewModel;
    private CsvFileSourceViewModelSettings? _csvFileSourceSettings;
    private string? _filePath;
    private string? _title;

    public DelegateCommand ConfigureFileCommand { get; set; }

    /// <summary>
    /// Assigning settings pushes their CSV path into FilePath so the view shows it, and null clears
    /// it; this property raises no change notification itself.
    /// </summary>
    private  CsvFileSourceViewModelSettings? CsvFileSourceSettings
    {
        get => _csvFileSourceSettings;
        set
        {
            // Records compare by value, so assigning settings equal to the current ones changes
            // nothing.
            if (value == _csvFileSourceSettings) return;
            _csvFileSourceSettings = value;
            FilePath = _csvFileSourceSettings?.CsvFilePath;
        }
    }

    public string? FilePath
    {
        get => _filePath;
        set
        {
            if (value == _filePath) return;
            _filePath = value;
            OnPropertyChanged();
        }
    }

    public string? Title
    {
        get => _title;
        set
        {
            if (_title == value)
                return;

            _title = value;
            OnPropertyChanged();
        }
    }

    public AddFileSourceTimelineViewModel(ITimelineFactory timelineFactory, Func<ImportDelimitedFileWizardViewModel> createImportDelimitedFileViewModel)
    {
        _timelineFactory = timelineFactory;
        _createImportDelimitedFileViewModel = createImportDelimitedFileViewModel;
        Name = Translation.Current["CyveTor.Plugin.CustomFileSource.Name"];

        ConfigureFileCommand = new DelegateCommand(ConfigureFile) { CanExecute = true };
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        // The edited timeline is cast without a check; a non-CSV type leaves settings null, so
        // finishing is refused until a file is configured.
        if (State.EditedTimeline != null)
        {
            var timeline = (FileSourceTimeline)State.EditedTimeline;
            if (timeline.FileSourceType == FileSourceType.Csv)
                CsvFileSourceSettings = new(timeline.SourceAddress, timeline.CsvSourceSettings);
        }

        // A null or empty display name falls back to the localized plugin name.
        Title = string.IsNullOrEmpty(State.EditedTimeline?.DisplayName)
            ? Translation.Current["CyveTor.Plugin.CustomFileSource.Name"]
            : State.EditedTimeline.DisplayName;
    }

    public override Task<bool> CanMoveToNextPage()
    {
        // The check is queued to a worker thread but runs through the application dispatcher,
        // because it touches view-model properties and wizard state; it yields false when no file
        // has been configured.
        return Task.Run(() =>
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                if (CsvFileSourceSettings != null && CreateTimeline(CsvFileSourceSettings))
                {
                    return true;
                }

                return false;
            });
        });
    }


    /// <summary>
    /// Always returns true; the edited timeline is updated in place, otherwise a fresh timeline is
    /// built from the plugin's type names.
    /// </summary>
    private bool CreateTimeline(CsvFileSourceViewModelSettings csvFileSourceSettings)
    {
        FileSourceTimeline timeline;

        if (State.EditedTimeline == null)
        {
            timeline = (FileSourceTimeline)_timelineFactory.Create(FileSourcePlugin.TimelineTypeName, FileSourcePlugin.GenericTimelineTypeName);
        }
        else
        {
            timeline = (FileSourceTimeline)State.EditedTimeline;
        }

        timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["CyveTor.Plugin.CustomFileSource.Name"];
        timeline.SourceAddress = csvFileSourceSettings.CsvFilePath;
        timeline.CsvSourceSettings = csvFileSourceSettings.Settings;
        timeline.FileSourceType = FileSourceType.Csv;
        // Every saved timeline gets a fixed one-minute update interval.
        timeline.UpdateInterval = TimeSpan.FromMinutes(1);


        // Adding versus updating follows the same null check used when choosing the timeline, so a
        // new timeline is added only once.
        if (State.EditedTimeline == null)
            State.AddTimeline(timeline);
        else
            State.UpdateTimeline(timeline);

        return true;
    }

    private void ConfigureFile()
    {
        // The dialog view model is disposed when this method returns, after its settings are read;
        // cancelling keeps the previous settings.
        using var viewModel = _createImportDelimitedFileViewModel();
        viewModel.Initialize(CsvFileSourceSettings);
        if (ViewHelper.ShowViewModelWindow(WindowHost, viewModel) == MessageButtons.Ok)
        {
            CsvFileSourceSettings = viewModel.GetSettings();
        }
    }

    /// <summary>
    /// No further page exists, so finishing happens from this page.
    /// </summary>
    public override WizardModel<TimelineEditorWizardState>? GetNextPage()
    {
        return null;
    }

    public override bool IsLastPage => true;
}
