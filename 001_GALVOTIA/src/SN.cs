/*
 * Holds a value-type field and a presence flag that Unity can serialize; reading Value while the
 * flag is unset throws InvalidOperationException.
 */
using System;
using UnityEngine;

/// <summary>
/// Serializable Nullable Wrapper
/// </summary>
[Serializable]
public struct SN<T> where T : struct
{
    [SerializeField] private T v;

    [SerializeField] private bool hasValue;

    public T Value
    {
        get
        {
            if (!HasValue)
            {
                throw new InvalidOperationException("Serializable nullable object must have a value.");
            }

            return v;
        }
    }

    public bool HasValue => hasValue;
    
    public override bool Equals(object obj)
    {
        // An empty wrapper equals only null; a filled one compares its value with obj through
        // T.Equals.
        if (!HasValue)
        {
            return obj == null;
        }

        if (obj == null)
        {
            return false;
        }

        return v.Equals(obj);
    }
}
