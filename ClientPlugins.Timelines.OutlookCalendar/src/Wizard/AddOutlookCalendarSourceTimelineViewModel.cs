/*
 * Wizard page view model that lets the user pick Outlook calendar folders, a title, an update
 * interval in seconds and whether categories are used, then creates or updates an Outlook calendar
 * timeline. When the view loads, it lists every calendar folder, and when editing it restores the
 * existing timeline's selection and settings. Moving on starts a thread-pool task, which marshals
 * back to the UI dispatcher, normalizes the interval and calls TryCreateTimeline.
 * TryCreateTimeline imports the current day's events before saving the timeline into the wizard
 * state. A failure shows the connection status, and an exception is also stored in Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Common;
using Oblatix.CyveTor.Common.Core;
using Oblatix.CyveTor.Common.Localization;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public class AddOutlookCalendarSourceTimelineViewModel
		: WizardModel<TimelineEditorWizardState>
	{
		readonly ITimelineFactory m_timelineFactory;

		readonly ITimelineEntityFactory m_timelineEntityFactory;

		readonly GlobalAppSettings m_globalAppSettings;

		string m_updateInterval;

		string m_title;

		List<OutlookCalendarModelItem>? m_outlookCalendars;

		bool m_connectionStatusVisible;

		Exception? m_error;
		
		bool m_useCategories;

		public string UpdateInterval
		{
			get
			{
				return m_updateInterval;
			}

			set
			{
				if (m_updateInterval == value)
				{
					return;
				}

				m_updateInterval = value;
				OnPropertyChanged(nameof(UpdateInterval));
			}
		}

		public string Title
		{
			get
			{
				return m_title;
			}

			set
			{
				if (m_title == value)
				{
					return;
				}

				m_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}

		public List<OutlookCalendarModelItem>? OutlookCalendars
		{
			get
			{
				return m_outlookCalendars;
			}

			set
			{
				if (m_outlookCalendars == value)
				{
					return;
				}

				m_outlookCalendars = value;
				OnPropertyChanged(nameof(OutlookCalendars));
			}
		}

		public bool ConnectionStatusVisible
		{
			get
			{
				return m_connectionStatusVisible;
			}

			set
			{
				if (m_connectionStatusVisible == value)
				{
					return;
				}

				m_connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
			}
		}

		public Exception? Error
		{
			get
			{
				return m_error;
			}

			set
			{
				if (m_error == value)
				{
					return;
				}

				m_error = value;
				OnPropertyChanged(nameof(Error));
			}
		}

		/// <summary>
		/// Computed with no setter of its own, so OnViewLoaded raises its change notification after
		/// filling OutlookCalendars.
		/// </summary>
		public bool MultipleCalendars => OutlookCalendars != null && OutlookCalendars.Count > 1;

		public bool UseCategories
		{
			get
			{
				return m_useCategories;
			}

			set
			{
				if (m_useCategories == value)
				{
					return;
				}

				m_useCategories = value;
				OnPropertyChanged(nameof(UseCategories));
			}
		}

		public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			m_timelineFactory = timelineFactory;
			m_timelineEntityFactory = timelineEntityFactory;
			m_globalAppSettings = globalAppSettings;

			Name = Translation.Current["TimelineEditorAddSourceTitle"];
			Title = Translation.Current["TimelineEditorAddSourceTitle"];
			// The interval is in seconds, and "60" is also the fallback used when the field is
			// empty or not an integer.
			UpdateInterval = "60";

			HelpTopic = WebTopics.HelpAddOutlookTimeline;

			UseCategories = true;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			var outlookCalendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
			OutlookCalendars = outlookCalendarFolders.Select(a => new OutlookCalendarModelItem { OutlookCalendarFolder = a }).ToList();

			// With exactly one folder it is preselected, so the user can move on without ticking
			// anything.
			if (OutlookCalendars.Count == 1)
			{
				OutlookCalendars[0].IsChecked = true;
			}

			// Editing: folders whose ids match a saved calendar are checked, and saved ids with no
			// matching folder are ignored. The interval goes back to seconds, so two minutes shows
			// as "120".
			if (State.EditedTimeline != null)
			{
				OutlookCalendars.Where(a =>
					((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.Any(b =>
					b.OutlookCalendarId == a.OutlookCalendarFolder.Id)).Each(a => a.IsChecked = true);

				Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["TimelineEditorAddSourceTitle"] : State.EditedTimeline.DisplayName;
				UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
				UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
			}

			OnPropertyChanged(nameof(MultipleCalendars));
		}

		public override Task<bool> CanMoveToNextPage()
		{
			// The work runs on a pool thread, but OnMoveToNextPageClick invokes onto the
			// dispatcher, so the view model's properties are touched on the UI thread.
			return Task.Run(() => OnMoveToNextPageClick());
		}

		/// <summary>
		/// An edited timeline keeps each calendar's stored color, and any other folder gets RGB
		/// (255, 255, 0). Duplicate saved ids make SingleOrDefault throw, which TryCreateTimeline's
		/// catch reports through Error.
		/// </summary>
		int GetCalendarFolderColor(string folderId)
		{
			if (State.EditedTimeline != null)
			{
				var calendar = ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(a => a.OutlookCalendarId == folderId);

				if (calendar != null)
				{
					return calendar.Color;
				}
			}

			return ColorHelper.RgbValuesToColor(255, 255, 0);
		}

		bool TryCreateTimeline()
		{
			try
			{
				var outlookCalendars = OutlookCalendars
					.Where(a => a.IsChecked)
					.Select(a => new OutlookCalendar
					{
						Name = a.OutlookCalendarFolder.Name,
						OutlookCalendarId = a.OutlookCalendarFolder.Id,
						Color = GetCalendarFolderColor(a.OutlookCalendarFolder.Id)
					})
					.ToList();

				// An empty selection fails without setting Error, so the view shows the connection
				// status with whatever Error held before.
				if (!outlookCalendars.Any())
				{
					return false;
				}

				OutlookCalendarTimeline outlookCalendarTimeline;

				if (State.EditedTimeline == null)
				{
					outlookCalendarTimeline = (OutlookCalendarTimeline)m_timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName);
					outlookCalendarTimeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
				}
				else
				{
					outlookCalendarTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
				}

				outlookCalendarTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["TimelineEditorAddSourceTitle"];
				// When reached through OnMoveToNextPageClick, UpdateInterval already holds an
				// integer string, so int.Parse gets a parsable value.
				outlookCalendarTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 60 : int.Parse(UpdateInterval));

				// The import runs from today's date to today's date with the configured day-start
				// shift, and it creates groups and activities through the factory bound to this
				// timeline. Its return value is unused here, and any exception it throws lands in
				// the catch, so the timeline is not saved.
				OutlookCalendarImporter.GetEvents(outlookCalendars, UseCategories, () => m_timelineEntityFactory.Create<Oblatix.CyveTor.Plugins.Groups.Group>(outlookCalendarTimeline), () => m_timelineEntityFactory.Create<Oblatix.CyveTor.Plugins.Activities.Activity>(outlookCalendarTimeline), Clock.Now().Date, Clock.Now().Date, m_globalAppSettings.GetSnapshot().GetDayStartShift());

				outlookCalendarTimeline.SourceAddress = "";
				outlookCalendarTimeline.UseCategories = UseCategories;
				outlookCalendarTimeline.OutlookCalendars = outlookCalendars;

				// A new timeline is added to the wizard state, and an edited one is updated in
				// place.
				if (State.EditedTimeline == null)
				{
#pragma warning disable CA1849 // Call async methods when in an async method
					State.AddTimeline(outlookCalendarTimeline);
#pragma warning restore CA1849 // Call async methods when in an async method
				}
				else
				{
					State.UpdateTimeline(outlookCalendarTimeline);
				}
			}
			catch (Exception ex)
			{
				// The exception is kept for the view to display, and the page reports that it
				// cannot move on.
				Error = ex;

				return false;
			}

			return true;
		}

		public override WizardModel<TimelineEditorWizardState>? GetNextPage()
		{
			return null;
		}

		/// <summary>
		/// This is the wizard's only page, so GetNextPage returns null.
		/// </summary>
		public override bool IsLastPage => true;

		bool OnMoveToNextPageClick()
		{
			return Application.Current.Dispatcher.Invoke(() =>
			{
				// An empty or non-integer entry, such as "abc", is reset to "60" before the
				// timeline is built.
				if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
				{
					UpdateInterval = "60";
				}

				if (!TryCreateTimeline())
				{
					// Set on every failure, including the case where no calendar is checked.
					ConnectionStatusVisible = true;

					return false;
				}

				return true;
			});
		}
	}
}
