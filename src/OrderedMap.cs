/*
 * A dictionary that also remembers insertion order: values live in a Dictionary while a parallel
 * key list sets the order for Values and enumeration. Adding an existing key replaces its value
 * and keeps its position, so Add(a), Add(b), Add(a) enumerates a then b.
 */
using System.Collections;
using System.Collections.Generic;

public class OrderedMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    private readonly Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();
    private readonly List<TKey> _keys = new List<TKey>();

    public int Count => _dict.Count;

    public System.Collections.Generic.IEnumerable<TValue> Values
    {
        get
        {
            foreach (var key in _keys)
                yield return _dict[key];
        }
    }

    public void Add(TKey key, TValue value)
    {
        if (!_dict.ContainsKey(key))
            _keys.Add(key);

        _dict[key] = value;
    }

    public bool Remove(TKey key)
    {
        if (_dict.Remove(key))
        {
            // Removing from the list scans the keys, so Remove takes linear time.
            _keys.Remove(key);
            return true;
        }
        return false;
    }

    public bool Contains(TKey key) => _dict.ContainsKey(key);

    public bool TryGetValue(TKey key, out TValue value) => _dict.TryGetValue(key, out value);

    public TValue this[TKey key]
    {
        // Throws KeyNotFoundException for a missing key; TryGetValue avoids that.
        get => _dict[key];
        set
        {
            if (!_dict.ContainsKey(key))
                _keys.Add(key);
            _dict[key] = value;
        }
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        // Adding a new key during enumeration changes the key list, and the List enumerator then
        // throws InvalidOperationException.
        foreach (var key in _keys)
            yield return new KeyValuePair<TKey, TValue>(key, _dict[key]);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
