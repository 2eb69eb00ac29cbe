/*
 * Reads and replaces JSON documents stored on jsonblob.com by id. GetAndDeserialize sends a GET
 * and deserializes the body, and UpdateJson sends the JSON as a raw UTF-8 PUT body. jsonGet and
 * jsonUpdatePut build the same URL; only the HTTP method differs.
 */
using System;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace PRIRETRO
{
    public static class JSONBlob
    {
        public static string jsonGate => "https://jsonblob.com";
        public static string jsonGet(string id) => jsonGate + "/api/jsonBlob/" + id;
        public static string jsonUpdatePut(string id) => jsonGate + "/api/jsonBlob/" + id;

        /// <summary>
        /// Returns default(TResponse) when the request fails (an HTTP error or no connection) or the
        /// body is empty, so an error body is never read as the record.
        /// </summary>
        public static async UniTask<TResponse> GetAndDeserialize<TResponse>(string id, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            try
            {
                using var webRequest = UnityWebRequest.Get(jsonGet(id));
                var asyncRequest = webRequest.SendWebRequest();
                // With a callback, a cancelled token ends the wait early, and the unfinished
                // request then fails the check below, giving default; without a callback,
                // cancellation throws and is logged and rethrown.
                await Web.AwaitAsyncOpWithProgressAsync("GetFile=" + id, asyncRequest, token, onProgressUpdateCallback);
                if (webRequest.result != UnityWebRequest.Result.Success || string.IsNullOrEmpty(webRequest.downloadHandler.text))
                {
                    return default;
                }

                return JsonConvert.DeserializeObject<TResponse>(webRequest.downloadHandler.text);
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                throw;
            }
        }


        public static async UniTask<UnityWebRequest.Result> UpdateJson(string json, string id, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            using UnityWebRequest request = new UnityWebRequest(jsonUpdatePut(id), "PUT");
    

            byte[] bodyRaw = new UTF8Encoding().GetBytes(json);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Accept", "application/json");
            var asyncRequest = request.SendWebRequest();
            // The progress name shows at most the first five characters; Math.Min keeps Substring
            // in range, so "{}" is used whole.
            await Web.AwaitAsyncOpWithProgressAsync("JsonBlob " + json.Substring(0, Math.Min(5, json.Length)), asyncRequest, token, onProgressUpdateCallback);
            if (request.result != UnityWebRequest.Result.Success)
            {
                // Any non-Success result throws, so the value returned below is always Success.
                throw new Exception(request.error);
            }

            Debug.Log("JsonBlob upload complete!" + request.result);
            return request.result;
        }
    }
}
