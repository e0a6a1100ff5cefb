/*
 * One record in a cloud bucket: its fields as a JSON object, plus the bucket it lives in. Records
 * from a query or a typed subclass (CloudFriendData, CloudUserPublicData...) are read and written
 * through the indexer and Get/Has; Save creates the record on the server, or updates it once it
 * has an id, and Delete removes it. The server adds the bookkeeping fields _id, _owner and
 * _created (milliseconds since 1970, UTC).
 */
using System;
using System.Text;
using BestHTTP;
using Newtonsoft.Json.Linq;

public class CloudObject
{
    /// <summary>
    /// The bucket's URL pattern (server URL, app id, bucket name, then the path below the bucket).
    /// </summary>
    private string m_url;
    private CloudBucket m_bucket;
    private JObject m_data = new JObject();
    /// <summary>
    /// Saves asked for while the record is being created; they run as updates once it has its id.
    /// </summary>
    private Action m_afterCreate;
    private bool m_creating;

    public CloudObject()
    {
    }

    public CloudObject(string url, CloudBucket bucket)
    {
        m_url = url;
        m_bucket = bucket;
    }

    public JToken this[string key]
    {
        get { return m_data[key]; }
        set { m_data[key] = value; }
    }

    public string Id
    {
        get { return Get<string>("_id"); }
    }

    public string Owner
    {
        get { return Get<string>("_owner"); }
    }

    public DateTime CreateTime
    {
        get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Get<long>("_created")); }
    }

    public CloudObjectBody Body
    {
        get { return new CloudObjectBody(this); }
    }

    public HeadParameters HeadPars
    {
        get { return m_bucket.HeadPars; }
    }

    public T Get<T>(string key)
    {
        if (m_data.Has(key) && m_data[key].Type != JTokenType.Null)
        {
            return m_data.Value<T>(key);
        }
        return default(T);
    }

    public bool Has(string key)
    {
        return m_data.Has(key);
    }

    public void LoadFromJson(JObject data, CloudBucket bucket)
    {
        m_bucket = bucket;
        m_data = data;
    }

    /// <summary>
    /// Binds this record to obj's bucket. A new record keeps its own fields and takes only those it
    /// lacks; otherwise obj's fields overwrite its own.
    /// </summary>
    public void LoadFromCloudObject(CloudObject obj, bool isNew)
    {
        m_url = obj.m_url;
        m_bucket = obj.m_bucket;
        foreach (var item in obj.m_data)
        {
            if (!isNew || !Has(item.Key))
            {
                m_data[item.Key] = item.Value;
            }
        }
    }

    /// <summary>
    /// The URL of the path below this record's bucket (objects, objects/{id}, objects/{id}/body...).
    /// </summary>
    public string GetUrl(string path)
    {
        return string.Format(m_url, HeadPars.Url, HeadPars.AppId, m_bucket.Name, path);
    }

    public void Save(Action<CloudObject, CloudRequestState> callback = null)
    {
        if (m_creating)
        {
            m_afterCreate += () => Save(callback);
            return;
        }
        m_creating = string.IsNullOrEmpty(Id);
        string path = m_creating ? "objects" : "objects/" + Id;
        var request = new HTTPRequest(new Uri(GetUrl(path)), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                var state = new CloudRequestState(req, resp);
                if (state.ResponseSuccess)
                {
                    foreach (var item in JObject.Parse(resp.DataAsText))
                    {
                        m_data[item.Key] = item.Value;
                    }
                }
                if (callback != null)
                {
                    callback(this, state);
                }
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
            m_creating = false;
            Action waiting = m_afterCreate;
            m_afterCreate = null;
            if (waiting != null)
            {
                waiting();
            }
        });
        HeadLoader.Instance.SetUpdateObjectHead(request, HeadPars);
        request.RawData = Encoding.UTF8.GetBytes(m_data.ToString());
        HTTPManager.SendRequest(request);
    }

    public void Delete(Action<CloudObject, CloudRequestState> callback = null)
    {
        var request = new HTTPRequest(new Uri(GetUrl("objects/" + Id)), HTTPMethods.Delete, (req, resp) =>
        {
            try
            {
                var state = new CloudRequestState(req, resp);
                if (callback != null)
                {
                    callback(this, state);
                }
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });
        HeadLoader.Instance.SetDeleteHead(request, HeadPars);
        HTTPManager.SendRequest(request);
    }
}
