// Stand-in for BestHTTP's HTTPRequest: one request (uri, method, headers, raw body) and its state; sent by HTTPManager.
using System;
using System.Collections.Generic;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public class HTTPRequest
    {
        internal readonly Dictionary<string, List<string>> Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        internal readonly OnRequestFinishedDelegate Callback;

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
        }

        public Uri Uri { get; set; }
        public HTTPMethods MethodType { get; set; }
        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; internal set; }
        internal HTTPResponse Response { get; set; }
        internal TimeSpan Timeout { get; set; }

        public void AddHeader(string name, string value)
        {
            List<string> values;
            if (!Headers.TryGetValue(name, out values))
            {
                Headers[name] = values = new List<string>();
            }
            values.Add(value);
        }

        public void SetHeader(string name, string value)
        {
            Headers[name] = new List<string> { value };
        }
    }
}
