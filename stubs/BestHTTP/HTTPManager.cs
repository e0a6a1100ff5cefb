// Stand-in for BestHTTP's HTTPManager: sends requests over System.Net.Http; finished callbacks run on the main thread (HTTPUpdateDelegator).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public static class HTTPManager
    {
        static readonly ConcurrentQueue<HTTPRequest> s_finished = new ConcurrentQueue<HTTPRequest>();
        static HttpClient s_client;
        static HttpClient s_noKeepAliveClient;

        public static bool KeepAliveDefaultValue { get; set; }

        public static HTTPRequest SendRequest(string url, OnRequestFinishedDelegate callback)
        {
            return SendRequest(new HTTPRequest(new Uri(url), HTTPMethods.Get, callback));
        }

        public static HTTPRequest SendRequest(HTTPRequest request)
        {
            HTTPUpdateDelegator.CheckInstance();
            request.State = HTTPRequestStates.Queued;
            request.Response = null;
            HttpRequestMessage message = BuildMessage(request);
            HttpClient client = GetClient(KeepAliveDefaultValue);
            Task.Run(() => Process(client, request, message));
            return request;
        }

        static HttpClient GetClient(bool keepAlive)
        {
            lock (s_finished)
            {
                if (keepAlive)
                {
                    return s_client ?? (s_client = CreateClient(TimeSpan.FromMinutes(2)));
                }
                return s_noKeepAliveClient ?? (s_noKeepAliveClient = CreateClient(TimeSpan.Zero));
            }
        }

        static HttpClient CreateClient(TimeSpan idleTimeout)
        {
            var handler = new SocketsHttpHandler { PooledConnectionIdleTimeout = idleTimeout, ConnectTimeout = TimeSpan.FromSeconds(20) };
            return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        static HttpRequestMessage BuildMessage(HTTPRequest request)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.MethodType.ToString().ToUpperInvariant()), request.Uri);
            if (request.RawData != null)
            {
                message.Content = new ByteArrayContent(request.RawData);
            }
            foreach (KeyValuePair<string, List<string>> header in request.Headers)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    continue;
                }
                if (message.Content == null)
                {
                    message.Content = new ByteArrayContent(new byte[0]);
                }
                message.Content.Headers.Remove(header.Key);
                message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        static async Task Process(HttpClient client, HTTPRequest request, HttpRequestMessage message)
        {
            request.State = HTTPRequestStates.Processing;
            using (var timeout = new CancellationTokenSource(request.Timeout))
            {
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(message, timeout.Token))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync(timeout.Token);
                        var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers) headers[h.Key] = new List<string>(h.Value);
                        foreach (var h in response.Content.Headers) headers[h.Key] = new List<string>(h.Value);
                        request.Response = new HTTPResponse((int)response.StatusCode, response.ReasonPhrase, headers, data);
                        request.State = HTTPRequestStates.Finished;
                    }
                }
                catch (OperationCanceledException)
                {
                    request.State = timeout.IsCancellationRequested ? HTTPRequestStates.TimedOut : HTTPRequestStates.ConnectionTimedOut;
                }
                catch (Exception e)
                {
                    request.State = e.InnerException is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
                }
                finally
                {
                    message.Dispose();
                }
            }
            s_finished.Enqueue(request);
        }

        // Called by HTTPUpdateDelegator once a frame: hands finished requests to their callbacks.
        internal static void OnUpdate()
        {
            HTTPRequest request;
            while (s_finished.TryDequeue(out request))
            {
                if (request.Callback == null)
                {
                    continue;
                }
                try
                {
                    request.Callback(request, request.Response);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
