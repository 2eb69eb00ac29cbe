/*
 * Runtime services. PayloadController stores objects handed from one scene to the next.
 * GlobalActionBlocker tracks which registered providers are in the middle of an action, and
 * PoolManager recycles instantiated prefabs. The blocker's running set is static, so every
 * instance reports the same InProgress. PoolManager records which prefab each of its objects came
 * from, which lets a released object return to the right free list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Architecture
{
    // Hands objects from one scene to the next; one payload per type.
    public class PayloadController
    {
        readonly List<object> _payloads = new List<object>();

        public void AddPayloadAndCleanPreviousTypes(object payload)
        {
            // Only payloads of the exact same runtime type are replaced, so a subclass instance is
            // kept alongside its base type. payload must not be null, since its type is read.
            _payloads.RemoveAll(p => p.GetType() == payload.GetType());
            _payloads.Add(payload);
        }

        public T GetPayloadAndClear<T>() where T : class
        {
            // Returns the first payload assignable to T, or null, and removes every payload
            // assignable to T, so a second call for the same type gets null.
            var payload = _payloads.Find(p => p is T) as T;
            _payloads.RemoveAll(p => p is T);
            return payload;
        }
    }

    public interface IGlobalActionBlockerActionProvider
    {
        bool IsRunning { get; }
        System.Action<IGlobalActionBlockerActionProvider> Started { get; set; }
        System.Action<IGlobalActionBlockerActionProvider> Finished { get; set; }
    }

    // InProgress while a registered provider is between its Started and Finished.
    public class GlobalActionBlocker
    {
        static readonly HashSet<IGlobalActionBlockerActionProvider> Running = new HashSet<IGlobalActionBlockerActionProvider>();
        readonly HashSet<IGlobalActionBlockerActionProvider> _registered = new HashSet<IGlobalActionBlockerActionProvider>();

        public static bool InProgress
        {
            get
            {
                // Providers that are destroyed Unity objects are dropped here, since Unity's
                // equality reports them as null; otherwise they would keep InProgress true.
                Running.RemoveWhere(p => p is Object o && o == null);
                return Running.Count > 0;
            }
        }

        public void AddAction(IGlobalActionBlockerActionProvider provider)
        {
            // Each instance subscribes a provider only once; registering it again through the same
            // instance adds no handlers.
            if (!_registered.Add(provider)) return;
            provider.Started += p => Running.Add(p);
            provider.Finished += p => Running.Remove(p);
        }
    }

    public class StatusObject
    {
        public string Name { get; }
        public object Owner { get; }

        public StatusObject(string name, object owner)
        {
            Name = name;
            Owner = owner;
        }
    }

    public class BlockedStatus : StatusObject
    {
        public BlockedStatus(string name, object owner) : base(name, owner)
        {
        }
    }

    // Released objects are deactivated and handed out again for the same prefab.
    public class PoolManager
    {
        readonly Dictionary<GameObject, List<GameObject>> _free = new Dictionary<GameObject, List<GameObject>>();
        readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();

        public GameObject GetOrCreate(GameObject prefab)
        {
            if (_free.TryGetValue(prefab, out var free))
            {
                // Destroyed pooled objects are pruned first, then the most recently released
                // object is reused.
                free.RemoveAll(o => o == null);
                if (free.Count > 0)
                {
                    var pooled = free[free.Count - 1];
                    free.RemoveAt(free.Count - 1);
                    pooled.SetActive(true);
                    return pooled;
                }
            }
            var created = Object.Instantiate(prefab);
            created.SetActive(true);
            // Only objects recorded here can go back into a pool.
            _prefabOf[created] = prefab;
            return created;
        }

        public void ReleaseObject(GameObject obj)
        {
            if (obj == null) return;
            if (!_prefabOf.TryGetValue(obj, out var prefab))
            {
                // An object this pool did not create is destroyed instead of pooled.
                Object.Destroy(obj);
                return;
            }
            obj.SetActive(false);
            if (!_free.TryGetValue(prefab, out var free)) _free[prefab] = free = new List<GameObject>();
            // Releasing the same object twice keeps a single entry, so it is never handed out
            // twice at once.
            if (!free.Contains(obj)) free.Add(obj);
        }
    }

    public class CameraManager
    {
    }

    public class ActionManager
    {
    }

    public class SettingsManager
    {
    }
}
