// Stand-in for UniTask's extensions (Cysharp.Threading.Tasks): Forget, ContinueWith, AttachExternalCancellation, destroy tokens, awaiting UnityWebRequest.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task) => LogFault(task.Task);

        public static void Forget<T>(this UniTask<T> task) => LogFault(task.Task);

        public static async UniTask ContinueWith(this UniTask task, Action continuationFunction)
        {
            await task;
            continuationFunction();
        }

        static void LogFault(Task task)
        {
            if (task.IsCompleted) Report(task);
            else task.GetAwaiter().OnCompleted(() => Report(task));
        }

        static void Report(Task task)
        {
            if (task.IsFaulted && !(task.Exception.InnerException is OperationCanceledException))
                Debug.LogException(task.Exception.InnerException);
        }

        // The await ends with OperationCanceledException on cancel; the inner work keeps running.
        public static UniTask AttachExternalCancellation(this UniTask task, CancellationToken cancellationToken)
            => cancellationToken.CanBeCanceled ? new UniTask(Race(task.Task, cancellationToken)) : task;

        public static UniTask<T> AttachExternalCancellation<T>(this UniTask<T> task, CancellationToken cancellationToken)
            => cancellationToken.CanBeCanceled ? new UniTask<T>(Race(task.Task, cancellationToken)) : task;

        static async Task Race(Task task, CancellationToken token)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (token.Register(() => cancelled.TrySetCanceled(token)))
                await await Task.WhenAny(task, cancelled.Task);
        }

        static async Task<T> Race<T>(Task<T> task, CancellationToken token)
        {
            await Race((Task)task, token);
            return task.Result;
        }

    }

    public static class AsyncTriggerExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this Component component) => GetCancellationTokenOnDestroy(component.gameObject);

        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null) return new CancellationToken(true);
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>() ?? gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }
    }

    // Cancels its token when its GameObject is destroyed (OnDestroy; polled each frame while Awake has not run, since then OnDestroy never comes).
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        CancellationTokenSource _source;

        public CancellationToken CancellationToken
        {
            get
            {
                if (_source != null) return _source.Token;
                var source = _source = new CancellationTokenSource();
                if (!awoken) UniTask.WaitFor(() => this == null, default).Task.ContinueWith(_ => source.Cancel(), TaskContinuationOptions.ExecuteSynchronously);
                return source.Token;
            }
        }

        void OnDestroy() => _source?.Cancel();
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest unityWebRequest) : base(unityWebRequest.error)
        {
            UnityWebRequest = unityWebRequest;
            Result = unityWebRequest.result;
            Text = unityWebRequest.downloadHandler?.text;
        }

        public UnityWebRequest UnityWebRequest { get; }
        public UnityWebRequest.Result Result { get; }
        public string Text { get; }
    }

    public static class UnityAsyncExtensions
    {
        public static UnityWebRequestAsyncOperationAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation) => new UnityWebRequestAsyncOperationAwaiter(asyncOperation);

        // Throws UnityWebRequestException when the request failed, as UniTask does.
        public readonly struct UnityWebRequestAsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            readonly UnityWebRequestAsyncOperation _op;
            internal UnityWebRequestAsyncOperationAwaiter(UnityWebRequestAsyncOperation op) { _op = op; }
            public bool IsCompleted => _op.isDone;
            public UnityWebRequest GetResult()
            {
                var request = _op.webRequest;
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError
                    || request.result == UnityWebRequest.Result.DataProcessingError)
                    throw new UnityWebRequestException(request);
                return request;
            }
            public void OnCompleted(Action continuation) => _op.completed += _ => continuation();
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }
}
