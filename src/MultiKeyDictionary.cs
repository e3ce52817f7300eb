/*
 * A two-level dictionary. Reading an outer key with the indexer adds an empty inner dictionary
 * when that key is missing.
 */
using System;
using System.Collections.Generic;

public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>> {

    public Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!base.ContainsKey(key))
            {
                base.Add(key, new Dictionary<T2, T3>());
            }
            Dictionary<T2, T3> t;
            base.TryGetValue(key, out t);
            return t;
        }
    }

    /// <summary>
    /// Checks both keys without adding anything; it returns false when the outer key is absent.
    /// </summary>
    public Boolean ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> t;
        base.TryGetValue(key1, out t);
        if (t == null)
            return false;
        return t.ContainsKey(key2);
    }

}
