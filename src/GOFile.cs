/*
 * Wraps the gofile.io web API with static async helpers built on UnityWebRequest and Json.NET:
 * reading folder content, asking for an upload server, creating folders, setting folder options
 * and uploading files. Each request hands its token and optional progress callback to
 * Web.AwaitAsyncOpWithProgressAsync, then deserializes the response body. Uploads go through
 * PostUploadCore, which adds the API token and target folder to the multipart form. It then stores
 * the server name from GetUploadURLServer in upServerName and posts to the URL built from that
 * name. Requests other than GetFileAndDeserialize and GetUploadURLServer throw when the request
 * result is not Success.
 */
using System;
using System.Threading;
using Architecture;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PRIRETRO
{
    public static class GOFile
    {
        /// <summary>
        /// Only used to build UploadAPIUrl; each upload first sets it to the server
        /// GetUploadURLServer names.
        /// </summary>
        public static string upServerName = "store4";

        /// <summary>
        /// The content id and ApiToken are concatenated into the query string as given; e.g. id abc
        /// gives getContent?contentId=abc&amp;token= followed by the token.
        /// </summary>
        public static string GetContentAPIUrl(string contentId)
        {
            return "https://api.gofile.io/getContent?contentId=" + contentId + "&token=" + ApiToken;
        }


        public static string UploadAPIUrl => "https://" + upServerName + ".gofile.io/uploadFile";

        public static string CreateFolderAPIUrl => "https://api.gofile.io/createFolder";
        public static string SetFolderOptionsAPIUrl => "https://api.gofile.io/setFolderOption";


        public static string ApiToken => "YOUR_GOFILE_API_TOKEN";
        public static string folderIdPriretro => "YOUR_MAIN_FOLDER_ID";

        public static string folderIdPRIRETROZips => "YOUR_ZIPS_FOLDER_ID";

        /// <summary>
        /// The response body is deserialized without checking the request result, so TResponse gets
        /// whatever JSON the server sent; any exception is written to the console and rethrown to
        /// the caller.
        /// </summary>
        public static async UniTask<TResponse> GetFileAndDeserialize<TResponse>(string contentId, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            try
            {
                using var webRequest = UnityWebRequest.Get(GetContentAPIUrl(contentId));
                var asyncRequest = webRequest.SendWebRequest();
                // With a callback, a cancelled token ends the wait without throwing; without one,
                // the wait throws on cancellation and the catch below rethrows it.
                await Web.AwaitAsyncOpWithProgressAsync("GetFile=" + contentId, asyncRequest, token, onProgressUpdateCallback);
                return JsonConvert.DeserializeObject<TResponse>(webRequest.downloadHandler.text);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }


        public static async UniTask<string> GetUploadURLServer()
        {
            try
            {
                using var webRequest = UnityWebRequest.Get("https://api.gofile.io/getServer");
                // Awaited directly, so this request reports no progress and takes no cancellation
                // token.
                await webRequest.SendWebRequest();
                var response = JsonConvert.DeserializeObject<ServerResponse>(webRequest.downloadHandler.text);
                if (response == null)
                {
                    // A body that deserializes to null, such as an empty one, becomes an exception
                    // here instead of a null dereference on the next line.
                    throw new InvalidCastException();
                }

                return response.data.server;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Json.NET writes these property names as the JSON keys of the request body, so they must
        /// keep this spelling and casing.
        /// </summary>
        private class CreateFolderRequest
        {
            public string parentFolderId { get; set; }
            public string token { get; set; }
            public string folderName { get; set; }
        }

        public static async UniTask<CreateFolderResponse> CreateFolder(string parentFolderId, string newFolderName, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            var data = new CreateFolderRequest()
            {
                token = ApiToken,
                folderName = newFolderName,
                parentFolderId = parentFolderId,
            };
            var json = JsonConvert.SerializeObject(data);
            // Sent as a PUT with the JSON string as its body; the content type is set on the
            // upload handler so the body is marked as JSON.
            using var www = UnityWebRequest.Put(CreateFolderAPIUrl, json);
            www.uploadHandler.contentType = "application/json";
            var asyncRequest = www.SendWebRequest();
            await Web.AwaitAsyncOpWithProgressAsync("Create folder " + newFolderName + " in " + parentFolderId + " ", asyncRequest, token,
                onProgressUpdateCallback);
            // A request still in progress also fails this check, which covers a wait cut short by
            // cancellation when a callback was given.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("Form error" + www.error);
                throw new Exception(www.error);
            }

            Debug.Log("create folder complete!" + www.downloadHandler.text);
            return JsonConvert.DeserializeObject<CreateFolderResponse>(www.downloadHandler.text);
        }

        /// <summary>
        /// Each member maps to a lowercase option name in SetFolderOptions.
        /// </summary>
        public enum SetFolderOption
        {
            PUBLIC,
            PASSWORD,
            DESCRIPTION,
            EXPIRE,
            TAGS,
        }

        public class SetFolderOptionsRequest
        {
            public string token { get; set; }
            public string folderId { get; set; }
            public string option { get; set; }
            public string value { get; set; }
        }
        public static async UniTask<bool> SetFolderOptions(string folderId, SetFolderOption option, string optionValue,
            CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            // The option name comes from the switch below; a value outside the enum, such as a
            // cast integer, sends an empty option name.
            var data = new SetFolderOptionsRequest()
            {
                token = ApiToken,
                folderId = folderId,
                option = option switch
                {
                    SetFolderOption.PUBLIC => "public",
                    SetFolderOption.PASSWORD => "password",
                    SetFolderOption.DESCRIPTION => "description",
                    SetFolderOption.EXPIRE => "expire",
                    SetFolderOption.TAGS => "tags",
                    _ => "",
                },
                value = optionValue
            };
            var json = JsonConvert.SerializeObject(data);
            using var www = UnityWebRequest.Put(SetFolderOptionsAPIUrl, json);
            www.uploadHandler.contentType = "application/json";
            var asyncRequest = www.SendWebRequest();
            await Web.AwaitAsyncOpWithProgressAsync("folder option for " + folderId + "  ", asyncRequest, token, onProgressUpdateCallback);
            // Failure throws, so the method never returns false; true only means the request
            // succeeded.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("Form error" + www.error);
                throw new Exception(www.error);
            }

            Debug.Log(" folder options complete! of " + Enum.GetName(typeof(SetFolderOption), option) + " with value " + optionValue +
                      www.downloadHandler.text);
            return true;
        }

        /// <summary>
        /// Sends the json string as the content of a file section named fileName, so text can be
        /// uploaded without writing it to disk.
        /// </summary>
        public static async UniTask<TResponse> PostUpload<TResponse>(string json, string fileName, string folderId, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
            formData.Add(new MultipartFormFileSection(json, fileName));
            return await PostUploadCore<TResponse>(formData, folderId, token, onProgressUpdateCallback);
        }

        public static async UniTask<TResponse> PostUpload<TResponse>(string filePath, string folderId, CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
            var fileName = Path.GetFileName(filePath);
            // Missing files and zero-length files both throw before any request is made; the whole
            // file is read into memory for the form.
            if (!File.Exists(filePath))
            {
                throw new Exception("File doesnt exist");
            }

            var bytes = File.ReadAllBytes(filePath);
            if (bytes.Length == 0)
            {
                throw new Exception("Cannot read bytes from file ");
            }
            formData.Add(new MultipartFormFileSection(fileName, bytes));
            return await PostUploadCore<TResponse>(formData, folderId, token, onProgressUpdateCallback);
        }
        
        private static async UniTask<TResponse> PostUploadCore<TResponse>(List<IMultipartFormSection> formData, string folderId,
            CancellationToken token,
            Action<ProgressUpdateData> onProgressUpdateCallback = null)
        {
            // These fields are appended to the caller's list, so a reused list would carry them
            // into the next call.
            formData.Add(new MultipartFormDataSection("token", ApiToken));
            formData.Add(new MultipartFormDataSection("folderId", folderId));
            // A server is requested before every upload and stored in the shared static that
            // UploadAPIUrl reads on the next line.
            upServerName = await GetUploadURLServer();
            using var www = UnityWebRequest.Post(UploadAPIUrl, formData);

            var asyncRequest = www.SendWebRequest();
            var progressName = "Upload file to gofile ";

            // The file name is looked up only when a callback exists, since the progress name
            // reaches nothing else.
            if (onProgressUpdateCallback != null)
            {
                // Each PostUpload overload adds exactly one file section, so the first one found
                // is the uploaded file.
                var file = formData.Find(e => e is MultipartFormFileSection);
                if (file != null)
                {
                    progressName += file.fileName;
                }
            }

            await Web.AwaitAsyncOpWithProgressAsync(progressName, asyncRequest, token, onProgressUpdateCallback);

            if (www.result != UnityWebRequest.Result.Success)
            {
                throw new Exception(www.error);
            }

            Debug.Log("Form upload complete!" + www.downloadHandler.text);
            return JsonConvert.DeserializeObject<TResponse>(www.downloadHandler.text);
        }
    }

    /// <summary>
    /// Property names match the JSON keys Json.NET reads from the data object of the createFolder
    /// response.
    /// </summary>
    public class CreateFolderResponseData
    {
        public string id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string parentFolder { get; set; }
        public int createTime { get; set; }
        public List<object> childs { get; set; }
        public string code { get; set; }
    }

    public class CreateFolderResponse
    {
        public string status { get; set; }
        public CreateFolderResponseData data { get; set; }
    }
}
