// Stand-in for BestHTTP's HTTPResponse: status, reason phrase, headers and body of a finished request.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        readonly Dictionary<string, List<string>> m_headers;
        string m_dataAsText;

        internal HTTPResponse(int statusCode, string message, Dictionary<string, List<string>> headers, byte[] data)
        {
            StatusCode = statusCode;
            Message = message;
            m_headers = headers;
            Data = data;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public byte[] Data { get; private set; }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public string DataAsText
        {
            get
            {
                if (m_dataAsText == null && Data != null)
                {
                    m_dataAsText = Encoding.UTF8.GetString(Data);
                }
                return m_dataAsText;
            }
        }

        public string GetFirstHeaderValue(string name)
        {
            List<string> values;
            if (m_headers != null && m_headers.TryGetValue(name, out values) && values.Count > 0)
            {
                return values[0];
            }
            return null;
        }
    }
}
