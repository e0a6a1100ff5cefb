/*
 * Calls a named server-side function by sending its JSON parameters in a POST, then hands the
 * parsed JSON reply and the request state to a callback.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using BestHTTP;

public class CloudServerCodeEntry
{
    /// <summary>
    /// The credentials are copied once here, so later changes to CloudInitializing do not reach
    /// this entry's headers.
    /// </summary>
    public CloudServerCodeEntry()
    {
        HeadPars = new HeadParameters()
        {
            AppId = CloudInitializing.Instance.AppID,
            Appkey = CloudInitializing.Instance.AppKey,
            Token = CloudInitializing.Instance.Token,
            ServerType = CloudInitializing.Instance.ServerType,
            Url = CloudInitializing.Instance.Url
        };
    }
    public HeadParameters HeadPars { get; set; }

    public void Execute(string serverPoint,
        JObject paras = null,
        Action<JObject, CloudRequestState> callback = null)
    {
        // The URL is read from CloudInitializing on every call rather than from HeadPars; with
        // base B, app A and point p it becomes B/api/apps/A/server-code/versions/current/p.
        var url = string.Format("{0}/api/apps/{1}/server-code/versions/current/{2}",
            CloudInitializing.Instance.Url, CloudInitializing.Instance.AppID, serverPoint);
        var req = new HTTPRequest(new Uri(url), HTTPMethods.Post, (request, response) =>
        {
            try
            {
                var requestState = new CloudRequestState(request, response);

                if (requestState.ResponseSuccess)
                {
                    var json = JObject.Parse(response.DataAsText);
                    if(callback != null)
                        callback(json, requestState);
                }
                else
                {
                    // On failure the callback still runs, with null JSON, so callers must check
                    // the state.
                    if (callback != null)
                        callback(null, requestState);
                }

                CloudRequestState.OnSuccess(request);
            }
            catch (Exception ex)
            {
                CloudLog.LogError(ex);
                CloudRequestState.OnError(request);
            }
        });

        HeadLoader.Instance.SetServerEndPointHead(req, HeadPars);
        
        if (paras != null)
        {
            // Without parameters the POST carries no body.
            req.RawData = Encoding.UTF8.GetBytes(paras.ToString());
        }

        HTTPManager.SendRequest(req);
    }

}
