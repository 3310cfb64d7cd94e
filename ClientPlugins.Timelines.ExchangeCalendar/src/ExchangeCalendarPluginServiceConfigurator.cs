/*
 * Registers the plugin's services for dependency injection. Office 365 authentication,
 * credentials, data access and the calendar service, plus the day-view loader and the activity
 * fetcher, are each one shared instance. The add-timeline wizard view model is created anew for
 * each request.
 */
using CyveTor;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarPluginServiceConfigurator: IServiceConfigurator
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<Office365Authentication>();
            services.AddSingleton<Office365Credentials>();
            services.AddSingleton<CyveTor.Office365Calendar.DataAccessApi>();
            services.AddTransient<Wizard.AddExchangeCalendarSourceTimelineViewModel>();
            services.AddSingleton<Office365CalendarService>();
            
            services.AddSingleton<ExchangeCalendarDayViewLoader>();
            services.AddSingleton<ExchangeCalendarActivityFetcher>();
        }
    }
}
