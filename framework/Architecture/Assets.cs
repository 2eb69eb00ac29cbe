/*
 * Serializable stock entries and a ScriptableObject base that indexes them by id. The other asset
 * classes declare no members.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Architecture
{
    [Serializable]
    public class StockEntryBase
    {
        public string id;
    }

    // Entries are keyed by id (or by position when an entry has none), in list order.
    public class StockBase<TEntry> : ScriptableObject where TEntry : StockEntryBase
    {
        public List<TEntry> entries = new List<TEntry>();

        protected Dictionary<string, TEntry> entriesRuntimeDictionary
        {
            get
            {
                // A new dictionary is built on every read, so it follows the current list. On
                // duplicate keys TryAdd keeps the first entry: ids "a", "", "a" give the keys "a"
                // and "1".
                var dictionary = new Dictionary<string, TEntry>();
                for (var i = 0; i < entries.Count; i++)
                    dictionary.TryAdd(string.IsNullOrEmpty(entries[i].id) ? i.ToString() : entries[i].id, entries[i]);
                return dictionary;
            }
        }
    }

    public class ImageLibrary : ScriptableObject
    {
    }

    public class SpriteStock : ScriptableObject
    {
    }

    public class VideoLibrary : ScriptableObject
    {
    }
}
