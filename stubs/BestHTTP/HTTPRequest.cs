// Stand-in for BestHTTP (BestHTTP): HTTPRequest over HttpClient; requests go to env WEB_STANDIN with header X-Original-Host.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }

    public class JsonValue { }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string DataAsText { get; internal set; }
    }

    public class HTTPRequest : IDisposable
    {
        readonly Uri _uri;
        readonly HTTPMethods _method;
        readonly OnRequestFinishedDelegate _callback;
        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        Task _task;
        bool _aborted;

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            _uri = uri;
            _method = methodType;
            _callback = callback;
        }

        public bool IsTimedOut { get; private set; }
        /// <summary>
        /// Never set in this stub, so a connect timeout shows only as IsTimedOut or a logged
        /// failure, while BestHTTP sets it when the connection itself times out.
        /// </summary>
        public bool IsConnectTimedOut { get; private set; }

        public void AddHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        public HTTPRequest Send()
        {
            _task ??= Run();
            return this;
        }

        // Awaiting the request waits until its callback has run.
        public TaskAwaiter GetAwaiter() => Send()._task.GetAwaiter();

        public void Abort()
        {
            _aborted = true;
            _cts.Cancel();
        }

        public void Dispose() { }

        async Task Run()
        {
            HTTPResponse response = null;
            try
            {
                using var message = WebRoute.Request(_method == HTTPMethods.Get ? HttpMethod.Get : HttpMethod.Post, _uri);
                // A non-GET request always goes with an empty body; this stub has no AddField or
                // RawData, which BestHTTP's request uses for its body.
                if (_method != HTTPMethods.Get) message.Content = new ByteArrayContent(Array.Empty<byte>());
                foreach (var h in _headers)
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                _cts.CancelAfter(TimeSpan.FromSeconds(60));
                using var answer = await WebRoute.Client.SendAsync(message, _cts.Token);
                response = new HTTPResponse { StatusCode = (int)answer.StatusCode, DataAsText = await answer.Content.ReadAsStringAsync() };
            }
            catch (OperationCanceledException) when (!_aborted) { IsTimedOut = true; }
            catch (Exception e) when (!_aborted) { Debug.LogWarning("HTTPRequest " + _uri + " failed: " + e.Message); }
            catch (Exception) { }
            try { _callback?.Invoke(this, response); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    // The one HttpClient of the HTTP stand-ins; sends to WEB_STANDIN (same path and query), never to the host the code names.
    internal static class WebRoute
    {
        internal static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        internal static HttpRequestMessage Request(HttpMethod method, Uri uri)
        {
            var standIn = Environment.GetEnvironmentVariable("WEB_STANDIN");
            if (string.IsNullOrEmpty(standIn)) throw new HttpRequestException("no web stand-in set (WEB_STANDIN) for " + uri.Host);
            var message = new HttpRequestMessage(method, new Uri(new Uri(standIn), uri.PathAndQuery));
            message.Headers.TryAddWithoutValidation("X-Original-Host", uri.Host);
            return message;
        }
    }
}

namespace BestHTTP.Authentication
{
    internal class Marker { }
}
