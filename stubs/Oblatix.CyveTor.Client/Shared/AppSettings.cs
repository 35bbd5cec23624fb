// Stand-in for the host client's settings: key/value settings, observable for their changes.
using System.Collections.Concurrent;
using System.Reactive.Subjects;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }

    public class GlobalAppSettings : IObservable<IGlobalAppSettingsSnapshot>
    {
        public const string DataDirKey = "DataDir";
        public const string DayStartShiftKey = "DayStartShift";

        private readonly ConcurrentDictionary<string, object?> _values;
        private readonly Subject<IGlobalAppSettingsSnapshot> _changes = new();

        public GlobalAppSettings(IDictionary<string, object?> values)
        {
            _values = new ConcurrentDictionary<string, object?>(values);
            Current = this;
        }

        /// <summary>The settings of the running client, for code that is not handed them.</summary>
        public static GlobalAppSettings? Current { get; private set; }

        /// <summary>The day-start shift: how long after midnight a day starts.</summary>
        public TimeSpan ShiftStartTime => GetSnapshot().Get<TimeSpan?>(DayStartShiftKey) ?? TimeSpan.Zero;

        public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(new Dictionary<string, object?>(_values));

        public void Set(string key, object? value)
        {
            _values[key] = value;
            _changes.OnNext(GetSnapshot());
        }

        public IDisposable Subscribe(IObserver<IGlobalAppSettingsSnapshot> observer) => _changes.Subscribe(observer);

        /// <summary>Where changed settings are saved from now on.</summary>
        public ISettingsSourceUpdater? SourceUpdater { get; private set; }

        public void SetSourceUpdater(ISettingsSourceUpdater sourceUpdater) => SourceUpdater = sourceUpdater;

        private sealed class Snapshot(Dictionary<string, object?> values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string key) => values.TryGetValue(key, out var value) ? ValueConverter.To<T>(value) : default!;
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.Get<string?>(GlobalAppSettings.DataDirKey) ?? Path.GetTempPath();
    }
}

namespace Oblatix.CyveTor.Shared
{
    using Oblatix.CyveTor.Shared.Logging;

    public static class SafeSubscribeExtensions
    {
        /// <summary>Subscribes so that an error of the handler is logged and does not end the subscription.</summary>
        public static IDisposable SafeSubscribe<T>(this IObservable<T> observable, Action<T> onNext) =>
            observable.Subscribe(new SafeObserver<T>(onNext));

        private sealed class SafeObserver<T>(Action<T> onNext) : IObserver<T>
        {
            public void OnNext(T value)
            {
                try
                {
                    onNext(value);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
            }

            public void OnError(Exception error) => ApplicationLog.WriteError(error);

            public void OnCompleted()
            {
            }
        }
    }
}
