// Stand-in for the host client's plug-in service hook.
using Microsoft.Extensions.DependencyInjection;

namespace CyveTor;

/// <summary>Lets a plug-in add its services to the host's container.</summary>
public interface IServiceConfigurator
{
    void ConfigureServices(IServiceCollection services);
}
