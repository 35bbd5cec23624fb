// Stand-in for the host client's cache and file watcher utilities.
using System.Reactive.Subjects;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>A cache that drops its least recently used entry past its capacity (0: no limit).</summary>
    public class LruCache<TKey, TValue> where TKey : notnull
    {
        private readonly int _capacity;
        private readonly Action<TKey, TValue>? _onEvicted;
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value)>> _entries;
        private readonly LinkedList<(TKey Key, TValue Value)> _order = new();

        public LruCache(int capacity, IEqualityComparer<TKey>? comparer, Action<TKey, TValue>? onEvicted)
        {
            _capacity = capacity;
            _onEvicted = onEvicted;
            _entries = new Dictionary<TKey, LinkedListNode<(TKey, TValue)>>(comparer);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (_entries.TryGetValue(key, out var node))
            {
                _order.Remove(node);
                _order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
            value = default!;
            return false;
        }

        public TValue this[TKey key]
        {
            set
            {
                Remove(key);
                _entries[key] = _order.AddFirst((key, value));
                if (_capacity > 0 && _entries.Count > _capacity)
                {
                    var last = _order.Last!.Value;
                    Remove(last.Key);
                    _onEvicted?.Invoke(last.Key, last.Value);
                }
            }
        }

        public bool Remove(TKey key)
        {
            if (!_entries.Remove(key, out var node))
            {
                return false;
            }
            _order.Remove(node);
            return true;
        }
    }

    /// <summary>Reports each change of one file, on a file system watcher.</summary>
    public sealed class FileChangeWatcher : IObservable<FileSystemEventArgs>, IDisposable
    {
        private readonly FileSystemWatcher _watcher;
        private readonly Subject<FileSystemEventArgs> _changes = new();

        public FileChangeWatcher(string fullPath)
        {
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(fullPath)!, Path.GetFileName(fullPath));
            _watcher.Changed += (_, e) => _changes.OnNext(e);
            _watcher.Created += (_, e) => _changes.OnNext(e);
            _watcher.Deleted += (_, e) => _changes.OnNext(e);
            _watcher.Renamed += (_, e) => _changes.OnNext(e);
        }

        public void Start() => _watcher.EnableRaisingEvents = true;

        public IDisposable Subscribe(IObserver<FileSystemEventArgs> observer) => _changes.Subscribe(observer);

        public void Dispose()
        {
            _watcher.Dispose();
            _changes.OnCompleted();
        }
    }
}
