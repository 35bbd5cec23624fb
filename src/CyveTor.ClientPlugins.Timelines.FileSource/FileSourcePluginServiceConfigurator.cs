using System.Reactive.Subjects;
using CyveTor;
using Microsoft.Extensions.DependencyInjection;

namespace CyveTor.ClientPlugins.Timelines.FileSource;

public class FileSourcePluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        // The cache reports its updates to one subject, which others can observe.
        var fileSourceCacheUpdated = new Subject<FileSourceCacheUpdated>();
        services.AddSingleton<IObserver<FileSourceCacheUpdated>>(fileSourceCacheUpdated);
        services.AddSingleton<IObservable<FileSourceCacheUpdated>>(fileSourceCacheUpdated);
        services.AddSingleton<FileSourceCache>();
        services.AddSingleton<FileSourceService>();
        services.AddSingleton<FileSourceActivityFactory>();
        services.AddSingleton<FileSourceActivityFetcher>();
    }
}
