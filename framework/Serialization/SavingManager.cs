/*
 * Saves and restores the state of each scene component that implements ISavable, keyed by type
 * name, as one JSON file per save in a folder under the persistent data path. SaveAsync raises
 * PreSave, checks that no BlockedStatus is registered and that savables exist, writes the file and
 * adds its slot to the cache. A restore resets and refills each savable found in the current
 * scene. The slot list is read lazily from the files' headers, spread over frames, and then
 * cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Architecture;
using Architecture.Result;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Serialization
{
    public class SavingStatusResolver
    {
        private readonly List<StatusObject> _statuses = new();

        public void Add(StatusObject status)
        {
            // Null and duplicates are ignored, so a single Remove call drops a status completely.
            if (status != null && !_statuses.Contains(status)) _statuses.Add(status);
        }

        public void Remove(StatusObject status) => _statuses.Remove(status);

        public bool IsBlocked => _statuses.Any(s => s is BlockedStatus);
    }

    // One JSON file a save: {slotName, saveType, dateTimeUtc, appVersion, savables: {TypeName: state}}.
    public class SavingManager
    {
        [Inject] private SavingOptions _options;
        [Inject] private SerializationManager _serializer;

        public event Action<RequestSaveArgs> PreSave;
        public event Action<SaveSlotRuntimeData> PostSave;
        public event Action<Error> SavingFailed;
        public event Action<SaveSlotRuntimeData> PostStateRestore;

        public SavingStatusResolver SavingStatusResolver { get; } = new();
        public bool IsRefreshingCache { get; private set; }

        private List<SaveSlotRuntimeData> _cache;

        /// <summary>
        /// An unset or empty folder name falls back to "Saves".
        /// </summary>
        public string GetRootSaveDirectoryPath() =>
            Path.Combine(Application.persistentDataPath, _options != null && !string.IsNullOrEmpty(_options.saveFolderName) ? _options.saveFolderName : "Saves");

        public string GetDefaultNewSlotNameWithExtra(string extra) =>
            $"{extra} {DateTime.Now:yyyy-MM-dd HH:mm:ss}";

        public bool IsAnySaveSlotFileExist() =>
            Directory.Exists(GetRootSaveDirectoryPath()) && Directory.EnumerateFiles(GetRootSaveDirectoryPath(), "*.json").Any();

        private static List<(string key, ISavable savable)> FindSavables()
        {
            var result = new List<(string, ISavable)>();
            foreach (var savable in Object.FindObjectsOfType<MonoBehaviour>().OfType<ISavable>())
            {
                var key = savable.GetType().Name;
                // The first component of a type is keyed by the bare type name and a repeat gets
                // its GameObject name appended, e.g. Player then Player/Companion.
                if (result.Any(r => r.Item1 == key)) key += "/" + ((MonoBehaviour)savable).gameObject.name;
                result.Add((key, savable));
            }
            return result;
        }

        public Result CanManualSave() => CanSave(FindSavables());

        private Result CanSave(List<(string key, ISavable savable)> savables)
        {
            if (SavingStatusResolver.IsBlocked) return new ErrorResult("Saving is blocked now");
            if (savables.Count == 0) return new ErrorResult("Nothing to save here");
            return new OKResult();
        }

        public async UniTask<Result> SaveAsync(RequestSaveArgs args)
        {
            PreSave?.Invoke(args);
            try
            {
                // Cancellation is checked once, before any work; past this point the save runs to
                // the end.
                args.token.ThrowIfCancellationRequested();
                var found = FindSavables();
                // A failed check becomes an exception so it leaves through the same catch as IO
                // errors and raises SavingFailed.
                if (CanSave(found) is ErrorResult blocked) throw new InvalidOperationException(blocked.Message);

                var savables = new JObject();
                foreach (var (key, savable) in found) savables[key] = savable.CaptureAsJToken();

                var utc = DateTime.UtcNow;
                var saveType = string.IsNullOrEmpty(args.SaveType) ? nameof(SaveType.MANUAL) : args.SaveType;
                var dir = GetRootSaveDirectoryPath();
                Directory.CreateDirectory(dir);
                // The UTC timestamp with seven fraction digits, followed by the save type, keeps
                // file names distinct and ordered by time.
                var path = Path.Combine(dir, $"{utc:yyyyMMdd-HHmmss-fffffff}-{saveType}.json");
                var root = new JObject
                {
                    ["slotName"] = args.slotName ?? GetDefaultNewSlotNameWithExtra(saveType),
                    ["saveType"] = saveType,
                    ["dateTimeUtc"] = utc,
                    ["appVersion"] = Application.version,
                    ["savables"] = savables
                };
                File.WriteAllText(path, _serializer.ToJson(root));

                // The in-memory root is passed so the file just written is not read back.
                var slot = ReadSlot(path, root);
                // Only an already-loaded cache is updated; if none exists yet, the next listing
                // reads this file from disk.
                _cache?.Add(slot);
                PostSave?.Invoke(slot);
                return new OKResult<SaveSlotRuntimeData>(slot);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Save failed: " + e.Message);
                SavingFailed?.Invoke(new Error(e.Message));
                return new ErrorResult(e.Message);
            }
        }

        private SaveSlotRuntimeData ReadSlot(string path, JObject root = null)
        {
            root ??= _serializer.FromJson(File.ReadAllText(path));
            // Only the header fields are read; the savables stay untouched until a restore.
            var utc = DateTime.SpecifyKind(root.Value<DateTime>("dateTimeUtc"), DateTimeKind.Utc);
            return new SaveSlotRuntimeData
            {
                Title = root.Value<string>("slotName"),
                SaveType = root.Value<string>("saveType"),
                DateTimeUtc = utc,
                DateTimeLocal = utc.ToLocalTime(),
                FilePath = path
            };
        }

        public async UniTask<List<SaveSlotRuntimeData>> GetAllCacheOrRefreshSaveFileSlotsOverFramesAsync(SaveType[] types)
        {
            if (_cache == null)
            {
                // A caller arriving during a refresh waits for it instead of starting a second
                // read.
                if (IsRefreshingCache) await UniTask.WaitUntil(() => !IsRefreshingCache);
                else await RefreshCacheAsync();
            }
            var names = types.Select(t => t.ToString()).ToList();
            // Filtering uses the enum names, so a slot whose saveType is a custom string outside
            // SaveType is not listed; results come newest first.
            return _cache.Where(s => names.Contains(s.SaveType)).OrderByDescending(s => s.DateTimeUtc).ToList();
        }

        private async UniTask RefreshCacheAsync()
        {
            IsRefreshingCache = true;
            var slots = new List<SaveSlotRuntimeData>();
            try
            {
                var dir = GetRootSaveDirectoryPath();
                var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json") : Array.Empty<string>();
                // At least one file is read per frame; with 5 and twelve files, it yields after
                // the 5th and the 10th.
                var perFrame = Math.Max(1, _options != null ? _options.filesReadPerFrame : 5);
                for (var i = 0; i < files.Length; i++)
                {
                    // An unreadable file is logged and skipped rather than aborting the listing.
                    try { slots.Add(ReadSlot(files[i])); }
                    catch (Exception e) { Debug.LogWarning($"Unreadable save {files[i]}: {e.Message}"); }
                    if ((i + 1) % perFrame == 0) await UniTask.Yield();
                }
            }
            finally
            {
                // Assigned in finally, so even a failure leaves a cache, possibly partial, and
                // clears the flag that waiters poll.
                _cache = slots;
                IsRefreshingCache = false;
            }
        }

        public async UniTask LoadAndRestoreLastSave()
        {
            // Every save type is listed, so the newest slot of any kind is restored.
            var slots = await GetAllCacheOrRefreshSaveFileSlotsOverFramesAsync((SaveType[])Enum.GetValues(typeof(SaveType)));
            if (slots.Count == 0)
            {
                Debug.LogWarning("No save to load");
                return;
            }
            await RestoreGameStateFromSaveSlotAsync(slots[0]);
        }

        public async UniTask RestoreGameStateFromSaveSlotAsync(SaveSlotRuntimeData slot)
        {
            JObject savables;
            try
            {
                // A file without a savables object yields an empty one, so each component is reset
                // and then handed a null token.
                savables = _serializer.FromJson(File.ReadAllText(slot.FilePath))["savables"] as JObject ?? new JObject();
            }
            catch (Exception e)
            {
                Debug.LogError($"Cannot load save {slot.FilePath}: {e.Message}");
                return;
            }
            foreach (var (key, savable) in FindSavables())
            {
                try
                {
                    // Resetting first means a component with no entry in the file ends in its
                    // default state; a component that throws does not stop the rest.
                    savable.ResetState();
                    savable.RestoreFromJToken(savables[key]);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // Raised even when some components threw during restore.
            PostStateRestore?.Invoke(slot);
        }

        public void ResetGameState(string name)
        {
            // Every savable found is reset, and each failure is logged on its own.
            foreach (var (key, savable) in FindSavables())
            {
                try { savable.ResetState(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
