// Stand-in for the CyveTor client's cache: keeps values for a while, forgets them after maxDuration.
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Oblatix.CyveTor.Shared;

public class LruCache<TKey, TValue>
{
    private readonly ConcurrentDictionary<object, (TValue Value, DateTime Stored)> _items = new();
    private readonly TimeSpan? _maxDuration;

    /// <summary>
    /// Only maxDuration is kept; maxCount, maxSize, onCalculateSize, timeout and cacheNullValues
    /// limit nothing in this stub.
    /// </summary>
    public LruCache(int? maxCount, TimeSpan? maxDuration, int? maxSize, Func<TValue, int> onCalculateSize, TimeSpan? timeout, bool cacheNullValues)
    {
        _maxDuration = maxDuration;
    }

    public TValue this[TKey key]
    {
        set => _items[key] = (value, DateTime.UtcNow);
    }

    public TValue GetValueOrDefault(TKey key)
        => key != null && _items.TryGetValue(key, out var item) && !IsExpired(item.Stored) ? item.Value : default;

    public void RemoveExpired()
    {
        foreach (var key in _items.Where(i => IsExpired(i.Value.Stored)).Select(i => i.Key).ToList())
            _items.TryRemove(key, out _);
    }

    private bool IsExpired(DateTime stored) => _maxDuration.HasValue && DateTime.UtcNow - stored > _maxDuration.Value;
}
