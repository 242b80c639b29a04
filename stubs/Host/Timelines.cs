// Stand-in for the host's timeline API: timelines with their property bag, the entities they hold,
// the registries a plug-in registers its timeline and source types into, and the factories that
// create timelines and entities through those registries.
namespace Finkit.ManicTime.Plugins
{
    using Finkit.ManicTime.Plugins.Timelines;

    public abstract class TimelineEntity
    {
        public string SourceId { get; set; }
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : TimelineEntity, new();
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group : TimelineEntity
    {
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
        public string GroupId => SourceId;
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder : TimelineEntity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity : TimelineEntity
    {
        public string DisplayName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
        public Group Group { get; set; }
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Groups;

    public class TimelineType
    {
        private readonly Func<string> _getDefaultDisplayName;

        public TimelineType(string pluginSpec, string typeName, Func<string> getDefaultDisplayName)
        {
            PluginSpec = pluginSpec;
            TypeName = typeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public string PluginSpec { get; }
        public string TypeName { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => _getDefaultDisplayName();
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;
        private string _displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public Dictionary<string, object> Properties { get; } = new();

        public string DisplayName
        {
            get => _displayName ?? _getDefaultDisplayName(this);
            set => _displayName = value;
        }

        public TimeSpan UpdateInterval { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public long Timestamp { get; set; }
        public Func<Group> FindGroup { get; set; }
        public Func<Activity> CreateActivity { get; set; }

        /// <summary>The stored value when it has type T, else T's default.</summary>
        public T GetPropertyValueOrDefault<T>(string name) =>
            Properties.TryGetValue(name, out var value) && value is T typed ? typed : default;
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Folders;
    using Finkit.ManicTime.Plugins.Timelines;

    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, IEnumerable<Folder> folders, object timestamp)
        {
            Activities = activities.ToArray();
            Folders = folders.ToArray();
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
        Include
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    using Finkit.ManicTime.Plugins.Activities;
    using Finkit.ManicTime.Plugins.Timelines;
    using Finkit.ManicTime.Shared.ManicTimeGrammar;

    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Common
{
    using Finkit.ManicTime.Plugins.Timelines;

    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string sourceAddress);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    using Finkit.ManicTime.Client.Main.Views;
    using Finkit.ManicTime.Client.Plugins;
    using Finkit.ManicTime.Client.Views;
    using Finkit.ManicTime.Client.Views.DayView;
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Plugins;
    using Finkit.ManicTime.Plugins.Timelines;

    public class SourceType
    {
        public SourceType(string name, Func<string> getName, int order)
        {
            Name = name;
            GetName = getName;
        }

        public string Name { get; }
        public Func<string> GetName { get; }

        public SourceType WithHelpTopic(string helpTopic) => this;

        public SourceType WithIcon32Path(string icon32Path) => this;

        public SourceType WithGetDescription(Func<string> getDescription) => this;
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createEntity) where T : TimelineEntity;
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel);
    }

    /// <summary>Keeps what the plug-ins register, and creates timelines and entities through it.</summary>
    public class PluginRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        private readonly Dictionary<string, Func<Timeline>> _timelineFactories = new();
        private readonly List<(string TypeName, Type EntityType, Func<TimelineEntity> Create)> _entityFactories = new();

        public List<TimelineType> TimelineTypes { get; } = new();
        public List<SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes.Add(timelineType);

        public void RegisterTimelineFactory<T>(string typeName, Func<T> createTimeline) where T : Timeline =>
            _timelineFactories[typeName] = createTimeline;

        public void RegisterTimelineEntityFactory<T>(string typeName, Func<T> createEntity) where T : TimelineEntity =>
            _entityFactories.Add((typeName, typeof(T), createEntity));

        public void RegisterSourceType(SourceType sourceType) => SourceTypes.Add(sourceType);

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> createViewModel) =>
            AddTimelineViewModelFactories[sourceTypeName] = createViewModel;

        public Timeline Create(string typeName, string sourceAddress)
        {
            if (!_timelineFactories.TryGetValue(typeName, out var createTimeline))
                throw new ArgumentException($"No timeline factory is registered for {typeName}.", nameof(typeName));
            var timeline = createTimeline();
            timeline.SourceAddress = sourceAddress;
            return timeline;
        }

        /// <summary>The entity from the factory registered for the timeline's type, else the plain type.</summary>
        public T Create<T>(Timeline timeline) where T : TimelineEntity, new()
        {
            var factory = _entityFactories.FirstOrDefault(f => f.TypeName == timeline.TypeName && typeof(T).IsAssignableFrom(f.EntityType));
            return factory.Create != null ? (T)factory.Create() : new T();
        }
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    using Finkit.ManicTime.Plugins.Timelines;

    /// <summary>Saves timelines as the host's timeline store would, each save with a new timestamp.</summary>
    public class TimelinesMessageClient
    {
        private long _lastTimestamp;

        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = Interlocked.Increment(ref _lastTimestamp);
            return Task.FromResult(timeline);
        }
    }
}
