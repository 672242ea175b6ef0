/*
 * Holds CachedImage values by key and owns them: Dispose calls DisposeAll, which disposes every
 * stored image and then empties the map, so the dictionary can be filled again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("Major Code Smell", "S3881:\"IDisposable\" should be implemented correctly")]
internal class DisposableDictionary<T> : IDisposable
{
    private readonly Dictionary<T, CachedImage> container = [];

    public CachedImage this[T key]
    {
        get => container[key];

        set => container[key] = value;
    }

    public void Dispose()
    {
        DisposeAll();
    }

    public void DisposeAll()
    {
        foreach (KeyValuePair<T, CachedImage> pair in container)
        {
            pair.Value.Dispose();
        }

        container.Clear();
    }

    public bool TryGetItem(T key, out CachedImage? entry)
    {
        return container.TryGetValue(key, out entry);
    }

    public void AddItem(T key, CachedImage entry)
    {
        // Dictionary.Add throws on a duplicate key, while the indexer setter replaces an entry
        // without disposing the image it held.
        container.Add(key, entry);
    }
}
