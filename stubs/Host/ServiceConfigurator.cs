// Stand-in for the CyveTor client's plug-in service hook: each part's configurator puts its services in the container.
using Microsoft.Extensions.DependencyInjection;

namespace CyveTor;

public interface IServiceConfigurator
{
    void ConfigureServices(IServiceCollection services);
}
