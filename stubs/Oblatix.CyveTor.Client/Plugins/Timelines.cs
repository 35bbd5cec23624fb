// Stand-in for the host client's timeline model: timelines, their entities and the registries plug-ins fill.
using System.Collections.Concurrent;
using Oblatix.CyveTor.Plugins.Timelines;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getDisplayName;

        public TimelineType(string spec, string typeName, Func<string> getDisplayName)
        {
            Spec = spec;
            TypeName = typeName;
            _getDisplayName = getDisplayName;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName() => _getDisplayName();
    }

    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string? genericTypeName, Func<Timeline, string>? getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            DisplayName = getDefaultDisplayName?.Invoke(this) ?? typeName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string? GenericTypeName { get; }
        public string DisplayName { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public string TimelineKey { get; set; } = Guid.NewGuid().ToString("N");
        public TimeSpan UpdateInterval { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>The timeline's own settings, by key.</summary>
        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        protected T GetPropertyValueOrDefault<T>(string key) =>
            Properties.TryGetValue(key, out var value) ? ValueConverter.To<T>(value) : default!;
    }
}

namespace Oblatix.CyveTor.Plugins.Groups
{
    public class Group
    {
        public int GroupId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public string SourceId { get; set; }
        public int Color { get; set; }
    }
}

namespace Oblatix.CyveTor.Plugins.Activities
{
    using Oblatix.CyveTor.Plugins.Groups;

    public class Activity
    {
        public int ActivityId { get; set; }
        public string SourceId { get; set; }
        public string? DisplayName { get; set; }
        public string DetailsDescription { get; set; }
        public string TooltipDescription { get; set; }
        public Group Group { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>An activity that belongs to one group only.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Oblatix.CyveTor.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}

namespace Oblatix.CyveTor.Shared.CyveTorGrammar
{
    public enum DefaultNodeBehavior
    {
        Include
    }
}

namespace Oblatix.CyveTor.Client.Plugins
{
    using Oblatix.CyveTor.Client.Views;
    using Oblatix.CyveTor.Client.Views.DayView;
    using Oblatix.CyveTor.Plugins.Activities;
    using Oblatix.CyveTor.Shared.CyveTorGrammar;

    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }

    public class SourceType
    {
        public SourceType(string name, Func<string> getTitle, int order)
        {
            Name = name;
            GetTitle = getTitle;
            Order = order;
        }

        public string Name { get; }
        public Func<string> GetTitle { get; }
        public int Order { get; }
        public string? HelpTopic { get; private set; }
        public string? Icon32Path { get; private set; }
        public Func<string>? GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory(string typeName, Func<Timeline> factory);
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineEntityFactory<TEntity>(string typeName, Func<TEntity> factory);
    }

    public interface ISourceTypeRegistry
    {
        void RegisterDayViewLoader(string typeName, IDayViewLoader loader);
        void RegisterAddTimelineViewModelFactory(string typeName, Func<WizardModel<TimelineEditorWizardState>> factory);
        void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher);
        void RegisterSourceType(SourceType sourceType);
    }
}
