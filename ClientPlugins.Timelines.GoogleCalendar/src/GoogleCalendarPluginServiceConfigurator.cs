/*
 * Fills the plugin's service container. The calendar service is built at once from the plugin's
 * content directory. The importer, day-view loader and activity fetcher are single shared
 * instances, while the wizard view model is transient, so each request gets a fresh one.
 */
using ClientPlugins.Timelines.GoogleCalendar;
using Oblatix.CyveTor.Shared.Plugins;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;
using CyveTor;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
    {
        private readonly PluginContext _pluginContext;

        public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
        {
            _pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton(new GoogleCalendarService(_pluginContext.ContentDir));
            services.AddSingleton<GoogleCalendarImporter>();

            services.AddSingleton<GoogleCalendarDayViewLoader>();
            services.AddSingleton<GoogleCalendarActivityFetcher>();
            services.AddTransient<Wizard.AddGoogleCalendarTimelineViewModel>();
        }
    }
}
