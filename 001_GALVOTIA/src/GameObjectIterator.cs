/*
 * Walks a GameObject list by index, optionally wrapping to the start after the last item.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectIterator
{
    private readonly List<GameObject> _items;
    /// <summary>
    /// Starts before the first item so the first MoveNext yields index 0; Reset returns here.
    /// </summary>
    private int _index = -1;
    private readonly bool _loop;

    public GameObjectIterator(List<GameObject> items, bool loop = true)
    {
        _items = items;
        _loop = loop;
    }

    public bool MoveNext()
    {
        if (_items.Count == 0)
        {
            return false;
        }

        _index++;

        if (_index >= _items.Count)
        {
            if (_loop)
            {
                _index = 0;
                return true;
            }

            // The index stays past the end, so Current is null from then on.
            return false;
        }

        return true;
    }

    public GameObject Current => _index >= 0 && _index < _items.Count ? _items[_index] : null;

    public void Reset()
    {
        _index = -1;
    }
}
