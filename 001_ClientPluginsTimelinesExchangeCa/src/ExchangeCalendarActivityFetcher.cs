using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Common.Servers.Repositories;
using Oblatix.CyveTor.Plugins;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            var title = "Calendar : " + timeline.DisplayString;

            Func<Group> group = () => timelineEntityFactory.Create<Group>(timeline);
            Func<Activity> calendarEvent = () => timelineEntityFactory.Create<Activity>(timeline);
            
            var results = office365CalenderService.LoadData(credentials, startDate, endDate, title);
            results.Sort(new CalendarKeyComparer());
            var enumerable = results
                .OrderBy(a => a.EndTime)
                .GroupMerge(group, calendarEvent);

            foreach (var activity in enumerable)
            {
                yield return activity;
            }
        }
    }
}
