/*
 * The file attached to a cloud record (CloudObject.Body): a text such as the gzip+base64 JSON of
 * GameInfo and CloudConfigs, or an image such as a player's head, which can be published under a
 * public URL.
 */
using System;
using BestHTTP;
using Newtonsoft.Json.Linq;

public class CloudObjectBody
{
    private CloudObject m_owner;

    public CloudObjectBody(CloudObject owner)
    {
        m_owner = owner;
    }

    private string Url
    {
        get { return m_owner.GetUrl("objects/" + m_owner.Id + "/body"); }
    }

    /// <summary>
    /// On failure callback still runs, with null text.
    /// </summary>
    public void DownLoadText(Action<CloudObject, string, CloudRequestState> callback)
    {
        var request = new HTTPRequest(new Uri(Url), HTTPMethods.Get, (req, resp) =>
        {
            try
            {
                var state = new CloudRequestState(req, resp);
                callback(m_owner, state.ResponseSuccess ? resp.DataAsText : null, state);
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetDownLoadHead(request, m_owner.HeadPars);
        HTTPManager.SendRequest(request);
    }

    public void UploadImage(byte[] jpg, Action<CloudObject, CloudRequestState> callback)
    {
        var request = new HTTPRequest(new Uri(Url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                callback(m_owner, new CloudRequestState(req, resp));
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetUploadLoadImgHead(request, m_owner.HeadPars);
        request.RawData = jpg;
        HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// Makes the body readable without a token; callback gets its public URL, or null on failure.
    /// </summary>
    public void Publish(Action<string, CloudRequestState> callback)
    {
        var request = new HTTPRequest(new Uri(Url + "/publish"), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                var state = new CloudRequestState(req, resp);
                callback(state.ResponseSuccess ? JObject.Parse(resp.DataAsText)["url"].ToString() : null, state);
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetPublishHead(request, m_owner.HeadPars);
        request.RawData = System.Text.Encoding.UTF8.GetBytes("{}");
        HTTPManager.SendRequest(request);
    }
}
