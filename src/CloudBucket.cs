/*
 * Wraps one remote data bucket. The constructor copies app id, key, token, server type and base
 * URL from the CloudInitializing singleton into HeadPars, and picks a URL template by scope;
 * CreateUrl later fills that template for each operation. Count, both Query overloads and Delete
 * each build an HTTPRequest, set its headers from HeadPars through HeadLoader, and send it with
 * BestHTTP. Their callbacks run later, from the response handler, not before the method returns.
 * Query results become CloudObjects bound to this bucket through CreateNewObj, which hands each
 * one the same unformatted template.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
public class CloudBucket
{
    /// <summary>
    /// Composite-format template whose placeholders CreateUrl fills; it stays empty if the scope
    /// matches none of the switch cases.
    /// </summary>
    protected string m_url = string.Empty;
    public CloudBucket(string name, BucketScope scope = BucketScope.Application)
    {
        // Values are copied once here, so a token or URL changed later on CloudInitializing does
        // not reach this bucket unless HeadPars is replaced; CreateUrl, however, reads ServerType
        // from the singleton directly.
        HeadPars = new HeadParameters()
        {
            AppId = CloudInitializing.Instance.AppID,
            Appkey = CloudInitializing.Instance.AppKey,
            Token = CloudInitializing.Instance.Token,
            ServerType = CloudInitializing.Instance.ServerType,
            Url = CloudInitializing.Instance.Url
        };
        Scope = scope;
        Name = name;
        switch (Scope)
        {
            case BucketScope.Application:
                // Placeholders are base URL, app id, bucket name and a trailing path segment.
                m_url = "{0}/api/apps/{1}/buckets/{2}/{3}";
                break;
            case BucketScope.Group:
                m_url = "{0}/api/apps/{1}/groups/{2}/buckets/{3}/{4}";
                break;
            case BucketScope.User:
                m_url = "{0}/api/apps/{1}/users/me/buckets/{2}/{3}";
                break;
        }
    }
    public HeadParameters HeadPars { get; set; }
    public string Name { get; protected set; }
    public CloudUser BelongUser { get; set; }
    public BucketScope Scope { get; protected set; }
    /// <summary>
    /// 查询数据
    /// </summary>
    /// <param name="query"></param>
    /// <param name="callback"></param>
    public void Count(CloudQuery query, Action<int, CloudRequestState> callback = null)
    {
        // A null query becomes a new CloudQuery, so a body is still sent.
        if (query == null)
            query = new CloudQuery();
        string url = CreateUrl(BucketOpt.Query);
        JArray array = new JArray();
        // The COUNT aggregation asks the server to store its result under count_field, the same
        // key read back from aggregations in the response.
        JObject itemCount = new JObject();
        itemCount.Add("type", "COUNT");
        itemCount.Add("putAggregationInto", "count_field");
        array.Add(itemCount);
        JObject jsonObj = query.toJson();
        // Requires toJson to return an object with a bucketQuery member; any aggregations already
        // there are replaced by this one-item list.
        jsonObj["bucketQuery"]["aggregations"] = array;
        string queryStr = jsonObj.ToString();
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                CloudRequestState state = new CloudRequestState(req, resp);
                // Only a finished request with a successful response is parsed; otherwise the
                // callback gets 0, so the caller must check the state to tell an empty bucket from
                // a failed request.
                if (state.State == HTTPRequestStates.Finished && state.ResponseSuccess)
                {
                    if (callback != null)
                    {
                        JObject jobj = JObject.Parse(resp.DataAsText);
                        callback(jobj["aggregations"]["count_field"].ToInt(), state);
                    }
                }
                else
                {
                    if (callback != null)
                        callback(0, state);
                }
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception ex)
            {
                // A parse error, or an exception thrown by the callback, ends here; unlike Query,
                // the callback is not called again.
                CloudLog.LogError(ex);
                CloudRequestState.OnError(req);
            }
        });
        // Headers and body must be set before SendRequest queues the request; the handler above
        // runs only after that.
        HeadLoader.Instance.SetQueryHead(request, HeadPars);
        request.RawData = System.Text.Encoding.UTF8.GetBytes(queryStr);
        HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// 查询数据
    /// </summary>
    /// <typeparam name="TData">数据模型类型</typeparam>
    /// <param name="query"></param>
    /// <param name="callback"></param>
    public void Query<TData>(CloudQuery query, Action<List<TData>, List<CloudObject>, CloudRequestState> callback = null)
    {
        if (query == null)
            query = new CloudQuery();
        string url = CreateUrl(BucketOpt.Query);
        // Unlike Count, the query is sent as it is, with no aggregation added.
        string queryStr = query.ToString();
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                CloudRequestState state = new CloudRequestState(req, resp);
                if (state.State == HTTPRequestStates.Finished && state.ResponseSuccess)
                {
                    JObject jobj = null;
                    try
                    {
                        jobj = JObject.Parse(resp.DataAsText);
                    }
                    catch (Exception e)
                    {
                        // Rethrown with the raw response text appended, so the log written in the
                        // outer catch shows what failed to parse; that catch then reports null
                        // lists to the callback.
                        throw new Exception(e.Message + ",content=" + resp.DataAsText);
                    }
                    List<CloudObject> objList = new List<CloudObject>();
                    // Each object in results becomes a CloudObject loaded against this bucket.
                    foreach (JObject data in jobj["results"].Children<JObject>())
                    {
                        CloudObject cldObj = CreateNewObj();
                        cldObj.LoadFromJson(data, this);
                        objList.Add(cldObj);
                    }
                    if (callback != null)
                    {
                        // The same results array is also deserialized into TData with Json.NET, so
                        // both lists hold the same items in the same order.
                        string dataStr = jobj["results"].ToString();
                        callback(JsonConvert.DeserializeObject<List<TData>>(dataStr), objList, state);
                    }
                    // Reached only when parsing and the callback did not throw.
                    CloudRequestState.OnSuccess(req);
                }
                else
                {
                    if (callback != null)
                        callback(null, null, state);
                }
            }
            catch (Exception ex)
            {
                CloudLog.LogError(ex);
                // If the callback itself threw, it is called a second time here, now with null
                // lists.
                if (callback != null)
                    callback(null, null, new CloudRequestState(req, resp));
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetQueryHead(request, HeadPars);
        request.RawData = System.Text.Encoding.UTF8.GetBytes(queryStr);
        HTTPManager.SendRequest(request);
    }
    /// <summary>
    /// 查询数据
    /// </summary>
    /// <param name="query"></param>
    /// <param name="callback"></param>
    public void Query(CloudQuery query, Action<List<CloudObject>, CloudRequestState> callback)
    {
        if (query == null)
            query = new CloudQuery();
        string url = CreateUrl(BucketOpt.Query);
        string queryStr = query.ToString();
        // Same flow as Query<TData>, without the typed deserialization.
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                CloudRequestState state = new CloudRequestState(req, resp);
                if (state.State == HTTPRequestStates.Finished && state.ResponseSuccess)
                {
                    List<CloudObject> objList = null;
                    JObject jobj = null;
                    try
                    {
                        jobj = JObject.Parse(resp.DataAsText);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message + ",content=" + resp.DataAsText);
                    }
                    objList = new List<CloudObject>();
                    foreach (JObject data in jobj["results"].Children<JObject>())
                    {
                        CloudObject cldObj = CreateNewObj();
                        cldObj.LoadFromJson(data, this);
                        objList.Add(cldObj);
                    }
                    if (callback != null)
                        callback(objList, state);

                    CloudRequestState.OnSuccess(req);
                }
                else
                {
                    if (callback != null)
                        callback(null, state);
                }
            }
            catch (Exception ex)
            {
                CloudLog.LogError(ex);
                if (callback != null)
                    callback(null, new CloudRequestState(req, resp));
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetQueryHead(request, HeadPars);
        request.RawData = System.Text.Encoding.UTF8.GetBytes(queryStr);
        HTTPManager.SendRequest(request);
    }
    /// <summary>
    /// 删除bucket
    /// </summary>
    /// <param name="callback"></param>
    public void Delete(Action<CloudBucket, CloudRequestState> callback = null)
    {
        string url = CreateUrl(BucketOpt.Delete);
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Delete, (req, resp) =>
        {
            try
            {
                CloudRequestState state = new CloudRequestState(req, resp);
                // The callback gets the state whatever the response, so the caller must check it
                // for success.
                if (callback != null)
                    callback(this, state);

                CloudRequestState.OnSuccess(req);
            }
            catch (Exception ex)
            {
                CloudLog.LogError(ex);
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetQueryHead(request, HeadPars);
        HTTPManager.SendRequest(request);
    }

    private string CreateUrl(BucketOpt opt)
    {
        // Only for the Kii server type does the operation or scope change the URL.
        if (CloudInitializing.Instance.ServerType == CloudServerType.Kii)
        {
            switch (Scope)
            {
                case BucketScope.Application:
                    // Example: Application scope with Name scores deletes at
                    // {Url}/api/apps/{AppId}/buckets/scores/, where the empty last argument leaves
                    // a trailing slash, while queries go to
                    // {Url}/api/apps/{AppId}/buckets/scores/query.
                    if (opt == BucketOpt.Delete)
                        return string.Format(m_url, HeadPars.Url, HeadPars.AppId, Name, string.Empty);
                    else
                        return string.Format(m_url, HeadPars.Url, HeadPars.AppId, Name, "query");
                case BucketScope.User:
                    return string.Format(m_url, HeadPars.Url, HeadPars.AppId, Name, "query");
            }
        }
        else
        {
            // Other server types always use the query suffix, whatever the operation or scope.
            return string.Format(m_url, HeadPars.Url, HeadPars.AppId, Name, "query");
        }
        // Reached under Kii for any scope other than Application or User.
        return string.Empty;
    }

    public CloudObject CreateNewObj()
    {
        // The object gets the unformatted template and this bucket, as each query result does.
        return new CloudObject(m_url, this);
    }
}
