/*
 * Wraps Google Calendar access for a timeline plugin. Each public call first authorizes the user
 * under a timeline key, then builds a read-only CalendarService with that credential, and hands
 * the actual requests to GoogleApiService. Tokens are kept in a FileDataStore at the given path,
 * so later authorizations for the same key can reuse them. Calendar color definitions are fetched
 * on the first event request and cached in CalendarColors. Calendar list entries become unchecked
 * list items with a brush made from their background color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Oblatix.CyveTor.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using CyveTor.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly FileDataStore _fileDataStore;
        private readonly string _googleClientSecret = @"YOUR_GOOGLE_CLIENT_SECRET";
        private readonly string _googleClientId = @"YOUR_GOOGLE_CLIENT_ID";

        private IDictionary<string, ColorDefinition> _calendarColors; 
        public IDictionary<string, ColorDefinition> CalendarColors
        {
            get => _calendarColors;
            set => _calendarColors = value;
        }

        public GoogleCalendarService(string keyPath)
        {
            // With fullPath set to true, keyPath is used as the token directory exactly as given,
            // not combined with the user's application data folder.
            _fileDataStore = new FileDataStore(keyPath, fullPath: true);
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var clientSecrets = new ClientSecrets()
                {
                    ClientId = _googleClientId,
                    ClientSecret = _googleClientSecret
                };
                var scopes = new[]
                {
                    CalendarService.Scope.CalendarReadonly,
                };
                // The timeline key is the user id under which the token is stored, so each
                // timeline keeps its own authorization.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    clientSecrets,
                    scopes,
                    timelineKey,
                    cancellationToken,
                    _fileDataStore).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // Missing or invalid client secrets surface as an ArgumentException, which is
                // replaced here by a message about the secret key download.
                throw new Exception(
                    @"Secret key not found. Please ensure that you downloaded the secret key correctly and that the download directory is set correctly.");
            }
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // Colors load only while the cache is null, so assigning null through the setter
            // forces a reload on the next call.
            if (CalendarColors == null)
            {
                await LoadColorsAsync(timelineKey);
            }

            // A new credential lookup and service instance is made on every call.
            var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);
            return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);
            var items = (await GoogleApiService.GetCalendarListAsync(service)).Items.Select(GetGoogleCalendarListItem);
            return items.ToArray();
        }

        private async Task LoadColorsAsync(string timelineKey)
        {
            var service = await GetCalendarServiceAsync(timelineKey).ConfigureAwait(false);
            CalendarColors = await GoogleApiService.GetColorsAsync(service);
        }

        private async Task<CalendarService> GetCalendarServiceAsync(string timelineKey)
        {
            // No cancellation token is passed in, so these internal authorizations cannot be
            // cancelled.
            UserCredential credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);
            return new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credential,
                ApplicationName = @"CyveTorGoogleCalendar",
            });
        }

        private Color ToColor(int argb)
        {
            // WPF Color has no integer overload, so the channels are split through System.Drawing.
            // For example, 0xFF336699 gives A=255, R=0x33, G=0x66, B=0x99.
            var color = System.Drawing.Color.FromArgb(argb);
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private GoogleCalendarListItem GetGoogleCalendarListItem(CalendarListEntry entry) =>
            new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = entry.Summary,
                Id = entry.Id,
                Description = entry.Description,
                BackgroundColor = new SolidColorBrush(ToColor(ColorHelper.ToArgb(entry.BackgroundColor)))
            };
    }
}
