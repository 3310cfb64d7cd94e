/*
 * Saves the timeline at the end of the wizard. Once a connection test has succeeded, it fills
 * either a new timeline or the one being edited from the page's fields and the shared credentials,
 * then adds it to or updates it in the wizard state.
 */
using System;
using System.Linq;
using Oblatix.CyveTor.Shared;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public partial class AddExchangeCalendarSourceTimelineViewModel
    {
        /// <summary>
        /// After a successful connection test, saves the new or edited timeline with the credentials' tokens.
        /// </summary>
        private bool ValidateCredentials()
        {
            // Only a successful OnTestConnection sets this; returning false makes SaveChanges show
            // the connection status instead.
            if (!IsAuthSuccess)
                return false;

            // When editing, the same timeline object is changed in place. Otherwise the factory
            // makes a new one, and the cast throws if it is not an ExchangeCalendarTimeline.
            var timeline = (ExchangeCalendarTimeline)(State.EditedTimeline
                ?? _timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, string.Empty));
            timeline.DisplayName = Title;
            // The text is whole seconds, so "1" gives a one-second interval. SaveChanges has
            // already replaced any unparsable value with "1", so Parse does not throw here.
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            timeline.Color = GetColor();
            timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
            timeline.AccessToken = _credentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
            // Each element of the cache is stored as an int; a null cache stays null.
            timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(t => (int)t).ToArray();
            timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

            if (State.EditedTimeline == null)
                State.AddTimeline(timeline);
            else
                State.UpdateTimeline(timeline);

            return true;
        }
    }
}
