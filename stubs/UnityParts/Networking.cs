// Stand-in for Unity's UnityWebRequest family (UnityEngine.Networking): real HTTP through one HttpClient;
// every request goes to env WEB_STANDIN (same path and query, header X-Original-Host = the named host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        UnityWebRequestAsyncOperation _op;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Put(string uri, string bodyData) =>
            new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData)));

        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            foreach (var section in multipartFormSections)
            {
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{section.sectionName}\"");
                if (section.fileName != null) Write($"; filename=\"{section.fileName}\"");
                Write("\r\n");
                if (section.contentType != null) Write($"Content-Type: {section.contentType}\r\n");
                Write("\r\n");
                body.Write(section.sectionData, 0, section.sectionData.Length);
                Write("\r\n");
            }
            Write($"--{boundary}--\r\n");
            var upload = new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary };
            return new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Sending again returns the first operation, where Unity throws because a request can
            // be sent only once.
            if (_op != null) return _op;
            _op = new UnityWebRequestAsyncOperation(this);
            var context = SynchronizationContext.Current;
            SendAsync().ContinueWith(t =>
            {
                // When the caller had no SynchronizationContext, Finish and the completed handlers
                // run on a thread-pool thread, unlike Unity, which completes requests on the main
                // thread.
                if (context != null) context.Post(_ => Finish(t.Result), null);
                else Finish(t.Result);
            }, TaskScheduler.Default);
            return _op;
        }

        async Task<(Result, long, string, byte[])> SendAsync()
        {
            try
            {
                var target = new Uri(url);
                var message = BestHTTP.WebRoute.Request(new HttpMethod(method), target);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                }
                foreach (var h in _headers)
                {
                    if (message.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                    if (message.Content == null) continue;
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var response = await BestHTTP.WebRoute.Client.SendAsync(message).ConfigureAwait(false);
                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                long code = (long)response.StatusCode;
                return response.IsSuccessStatusCode
                    ? (Result.Success, code, null, bytes)
                    : (Result.ProtocolError, code, $"HTTP/1.1 {code} {response.ReasonPhrase}", bytes);
            }
            catch (Exception e)
            {
                return (Result.ConnectionError, 0, "Cannot connect to destination host (" + e.Message + ")", null);
            }
        }

        void Finish((Result result, long code, string error, byte[] data) r)
        {
            responseCode = r.code;
            error = r.error;
            if (downloadHandler != null) downloadHandler.data = r.data;
            result = r.result;
            _op.Finish();
        }

        /// <summary>
        /// Does nothing here, unlike Unity, where Dispose frees the request's resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        public string sectionName { get; }
        public byte[] sectionData { get; }
        public string fileName => null;
        public string contentType => "text/plain; encoding=utf-8";

        public MultipartFormDataSection(string name, string data)
        {
            sectionName = name;
            sectionData = Encoding.UTF8.GetBytes(data);
        }
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        public string sectionName => "file";
        public byte[] sectionData { get; }
        public string fileName { get; }
        public string contentType { get; }

        public MultipartFormFileSection(string data, string fileName)
        {
            sectionData = Encoding.UTF8.GetBytes(data);
            this.fileName = fileName ?? "file.txt";
            contentType = "text/plain; charset=utf-8";
        }

        public MultipartFormFileSection(string fileName, byte[] data)
        {
            sectionData = data;
            this.fileName = fileName ?? "file.dat";
            contentType = "application/octet-stream";
        }
    }
}
