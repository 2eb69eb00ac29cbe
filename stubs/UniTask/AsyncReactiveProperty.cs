// Stand-in for UniTask's AsyncReactiveProperty<T>, IUniTaskAsyncEnumerable<T>, TimeoutController and Linq ForEachAwaitAsync (Cysharp.Threading.Tasks[.Linq]).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public interface IUniTaskAsyncEnumerable<out T>
    {
        IUniTaskAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default);
    }

    public interface IUniTaskAsyncEnumerator<out T>
    {
        T Current { get; }
        UniTask<bool> MoveNextAsync();
        UniTask DisposeAsync();
    }

    // Enumerating yields the current value first, then each value set while the consumer waits.
    public class AsyncReactiveProperty<T> : IUniTaskAsyncEnumerable<T>, IDisposable
    {
        readonly List<Enumerator> _waiting = new List<Enumerator>();
        T _value;

        public AsyncReactiveProperty(T value) { _value = value; }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                foreach (var e in _waiting.ToArray()) e.Publish(value);
            }
        }

        public static implicit operator T(AsyncReactiveProperty<T> property) => property.Value;

        public IUniTaskAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default) => new Enumerator(this, cancellationToken);

        public void Dispose()
        {
            foreach (var e in _waiting.ToArray()) e.End();
        }

        sealed class Enumerator : IUniTaskAsyncEnumerator<T>
        {
            readonly AsyncReactiveProperty<T> _parent;
            readonly CancellationToken _token;
            readonly CancellationTokenRegistration _registration;
            bool _first = true;
            TaskCompletionSource<bool> _next;

            public Enumerator(AsyncReactiveProperty<T> parent, CancellationToken token)
            {
                _parent = parent;
                _token = token;
                _registration = token.Register(() => { _parent._waiting.Remove(this); _next?.TrySetCanceled(_token); });
            }

            public T Current { get; private set; }

            public UniTask<bool> MoveNextAsync()
            {
                if (_token.IsCancellationRequested) return new UniTask<bool>(Task.FromCanceled<bool>(_token));
                if (_first)
                {
                    _first = false;
                    Current = _parent._value;
                    return UniTask.FromResult(true);
                }
                _next = new TaskCompletionSource<bool>();
                _parent._waiting.Add(this);
                return new UniTask<bool>(_next.Task);
            }

            internal void Publish(T value)
            {
                _parent._waiting.Remove(this);
                Current = value;
                _next.TrySetResult(true);
            }

            internal void End()
            {
                _parent._waiting.Remove(this);
                _next?.TrySetResult(false);
            }

            public UniTask DisposeAsync()
            {
                _registration.Dispose();
                _parent._waiting.Remove(this);
                return default;
            }
        }
    }

    // The timeout runs on frame time; the returned token is cancelled when it elapses or when the linked source is (which itself is never cancelled).
    public sealed class TimeoutController : IDisposable
    {
        readonly CancellationTokenSource _link;
        readonly DelayType _delayType;
        CancellationTokenSource _timeoutSource = new CancellationTokenSource();
        CancellationTokenSource _linked;
        CancellationTokenSource _timer;

        /// <summary>
        /// delayTiming is ignored: the timer always runs at PlayerLoopTiming.Update, whereas
        /// UniTask's TimeoutController uses the timing it is given.
        /// </summary>
        public TimeoutController(DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
        {
            _delayType = delayType;
        }

        public TimeoutController(CancellationTokenSource linkCancellationTokenSource, DelayType delayType = DelayType.DeltaTime, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update)
            : this(delayType, delayTiming)
        {
            _link = linkCancellationTokenSource;
        }

        public CancellationToken Timeout(TimeSpan timeout)
        {
            Reset();
            _timer = new CancellationTokenSource();
            var source = _timeoutSource;
            UniTask.Delay(timeout, _delayType, PlayerLoopTiming.Update, _timer.Token).Task
                .ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion) source.Cancel(); }, TaskContinuationOptions.ExecuteSynchronously);
            if (_link == null) return source.Token;
            _linked ??= CancellationTokenSource.CreateLinkedTokenSource(source.Token, _link.Token);
            return _linked.Token;
        }

        public void Reset()
        {
            _timer?.Cancel();
            _timer = null;
            if (!_timeoutSource.IsCancellationRequested) return;
            _timeoutSource = new CancellationTokenSource();
            _linked = null;
        }

        public void Dispose()
        {
            _timer?.Cancel();
            _linked?.Dispose();
        }
    }
}

namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
        public static async UniTask ForEachAwaitAsync<TSource>(this IUniTaskAsyncEnumerable<TSource> source, Func<TSource, UniTask> action, CancellationToken cancellationToken = default)
        {
            var e = source.GetAsyncEnumerator(cancellationToken);
            try
            {
                while (await e.MoveNextAsync()) await action(e.Current);
            }
            finally
            {
                await e.DisposeAsync();
            }
        }
    }
}
