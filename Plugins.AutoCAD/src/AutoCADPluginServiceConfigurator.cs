using CyveTor;

using Microsoft.Extensions.DependencyInjection;

using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoCAD;

public class AutoCADPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, AutoCADRetriever>();
    }
}
