/*
 * In-memory audio bookkeeping. AudioManager looks entries up in an optional IAudioLibrary, wraps
 * each playing sound in an AudioSourceController and tracks those controllers. Effects are added
 * to a list and removed again through the controller's destroyed callback. Music is held in one
 * slot whose source is faded out and replaced when the track changes. A controller moves from
 * PLAYING to CLEANUP through a fade or through Destroy, and Destroy notifies its owner at most
 * once.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Architecture
{
    public enum AudioSourceState
    {
        PLAYING,
        CLEANUP
    }

    [Serializable]
    public class AudioLibraryEntry
    {
        public string ID;
        public float length = 1f;
        public float volume = 1f;

        public string Name => ID;
    }

    public interface IAudioLibrary
    {
        AudioLibraryEntry Get(string id);
    }

    public class BaseAudioLibrary : ScriptableObject, IAudioLibrary
    {
        public List<AudioLibraryEntry> entries = new List<AudioLibraryEntry>();

        /// <summary>
        /// Linear search: the first entry with the ID wins, and the result is null when none
        /// matches.
        /// </summary>
        public AudioLibraryEntry Get(string id) => entries.Find(e => e.ID == id);
    }

    // A set of library ids; GetRandom picks one of them.
    [Serializable]
    public class AudioLibraryEntryReference
    {
        public List<string> ids = new List<string>();

        /// <summary>
        /// The integer Range excludes its upper bound, so every index can be picked. The returned
        /// entry carries only the ID, with default length and volume; played through AudioManager,
        /// it is looked up again in the library by that ID.
        /// </summary>
        public AudioLibraryEntry GetRandom() =>
            ids == null || ids.Count == 0 ? null : new AudioLibraryEntry { ID = ids[UnityEngine.Random.Range(0, ids.Count)] };
    }

    // One playing sound. No audio is rendered: the source only keeps what plays and how loud.
    public class AudioSourceController
    {
        public readonly AudioLibraryEntry preset;
        readonly bool _loop;
        readonly Action<AudioSourceController> _destroyed;
        float _volume;

        public AudioSourceState SourceState { get; private set; }
        public bool IsDestroyed { get; private set; }

        public AudioSourceController(AudioLibraryEntry preset, bool loop, Action<AudioSourceController> destroyed)
        {
            this.preset = preset;
            _loop = loop;
            _destroyed = destroyed;
            _volume = preset.volume;
            SourceState = AudioSourceState.PLAYING;
        }

        public float GetVolume() => _volume;

        public bool IsLoop() => _loop;

        // Fades the volume to zero over fadeMs, then destroys the source.
        public async UniTask StopAndDestroyAsync(int fadeMs = 500)
        {
            // A second call while fading or after destruction returns at once, so only one fade
            // runs per source.
            if (SourceState == AudioSourceState.CLEANUP) return;
            SourceState = AudioSourceState.CLEANUP;
            var start = _volume;
            // Volume falls linearly from its starting value. Example: fadeMs 500 and start 0.8;
            // after 0.25 s the factor is 1 - 250/500 = 0.5, so the volume is 0.4. With fadeMs zero
            // or negative the loop never runs and the source is destroyed at once. A Destroy from
            // elsewhere also ends the loop.
            for (var t = 0f; t < fadeMs / 1000f && !IsDestroyed;)
            {
                await UniTask.Yield();
                t += Time.deltaTime;
                _volume = start * Math.Max(0f, 1f - t * 1000f / fadeMs);
            }
            Destroy();
        }

        public void Destroy()
        {
            // Repeated calls do nothing, so the callback fires only on the first one.
            if (IsDestroyed) return;
            IsDestroyed = true;
            SourceState = AudioSourceState.CLEANUP;
            _volume = 0;
            _destroyed?.Invoke(this);
        }
    }

    public interface IAudioManager
    {
        UniTask PlaySFXAsync(string id, bool loop = false);
        UniTask PlaySFXAsync(AudioLibraryEntry entry);
        UniTask PlaySFXAsync(AudioLibraryEntryReference reference);
        void PlayBGM(string id);
        void PlayBGM(AudioLibraryEntry entry);
        void StopBGM(int fadeMs);
    }

    // One music source (CurrentBGM, never null: silent until music plays) and any number of
    // effects (CurrentSfx). An effect lasts its library entry's length; a looping one lasts
    // until destroyed.
    public class AudioManager : IAudioManager
    {
        [Inject(Optional = true)] IAudioLibrary _library;

        readonly List<AudioSourceController> _sfx = new List<AudioSourceController>();
        AudioSourceController _bgm = Silent();

        public AudioSourceController CurrentBGM => _bgm;
        public IEnumerable<AudioSourceController> CurrentSfx => _sfx;

        /// <summary>
        /// The placeholder is already destroyed and in CLEANUP. The same-ID check in PlayBGM
        /// therefore never matches it, and stopping it returns at once.
        /// </summary>
        static AudioSourceController Silent()
        {
            var silent = new AudioSourceController(new AudioLibraryEntry { ID = "", volume = 0 }, true, null);
            silent.Destroy();
            return silent;
        }

        AudioLibraryEntry Find(string id)
        {
            // Null or empty ids return null without a warning. With no library bound, every other
            // lookup warns and returns null.
            if (string.IsNullOrEmpty(id)) return null;
            var entry = _library?.Get(id);
            if (entry == null) Debug.LogWarning("Audio entry not found: " + id);
            return entry;
        }

        public async UniTask PlaySFXAsync(string id, bool loop = false)
        {
            var entry = Find(id);
            if (entry == null) return;
            // The callback removes the source from the list when it is destroyed, whether by this
            // method or by code holding it through CurrentSfx.
            var source = new AudioSourceController(entry, loop, s => _sfx.Remove(s));
            _sfx.Add(source);
            // Example: length 1.5 at Time.time 10 ends the effect at 11.5. A looping effect
            // ignores this and waits for Destroy.
            var end = Time.time + entry.length;
            await UniTask.WaitUntil(() => source.IsDestroyed || (!loop && Time.time >= end));
            source.Destroy();
        }

        public UniTask PlaySFXAsync(AudioLibraryEntry entry) => PlaySFXAsync(entry?.ID);

        public UniTask PlaySFXAsync(AudioLibraryEntryReference reference) => PlaySFXAsync(reference?.GetRandom());

        public void PlayBGM(string id)
        {
            var entry = Find(id);
            if (entry == null) return;
            // Asking for the music already playing keeps it running. A track that is fading out is
            // in CLEANUP and does not count, so asking for it again starts a new source.
            if (_bgm.SourceState == AudioSourceState.PLAYING && _bgm.preset.ID == id) return;
            // The old track fades over 500 ms in the background while the new source is installed
            // at once.
            _bgm.StopAndDestroyAsync().Forget();
            _bgm = new AudioSourceController(entry, true, null);
        }

        public void PlayBGM(AudioLibraryEntry entry) => PlayBGM(entry?.ID);

        /// <summary>
        /// The fade is not awaited, and CurrentBGM keeps returning the fading source until the next
        /// PlayBGM.
        /// </summary>
        public void StopBGM(int fadeMs) => _bgm.StopAndDestroyAsync(fadeMs).Forget();
    }
}
