/*
 * Builds buckets whose requests go to a separate file server. The server's connection details are
 * read once from the first record of FileServerBucket and shared by every instance through a
 * static field. LoadFileServerInfo must finish before construction, or HeadPars is left unset.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CloudFileBucket : CloudBucket
{
    static CloudObject m_fileServer;

    public CloudFileBucket(string name, BucketScope scope = BucketScope.Application)
            : base(name, scope)
    {
        Scope = scope;
        Name = name;
        switch (Scope)
        {
            case BucketScope.Application:
                // The Group pattern has one more placeholder than the others, for the group
                // identifier.
                m_url = "{0}/api/apps/{1}/buckets/{2}/{3}";
                break;
            case BucketScope.Group:
                m_url = "{0}/api/apps/{1}/groups/{2}/buckets/{3}/{4}";
                break;
            case BucketScope.User:
                m_url = "{0}/api/apps/{1}/users/me/buckets/{2}/{3}";
                break;
        }

        if (null != m_fileServer)
        {
            HeadPars = new HeadParameters();
            HeadPars.AppId = m_fileServer["AppId"] + "";
            HeadPars.Appkey = m_fileServer["AppKey"] + "";
            HeadPars.Token = m_fileServer["Token"] + "";
            HeadPars.ServerType = CloudServerType.Kii;
            HeadPars.Url = m_fileServer["Url"] + "";
        }
    }

    public static void LoadFileServerInfo()
    {
        // The query runs only while nothing is cached. An empty result or a failed request leaves
        // the field null, so a later call queries again.
        if (null == m_fileServer)
        {
            CloudBucket
          bucket = new CloudBucket("FileServerBucket");
            bucket.Query(null, (list, state) =>
            {
                if (state.ResponseSuccess)
                {
                    if (list.Count > 0)
                    {
                        m_fileServer = list[0];
                    }
                    else
                    {
                        CloudLog.LogError("you didn't config file server!");
                    }

                }
                else
                {
                    CloudLog.Log("load file server faile!");
                }
            });
        }
    }
}
