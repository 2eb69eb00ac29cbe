using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Architecture;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Zenject;

namespace PRIRETRO
{
    [Serializable]
    public class ProgressUpdateData
    {
        public string ActionName;
        public float progress;
    }

    /// <summary>
    /// Shared request helpers and the location of the game's JSON record.
    /// </summary>
    public class Web
    {
        public static string PRIRETROJsonFileName = "PRIRETRO.json";
        public static string PRIRETROJsonFileContentId = "YOUR_JSONBLOB_ID";


        /// <summary>Waits for asyncOperation to finish. Reports its progress meanwhile</summary>
        /// <param name="actionName">Just a meaningfull name describing what we are doing e.g downloading CharSheetBundle or instantiating BoardPrefab etc.</param>
        /// <param name="asyncOperation">Thing on which we will be awaiting for it to finish</param>
        /// <param name="token">You may request cancellation by requesting token to cancel</param>
        /// <param name="onProgressUpdateCallback">A callback that will get called every second of waiting as long as its not done and token doesn't request cancellation</param>
        public static async UniTask AwaitAsyncOpWithProgressAsync(string actionName, AsyncOperation asyncOperation, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            // A null or already-finished operation returns at once, without a final progress
            // callback.
            if (asyncOperation == null || asyncOperation.isDone)
            {
                return;
            }

            if (onProgressUpdateCallback != null)
            {
                ProgressUpdateData progressUpdate = new ProgressUpdateData()
                {
                    ActionName = actionName,
                    progress = 0,
                };
                // Polls once per real-time second, so callbacks arrive at most one per second, and
                // the first one comes after a 1-second wait even for fast requests. Cancellation
                // only ends the wait; it does not abort the request.
                while (!asyncOperation.isDone && !token.IsCancellationRequested)
                {
                    await UniTask.Delay(TimeSpan.FromSeconds(1), DelayType.Realtime, PlayerLoopTiming.TimeUpdate);
                    progressUpdate.progress = asyncOperation.progress;
                    onProgressUpdateCallback?.Invoke(progressUpdate);
                }

                // Reports 1 even when the loop ended through cancellation.
                progressUpdate.progress = 1;
                onProgressUpdateCallback?.Invoke(progressUpdate);
            }
            else
            {
                // Without a callback, cancellation throws OperationCanceledException, whereas the
                // callback branch above just returns.
                await UniTask.WaitUntil(() => asyncOperation.isDone).AttachExternalCancellation(token);
            }
        }

        public static async UniTask<PRIRETROJson> GetPRIRETROJson(CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            var response = await JSONBlob.GetAndDeserialize<PRIRETROJson>(Web.PRIRETROJsonFileContentId, token, onProgressUpdateCallback);
            Debug.Log("Got " + Web.PRIRETROJsonFileName + ": " + response);
            return response;
        }
    }
}
