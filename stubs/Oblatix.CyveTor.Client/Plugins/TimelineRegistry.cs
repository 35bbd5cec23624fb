// Stand-in for the host client's registries: what plug-ins register, kept in memory by type name.
using Oblatix.CyveTor.Client.Plugins;
using Oblatix.CyveTor.Client.Views;
using Oblatix.CyveTor.Client.Views.DayView;
using Oblatix.CyveTor.Plugins.Activities;
using Oblatix.CyveTor.Plugins.Groups;
using Oblatix.CyveTor.Plugins.Timelines;

namespace Oblatix.CyveTor.Plugins;

public class TimelineRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineEntityFactory, ITimelineFactory
{
    private int _lastGroupId;

    public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
    public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
    public Dictionary<string, Func<object>> TimelineEntityFactories { get; } = new();
    public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
    public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();
    public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
    public Dictionary<string, SourceType> SourceTypes { get; } = new();

    public void RegisterTimelineFactory(string typeName, Func<Timeline> factory) => TimelineFactories[typeName] = factory;

    public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

    public void RegisterTimelineEntityFactory<TEntity>(string typeName, Func<TEntity> factory) =>
        TimelineEntityFactories[typeName] = () => factory()!;

    public void RegisterDayViewLoader(string typeName, IDayViewLoader loader) => DayViewLoaders[typeName] = loader;

    public void RegisterAddTimelineViewModelFactory(string typeName, Func<WizardModel<TimelineEditorWizardState>> factory) =>
        AddTimelineViewModelFactories[typeName] = factory;

    public void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher) => ActivityFetchers[typeName] = fetcher;

    public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

    /// <summary>Creates a timeline through the factory registered under its type name.</summary>
    public Timeline Create(string typeName, string name)
    {
        var timeline = TimelineFactories[typeName]();
        timeline.DisplayName = name;
        return timeline;
    }

    /// <summary>Makes a group or activity of the timeline, by the entity factory registered for its type where
    /// that makes a T.</summary>
    public T Create<T>(Timeline timeline)
    {
        if (TimelineEntityFactories.TryGetValue(timeline.TypeName, out var factory) && factory() is T registered)
        {
            return registered;
        }
        object entity = typeof(T) == typeof(Group)
            ? new Group { GroupId = Interlocked.Increment(ref _lastGroupId) }
            : new Activity();
        return (T)entity;
    }
}
