/*
 * Runs a one-page wizard step that links a timeline to Google Calendar and lets the user pick
 * which calendars it shows. For a new timeline, Authorize gets a credential from
 * GoogleCalendarService under a key made for this instance, then loads the calendar list under
 * that key. For an existing timeline, OnViewLoaded loads the list under the timeline's stored key
 * and re-checks the calendars it already shows. CanMoveToNextPage runs on the UI dispatcher, fills
 * in a new or existing timeline with the checked calendar ids, and adds it to or updates it in
 * State. Authorize and OnCancel share the cancellation source while authorization is pending.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Client;
using Oblatix.CyveTor.Client.Main.Views;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		/// <summary>
		/// Credentials and the calendar list are requested under this key before any timeline
		/// exists, and it becomes the new timeline's TimelineKey, so the timeline points at the
		/// credential obtained here.
		/// </summary>
		private readonly string tempTimelineKey = Guid.NewGuid().ToString();
		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;
		private DelegateCommand authorizeCommand;
		private string title;
		private bool connectionStatusVisible;
		private Exception error;
		private GoogleCalendarListItem[] calendarList;
		private bool calendarListVisible;
		private string connectionErrorHelpTopic;
		private UserCredential credential;
		/// <summary>
		/// Set only while Authorize is awaiting GetCredentials; OnCancel reads it to decide whether
		/// to cancel and close.
		/// </summary>
		private CancellationTokenSource codeCancellationTokenSource;

		public DelegateCommand AuthorizeCommand
		{
			get { return authorizeCommand; }
			private set { authorizeCommand = value; }
		}

		public string Title
		{
			get { return title; }
			set
			{
				if (title != value)
				{
					title = value;
					OnPropertyChanged(nameof(Title));
				}
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return connectionStatusVisible; }
			set
			{
				// Notifies the names RowNumberConnectionStatus and RowNumberGoogleLogo, not its
				// own name.
				if (connectionStatusVisible != value)
				{
					connectionStatusVisible = value;
					OnPropertyChanged("RowNumberConnectionStatus");
					OnPropertyChanged("RowNumberGoogleLogo");
				}
			}
		}

		public Exception Error
		{
			get { return error; }
			set
			{
				// Every change, including a reset to null, passes the new value to
				// ViewHelper.ShowError.
				if (error != value)
				{
					error = value;
					OnPropertyChanged("RowNumberConnectionError");
					ViewHelper.ShowError(WindowHost, error);
				}
			}
		}

		public GoogleCalendarListItem[] CalendarList
		{
			get { return calendarList; }
			set
			{
				if (calendarList != value)
				{
					calendarList = value;
					OnPropertyChanged(nameof(CalendarList));
				}
			}
		}

		public bool CalendarListVisible
		{
			get { return calendarListVisible; }
			set
			{
				if (calendarListVisible != value)
				{
					calendarListVisible = value;
					OnPropertyChanged("RowNumberCalendarList");
				}
			}
		}

		public string ConnectionErrorHelpTopic
		{
			get { return connectionErrorHelpTopic; }
			set
			{
				if (connectionErrorHelpTopic != value)
				{
					connectionErrorHelpTopic = value;
					OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
				}
			}
		}

		/// <summary>
		/// True once there is an edited timeline or a credential and no error; a new timeline whose
		/// credential was obtained but whose calendar list failed to load gives false.
		/// </summary>
		public bool ConnectionSuccessful
		{
			get
			{
				if (State.EditedTimeline == null && credential == null)
					return false;
				return Error == null;
			}
		}

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory,
			GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			Name = Translation.Current[GoogleCalendarPlugin.TimelineTypeName];
			Title = Translation.Current[GoogleCalendarPlugin.TimelineTypeName];
			HelpTopic = WebTopics.HelpAddGoogleTimeline;
			AuthorizeCommand = new DelegateCommand(Authorize);
			ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
		}

		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			if (State.EditedTimeline != null)
			{
				Title = String.IsNullOrEmpty(State.EditedTimeline.DisplayName)
					? Translation.Current["TXT_GOOGLE_CALENDAR"]
					: State.EditedTimeline.DisplayName;
				try
				{
					await RefreshCalendars();
				}
				catch (Exception exception)
				{
					Error = exception;
				}
			}

			// Only new timelines can authorize; existing ones reuse the credential stored under
			// their own key.
			AuthorizeCommand.CanExecute = State.EditedTimeline == null;
		}

		/// <summary>
		/// Clears Error and shows the busy state and cancel button before asking for a credential.
		/// A cancellation is swallowed and leaves any earlier credential in place, while other
		/// failures drop the credential. Calendars load only when a credential exists, and the
		/// status row is shown at the end in every case.
		/// </summary>
		private async void Authorize()
		{
			try
			{
				Error = null;
				IsRefreshing = true;
				ShowCancelButton = true;
				codeCancellationTokenSource = new CancellationTokenSource();
				await GetCredentials(codeCancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{

			}
			catch (Exception exception)
			{
				credential = null;
				Error = exception;
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				// With the source cleared, a later OnCancel neither cancels nor closes the wizard.
				codeCancellationTokenSource = null;
			}

			if (credential != null)
			{
				try
				{
					await RefreshCalendars();
				}
				catch (Exception exception)
				{
					Error = exception;
				}
			}

			OnPropertyChanged(nameof(ConnectionSuccessful));
			ConnectionStatusVisible = true;
		}

		private async Task<bool> GetCredentials(CancellationToken cancellationToken)
		{
			// The field, not the return value, is what Authorize and ConnectionSuccessful read
			// afterwards.
			credential = await googleCalendarService.GetCredentialsAsync(tempTimelineKey, cancellationToken);
			return credential != null;
		}

		private async Task RefreshCalendars()
		{
			var editedTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
			if (editedTimeline == null)
			{
				CalendarList = await googleCalendarService.GetCalendarList(tempTimelineKey);
			}
			else
			{
				// Example: if CalendarsToShow holds "a" and the service returns calendars "a" and
				// "b", "a" is checked and "b" keeps the state it came with.
				CalendarList = await googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);

				if (editedTimeline.CalendarsToShow != null)
				{
					CalendarList.Each(c =>
					{
						if (editedTimeline.CalendarsToShow.Contains(c.Id))
							c.IsChecked = true;
					});
				}
			}

			CalendarListVisible = true;
		}

		public override async Task<bool> CanMoveToNextPage()
		{
			// A pool thread blocks on Dispatcher.Invoke, so the property changes and State updates
			// in the internal check happen on the UI thread.
			return await Task.Factory.StartNew<bool>(
				() => Application.Current.Dispatcher.Invoke(new Func<bool>(CanMoveToNextPageInternal)));
		}

		private bool CanMoveToNextPageInternal()
		{
			// Hidden first so that a successful pass leaves the status row hidden; only the
			// failure path shows it again.
			ConnectionStatusVisible = false;

			GoogleCalendarTimeline editedTimeline;
			if (State.EditedTimeline == null)
			{
				if (credential == null)
					return false;

				// A new timeline without a credential was already rejected above, so one is
				// created only after authorization succeeded.
				editedTimeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName,
					String.Empty);
				editedTimeline.TimelineKey = tempTimelineKey;
				editedTimeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
				editedTimeline.SourceAddress = "";
			}
			else
			{
				editedTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
			}

			editedTimeline.DisplayName = !String.IsNullOrEmpty(Title) ? Title : Translation.Current["TXT_GOOGLE_CALENDAR"];
			// 1440 minutes is one day.
			editedTimeline.UpdateInterval = TimeSpan.FromMinutes(1440);

			// A list that never loaded counts as empty and takes the error path.
			var checkedCalendar = (CalendarList ?? new GoogleCalendarListItem[0]).Where(c => c.IsChecked).ToArray();
			if (!checkedCalendar.Any())
			{
				Error = new ArgumentException("Please select at least one calendar");
				ConnectionStatusVisible = true;
				return false;
			}

			editedTimeline.CalendarsToShow = checkedCalendar.Select(c => c.Id).ToArray();

			// The same null test as above decides between adding and updating, so an edited
			// timeline is never added twice.
			if (State.EditedTimeline == null)
				State.AddTimeline(editedTimeline);
			else
				State.UpdateTimeline(editedTimeline);

			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// This is the wizard's only page, so there is no next page.
			return null;
		}

		public override bool IsLastPage
		{
			get { return true; }
		}

		protected override void OnCancel()
		{
			// Acts only while authorization is pending: it cancels the token given to
			// GetCredentialsAsync and then closes the wizard.
			if (codeCancellationTokenSource != null)
			{
				codeCancellationTokenSource.Cancel();
				codeCancellationTokenSource.Dispose();
				OnCloseRequested(MessageButtons.Cancel);
			}
		}
	}
}
