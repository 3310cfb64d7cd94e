// Stand-in for the CyveTor client's wizard framework, plain: page models, the timeline editor's state, commands,
// translations and help topics. The WPF windows themselves are not rebuilt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Common
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class WebTopics
    {
        public const string AuthenticationIssues = "authentication-issues";
        public const string HelpAddExchangeTimeline = "add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "add-google-timeline";
        public const string HelpAddOutlookTimeline = "add-outlook-timeline";
        public const string HelpAddFileTimeline = "add-file-timeline";
    }
}

namespace Oblatix.CyveTor.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new();

        /// <summary>
        /// Every key comes back as itself: this stub translates nothing.
        /// </summary>
        public string this[string key] => key;
    }
}

namespace Oblatix.CyveTor.Common.Core
{
    public class DelegateCommand : System.Windows.Input.ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute) => _execute = execute;

        /// <summary>
        /// Setting this raises no CanExecuteChanged in this stub, so WPF controls bound to the
        /// command keep the state they last read.
        /// </summary>
        public bool CanExecute { get; set; } = true;

        public event EventHandler CanExecuteChanged;

        public void Execute()
        {
            if (CanExecute)
                _execute();
        }

        bool System.Windows.Input.ICommand.CanExecute(object parameter) => CanExecute;

        void System.Windows.Input.ICommand.Execute(object parameter) => Execute();
    }
}

namespace Oblatix.CyveTor.Client.Views
{
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<MessageButtons> CloseRequested;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }
        public object WindowHost { get; set; }
        public TState State { get; set; }

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        public abstract WizardModel<TState> GetNextPage();

        public void Cancel() => OnCancel();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons button) => CloseRequested?.Invoke(button);

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class ViewHelper
    {
        /// <summary>The host shows the view model in a dialog window; windows are not rebuilt here, so none is confirmed.</summary>
        public static MessageButtons ShowViewModelWindow(object windowHost, object viewModel) => MessageButtons.Cancel;

        /// <summary>
        /// In this stub the error is only written to the console log and no window is shown; a null
        /// error does nothing.
        /// </summary>
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                Oblatix.CyveTor.Shared.Logging.ApplicationLog.WriteError(error);
        }
    }
}

namespace Oblatix.CyveTor.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}
