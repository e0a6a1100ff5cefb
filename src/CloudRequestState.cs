/*
 * Records the outcome of one HTTP request as plain properties and logs it. The two-argument
 * constructor copies request and response data, or fills in a connection-failure result when the
 * response is null. The parameterless constructor stands for a request that never reached the
 * server. A static map keyed by request hash code is cleared for a request on success.
 */
using System;
using System.Collections.Generic;
using System.Text;

using BestHTTP;


public class CloudRequestState
{

    public CloudRequestState(HTTPRequest request, HTTPResponse response)
    {
        State = request.State;
        Url = request.Uri.ToString();
        Method = request.MethodType.ToString();
        // The request body is decoded only in debug mode, so RequestData is null otherwise.
        if (CloudInitializing.Instance.IsDebug && request.RawData != null)
        {
            RequestData = Encoding.UTF8.GetString(request.RawData, 0, request.RawData.Length);
        }

        ResponseCode = -1;
        if (response != null)
        {
            ResponseCode = response.StatusCode;
            Message = response.Message;
            DataText = response.DataAsText;
            ResponseSuccess = response.IsSuccess;

            CloudInitializing.Instance.Log(this);
        }
        else
        {
            // A null response means nothing came back, so -9999 keeps this case apart from any
            // real HTTP status.
            CloudLog.Log("[kiicloud] can't connect server! " + request.Uri.ToString());
            ResponseCode = -9999;
            Message = "can't connect server!";
            ResponseSuccess = false;
        }
    }

    public CloudRequestState()
    {
        // Reports success without a network call, so callers handle it the same way as a real 200
        // reply.
        ResponseCode = 200;
        ResponseSuccess = true;
        CloudLog.Log("[kiicloud] request need't to upload server!");
    }



    public HTTPRequestStates State { get; set; }

    public int ResponseCode { get; set; }
    public string Message { get; set; }
    public bool ResponseSuccess { get; set; }

    public string Url { get; set; }
    public string Method { get; set; }
    public string RequestData { get; set; }
    public string DataText { get; set; }

    /// <summary>
    /// Keyed by the request's GetHashCode; OnSuccess removes that request's entry.
    /// </summary>
    private static Dictionary<int, CloudError> m_errorMap = new Dictionary<int, CloudError>();
    class CloudError
    {
        public CloudError() { }
        public HTTPRequest Request { get; set; }
        public int RetryCount { get; set; }
    }

    public static void OnError(HTTPRequest request)
    {
    }

    public static void OnSuccess(HTTPRequest request)
    {
        int hash = request.GetHashCode();
        m_errorMap.Remove(hash);
    }
}
