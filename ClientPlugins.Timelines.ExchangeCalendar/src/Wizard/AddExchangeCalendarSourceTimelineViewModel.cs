/*
 * Wizard page for adding or editing an Exchange calendar timeline. The constructor sets defaults.
 * When an existing timeline is edited, OnViewLoaded copies its title and interval, loads its
 * stored token into the shared credentials and starts a connection test. OnTestConnection
 * refreshes the token, makes a trial calendar read and records the outcome in IsAuthSuccess and
 * Error. CanMoveToNextPage runs SaveChanges on the UI dispatcher; SaveChanges normalises the
 * interval and calls ValidateCredentials to store the timeline. The cancellation source exists
 * only while a test runs, which is the only time OnCancel acts.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Common;
using System.Windows;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Common.Servers.Repositories;
using System;
using Oblatix.CyveTor.Client.Main.Views;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineView : Oblatix.CyveTor.Client.Main.Views.ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            this.InitializeComponent();
        }
    }

    public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        /// <summary>
        /// Bound command that runs OnTestConnection; it can always execute.
        /// </summary>
        public DelegateCommand TestConnectionCommand { get; set; }

        private readonly ITimelineFactory _timelineFactory;
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly Office365Authentication _authentication;
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService _calendarService;
        private readonly IPE _iPE;
        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Set only in OnViewLoaded for an edited timeline. The token refresh receives its
        /// negation: true for a new timeline, false for an edited one.
        /// </summary>
        private bool _isEditingTimeline;

        /// <summary>
        /// Not null only while a connection test is running, which lets OnCancel tell whether there
        /// is anything to cancel.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Kept as text for the input box; ValidateCredentials parses it as whole seconds.
        /// </summary>
        private string _updateInterval;
        public string UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                // Like the other setters here, it raises PropertyChanged only when the value
                // actually changes.
                if (_updateInterval == value) return;
                _updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        private bool _connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get { return _connectionStatusVisible; }
            set
            {
                if (_connectionStatusVisible == value) return;
                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        private bool _isAuthSuccess;
        public bool IsAuthSuccess
        {
            get { return _isAuthSuccess; }
            set
            {
                if (_isAuthSuccess == value) return;
                _isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        /// <summary>
        /// Exception from the last failed test; cleared when a new test starts.
        /// </summary>
        private Exception _error;
        public Exception Error
        {
            get { return _error; }
            set
            {
                if (_error == value) return;
                _error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        private string _connectionErrorHelpTopic;
        public string ConnectionErrorHelpTopic
        {
            get { return _connectionErrorHelpTopic; }
            set
            {
                if (_connectionErrorHelpTopic == value) return;
                _connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
                                                          ITimelineEntityFactory timelineEntityFactory,
                                                         Office365Credentials credentials,
                                                         Office365Authentication authentication,
                                                         Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            _timelineFactory = timelineFactory;
            _timelineEntityFactory = timelineEntityFactory;
            _credentials = credentials;
            _authentication = authentication;
            _calendarService = office365CalenderService;
            _iPE = iIpe;
            _globalAppSettings = globalAppSettings;

            Name = Translation.Current["CalendarTimeline"];
            Title = Translation.Current["CalendarTimeline"];
            // One second by default, as ValidateCredentials reads it.
            UpdateInterval = "1";

            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            // Saving fails until a connection test succeeds.
            IsAuthSuccess = false;

            TestConnectionCommand = new DelegateCommand(OnTestConnection)
            {
                CanExecute = true
            };

            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (State.EditedTimeline != null)
            {
                // An empty display name falls back to the default translated title.
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["CalendarTimeline"] : State.EditedTimeline.DisplayName;

                // The edited timeline must be an ExchangeCalendarTimeline, or the cast throws
                // InvalidCastException.
                var exchangeTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
                // The interval is shown in seconds, so a one-hour interval appears as "3600".
                UpdateInterval = exchangeTimeline.UpdateInterval.TotalSeconds.ToString();
                // Stored credentials are loaded only when the timeline has a token; otherwise the
                // shared credentials keep what they held before.
                if (exchangeTimeline.AccessToken != null)
                    _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeTimeline);

                _isEditingTimeline = true;

                // Tests the stored credentials at once, so IsAuthSuccess reflects them. Because
                // the test is async void, the call returns at its first await and the page
                // finishes loading.
                OnTestConnection();
            }
        }

        /// <summary>
        /// Async void, so no caller observes its exceptions; every failure is caught and recorded
        /// below.
        /// </summary>
        async void OnTestConnection()
        {
            try
            {
                Error = null;
                ConnectionStatusVisible = false;
                ShowCancelButton = true;
                IsRefreshing = true;
                // A fresh source for each test; OnCancel uses it to stop the token refresh.
                _cancellationTokenSource = new CancellationTokenSource();

                // Resuming on the captured UI context lets the property setters after the await
                // run on the UI thread.
                await _authentication.RefreshTokenSilentlyAsync(!_isEditingTimeline, _cancellationTokenSource.Token).ConfigureAwait(true);

                // A zero-length read for today. The result is discarded; only whether the call
                // throws matters, because it shows whether the token works.
                await _calendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);

                IsAuthSuccess = true;

            }
            catch (Exception ex)
            {
                // Any exception counts as a failed test, including an OperationCanceledException
                // from a cancelled refresh.
                Error = ex;
                ApplicationLog.WriteError(ex);

                IsAuthSuccess = false;
                ConnectionStatusVisible = true;
            }
            finally
            {
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared so that OnCancel does nothing once the test has ended.
                _cancellationTokenSource = null;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Task.Run makes the result a Task, while Dispatcher.Invoke runs SaveChanges
            // synchronously on the UI thread, because it sets bound properties. The pool thread
            // waits for it and returns its result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(SaveChanges));
        }

        private int GetColor()
        {
            // An edited timeline keeps its colour; a new one starts as light grey (225, 225, 225).
            if (State.EditedTimeline != null) return ((ExchangeCalendarTimeline)State.EditedTimeline).Color;

            return ColorHelper.RgbValuesToColor(225, 225, 225);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // A single-page wizard: there is no next page, and this page is the last.
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        protected override void OnCancel()
        {
            // Acts only while a test runs: it cancels the test, disposes the source and closes the
            // wizard with Cancel. At any other time this override does nothing.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool SaveChanges()
        {
            // Empty or non-integer text, such as "abc" or "1.5", becomes "1" before
            // ValidateCredentials calls int.Parse.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out int _)) UpdateInterval = "1";
            if (ValidateCredentials()) return true;

            // A failed save, which happens when no test has succeeded, shows the connection
            // status.
            ConnectionStatusVisible = true;
            return false;
        }
    }
}
