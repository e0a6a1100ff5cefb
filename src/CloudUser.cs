/*
 * Keeps a player's profile as a JSON object and syncs it with the cloud backend over BestHTTP.
 * Register, Login, LoginWithToken, Refresh, Update and Delete each build a request and let
 * HeadLoader add headers from HeadPars. Each then handles the reply in a callback on the response.
 * Login stores the token, clears custom fields and calls Refresh to reload the profile. For the
 * non-Kii server type, m_serverData mirrors the last values known to be on the server, so Update
 * can send only changed fields. Login and LoginWithToken also record the offset between server and
 * local clocks that ServerTime uses.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CloudUser
{
    /// <summary>
    /// Online, the app settings and current token are copied from CloudInitializing when the user
    /// is built. Offline, HeadPars holds default values and no settings are read.
    /// </summary>
    public CloudUser()
    {
        if (!GameEnviroment.Instance.OffLineMode)
        {
            this.HeadPars = new HeadParameters
            {
                AppId = CloudInitializing.Instance.AppID,
                Appkey = CloudInitializing.Instance.AppKey,
                Token = CloudInitializing.Instance.Token,
                ServerType = CloudInitializing.Instance.ServerType,
                Url = CloudInitializing.Instance.Url
            };
        }
        else
        {
            this.HeadPars = new HeadParameters();
        }

    }

    /// <summary>
    /// Server clock minus local UTC clock, set at login. It is zero until then, so before any login
    /// ServerTime equals local UTC time.
    /// </summary>
    private TimeSpan m_serverTimeSpan;
    /// <summary>
    /// Cached LoginTime. DateTime.MinValue means it has not yet been parsed from m_userData.
    /// </summary>
    private DateTime m_loginTime;
    /// <summary>
    /// Working copy of the profile. Every typed property reads and writes its field here, and
    /// Register and Update send it.
    /// </summary>
    private Newtonsoft.Json.Linq.JObject m_userData = new JObject();
    /// <summary>
    /// Last values known to be on the server, filled only for the non-Kii server type by Refresh,
    /// LoginWithToken, LoadFrom and a successful Update. Update diffs against it.
    /// </summary>
    private Newtonsoft.Json.Linq.JObject m_serverData = new Newtonsoft.Json.Linq.JObject();


    public HeadParameters HeadPars { get; set; }

    [JsonIgnore]
    public string UserId
    {
        get
        {
            if (HeadPars.ServerType == CloudServerType.Kii)
            {
                if (m_userData.Has("userID"))
                {
                    return m_userData["userID"].ToString();
                }
            }
            else
            {
                if (m_userData.Has("_id"))
                {
                    return m_userData["_id"].ToString();
                }
            }

            return null;
        }

        set
        {
            if (HeadPars.ServerType == CloudServerType.Kii)
            {
                m_userData["userID"] = value;
            }
            else
            {
                m_userData["_id"] = value;
            }
        }
    }

    /// <summary>
    /// Serializes the whole working profile, including the password while it is still held.
    /// </summary>
    public string ToJson()
    {
        if (m_userData != null)
        {
            return m_userData.ToString();
        }

        return string.Empty;
    }

    [JsonIgnore]
    public DateTime ServerTime
    {
        get { return DateTime.Now.Add(m_serverTimeSpan).ToUniversalTime(); }
    }

    [JsonIgnore]
    public DateTime LoginTime
    {
        get
        {
            if (m_userData.Has("LoginTime") && m_loginTime == DateTime.MinValue)
            {
                m_loginTime = Convert.ToDateTime(m_userData["LoginTime"].ToString(), CultureInfo.InvariantCulture);
            }

            return m_loginTime;
        }
        set
        {
            m_loginTime = value;
            m_userData["LoginTime"] = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    [JsonIgnore]
    public string Token { get; protected set; }

    [JsonIgnore]
    public string Account
    {
        get
        {
            if (m_userData.Has("loginName"))
            {
                return m_userData["loginName"].ToString();

            }
            return null;
        }

        set
        {
            m_userData["loginName"] = value;

        }
    }

    [JsonIgnore]
    public string Passward
    {
        private get { return m_userData["password"].ToString(); }
        set { m_userData["password"] = value; }
    }


    [JsonIgnore]
    public string DisplayName
    {
        get
        {
            var nameToken = m_userData["displayName"];
            if (nameToken == null)
                return string.Empty;

            var name = nameToken.ToString();
            if (name == "User0") return "User";


            return nameToken.ToString();
        }
        set { m_userData["displayName"] = value; }
    }

    [JsonIgnore]
    public long NumberId
    {
        get
        {
            if (HeadPars.ServerType == CloudServerType.Kii)
            {
                if (m_userData["emailAddress"] == null) return 0;
                if (string.IsNullOrEmpty(m_userData["emailAddress"].ToString())) return 0;
                return
                    Convert.ToInt64(
                        m_userData["emailAddress"].ToString().Replace("@landetro.net", string.Empty));
            }
            else
            {
                if (m_userData["numid"] == null) return 0;
                if (string.IsNullOrEmpty(m_userData["numid"].ToString())) return 0;
                return
                    Convert.ToInt64(m_userData["numid"].ToString());
            }

        }
        set
        {
            if (HeadPars.ServerType == CloudServerType.Kii)
            {
                m_userData["emailAddress"] = value + "@landetro.net";
            }
            else
            {
                m_userData["numid"] = value;
            }

        }
    }

    /// <summary>
    /// Returns default(T) when the key is absent or its token is null. Otherwise it converts with
    /// JObject.Value&lt;T&gt;, which throws if the value can't convert.
    /// </summary>
    public T Get<T>(string key)
    {
        if (m_userData.Has(key) && m_userData[key] != null)
        {
            var value = m_userData.Value<T>(key);
            return value;
        }

        return default(T);
    }

    public bool Has(string key)
    {
        return m_userData.Has(key);
    }

    /// <summary>
    /// Drops every profile field except account identity and server bookkeeping keys. JoinVersion,
    /// JoinConfigVersion and ChannelName are also kept unless clearFull is true. The password is
    /// not on the keep list, so it is removed too.
    /// </summary>
    public void ClearCustomerData(bool clearFull = false)
    {
        // Keys are collected first because removing from m_userData while enumerating it would
        // throw.
        List<string> removeList = new List<string>();
        foreach (var item in m_userData)
        {
            //不能清除的数据
            if (item.Key == "userID" ||
                item.Key == "_id" ||
                item.Key == "numid" ||
                item.Key == "internalUserID" ||
                item.Key == "loginName" ||
                item.Key == "country" ||
                item.Key == "emailAddress" ||
                item.Key == "emailAddressVerified" ||
                item.Key == "phoneNumber" ||
                item.Key == "phoneNumberVerified" ||
                item.Key == "disabled" ||
                item.Key == "createdAt" ||
                item.Key == "modifiedAt" ||
                item.Key == "passwordChangedAt" ||
                item.Key == "_disabled" ||
                item.Key == "_hasPassword" ||
                item.Key == "displayName")
            {
                continue;

            }

            if (!clearFull)
            {
                //只能修改不能清除的id数据
                if(item.Key == "JoinVersion" )
                {
                    continue;
                }
                if (item.Key == "JoinConfigVersion")
                {
                    continue;
                }
                if (item.Key == "ChannelName")
                {
                    continue;
                }
            }

            removeList.Add(item.Key);
        }

        foreach (var item in removeList)
        {
            m_userData.Remove(item);
        }
        removeList.Clear();
    }

    /// <summary>
    /// Posts the whole working profile, password included, to create the account. The reply is
    /// passed to callback with its response code but is not merged into m_userData, so UserId stays
    /// unset until a login.
    /// </summary>
    public void Register(Action<int, CloudRequestState> callback)
    {
        var url = string.Format("{0}/api/apps/{1}/users", HeadPars.Url, HeadPars.AppId);
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                var result = new CloudRequestState(req, resp);
                if (callback != null)
                {
                    callback(result.ResponseCode, result);
                }
                // If callback throws, the catch logs the exception and reports the request as
                // failed instead.
                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });

        HeadLoader.Instance.SetRegisterHead(request, HeadPars);

        request.RawData = System.Text.Encoding.UTF8.GetBytes(m_userData.ToString());
        HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// Throws at once when no UserId is known, so call this only after a login, Refresh or LoadFrom
    /// has supplied one.
    /// </summary>
    public void Update(Action<CloudUser, CloudRequestState> calback)
    {
        if (string.IsNullOrEmpty(UserId))
        {
            throw new Exception("User not login!");
        }
        var url = string.Format("{0}/api/apps/{1}/users/{2}", HeadPars.Url, HeadPars.AppId, UserId);
        var sentData = (JObject)m_userData.DeepClone();
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                var result = new CloudRequestState(req, resp);
                if (result.ResponseSuccess)
                {
                    // After a confirmed save, the values as sent become the new server baseline, so
                    // the next Update diffs against them. The baseline changes only here, so two
                    // Updates sent before a reply both send the same diff.
                    if (HeadPars.ServerType == CloudServerType.LandeTro)
                    {
                        foreach (var item in sentData)
                        {
                            m_serverData[item.Key] = item.Value;
                        }
                    }

                    if (calback != null)
                    {
                        calback(this, result);
                    }
                }
                else
                {
                    if (calback != null)
                    {
                        calback(null, result);
                    }
                }

                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });

        HeadLoader.Instance.SetUpdateUserHead(request, HeadPars);

        // Kii receives the full profile on every save.
        if (HeadPars.ServerType == CloudServerType.Kii)
        {
            request.RawData = System.Text.Encoding.UTF8.GetBytes(m_userData.ToString());
            HTTPManager.SendRequest(request);
        }
        else
        {
            // Values are compared by their string form, and keys missing from the baseline always
            // count as changed. For example, baseline coins=5 against local coins=6 plus a new
            // level=2 gives the diff {coins:6, level:2}.
            var diff = new JObject();
            foreach (var item in m_userData)
            {
                if (m_serverData.Has(item.Key))
                {
                    var serverValue = m_serverData[item.Key].ToString();
                    if (!serverValue.Equals(item.Value.ToString()))
                    {//值不相同时添加差异
                        diff[item.Key] = item.Value;
                    }
                }
                else
                {
                    diff[item.Key] = item.Value;
                }
            }

            // _id and LoginTime are never sent, even if they changed locally.
            diff.Remove("_id");
            diff.Remove("LoginTime");
            if (diff.Count > 0)
            {
                request.RawData = System.Text.Encoding.UTF8.GetBytes(diff.ToString());
                HTTPManager.SendRequest(request);
            }
            else
            {
                // When nothing changed, no request is sent and callback gets this user with an
                // empty request state straight away.
                if (calback != null)
                {
                    calback(this, new CloudRequestState());
                }
            }

        }
    }

    /// <summary>
    /// Reloads the profile from the server, looking the user up by UserId first, then by NumberId,
    /// then by Account.
    /// </summary>
    public void Refresh(Action<CloudUser, CloudRequestState> callback)
    {
        string url = string.Empty;
        if (!string.IsNullOrEmpty(UserId))
        {
            url = string.Format("{0}/api/apps/{1}/users/{2}", HeadPars.Url, HeadPars.AppId, UserId);
        }
        else
        {
            if (NumberId > 0)
            {
                // Both server types use the EMAIL: form here, fed with the raw emailAddress or
                // numid value.
                if (HeadPars.ServerType == CloudServerType.Kii)
                {
                    url = string.Format("{0}/api/apps/{1}/users/EMAIL:{2}", HeadPars.Url, HeadPars.AppId, m_userData["emailAddress"].ToString());
                }
                else if (HeadPars.ServerType == CloudServerType.LandeTro)
                {
                    url = string.Format("{0}/api/apps/{1}/users/EMAIL:{2}", HeadPars.Url, HeadPars.AppId, m_userData["numid"].ToString());
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Account))
                {
                    url = string.Format("{0}/api/apps/{1}/users/LOGIN_NAME:{2}", HeadPars.Url, HeadPars.AppId, Account);
                }
            }

        }

        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            try
            {

                var result = new CloudRequestState(req, resp);
                if (result.State == HTTPRequestStates.Finished && result.ResponseSuccess)
                {
                    // The password is removed first, then server fields overwrite local ones.
                    // Fields held only locally survive the merge.
                    var srvdata = JObject.Parse(resp.DataAsText);
                    m_userData.Remove("password");
                    foreach (var item in srvdata)
                    {
                        if (HeadPars.ServerType == CloudServerType.LandeTro)
                        {
                            m_serverData[item.Key] = srvdata[item.Key];
                        }
                        m_userData[item.Key] = srvdata[item.Key];
                    }
                    if (callback != null)
                        callback(this, result);
                    CloudRequestState.OnSuccess(req);
                }
                else
                {
                    // On failure callback still gets this user, not null, so callers must check
                    // the state.
                    if (callback != null)
                        callback(this, result);
                    CloudRequestState.OnSuccess(req);
                }

            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
            }
        });

        HeadLoader.Instance.SetRefreshHead(request, HeadPars);
        HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// Returns a user-scoped bucket bound to this user.
    /// </summary>
    public CloudBucket CreateBucket(string name)
    {
        return new CloudBucket(name, BucketScope.User) { BelongUser = this };
    }

    /// <summary>
    /// Exchanges Account and Passward for an access token, then reloads the profile. Callback gets
    /// a null user on any failure.
    /// </summary>
    public void Login(Action<CloudUser, CloudRequestState> callback = null)
    {
        var url = string.Format("{0}/api/oauth2/token", HeadPars.Url);
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Post, (req, resp) =>
        {
            try
            {
                var lastState = new CloudRequestState(req, resp);

                if (lastState.State == HTTPRequestStates.Finished && lastState.ResponseSuccess)
                {
                    JObject strResult = null;
                    try
                    {
                        strResult = JObject.Parse(resp.DataAsText);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message + ",content=" + resp.DataAsText);
                    }
                    // UserId is set before ClearCustomerData and Refresh so that Refresh can look
                    // the user up by id. The clear keeps the id's key.
                    this.UserId = strResult["id"].ToString();

                    if(HeadPars.ServerType == CloudServerType.LandeTro){
                        if (strResult.Has("_time"))
                        {
                            // The offset is server UTC minus local UTC. For example, _time
                            // 12:00:05 against local 12:00:00 gives +5 s.
                            m_serverTimeSpan = Convert.ToDateTime(strResult["_time"]) - DateTime.UtcNow;
                            strResult.Remove("_time");
                        }
                        else
                        {
                            m_serverTimeSpan = DateTime.UtcNow - DateTime.UtcNow;
                        }
                    }
                    else{
                        // This branch reads the HTTP Date header instead. When the header can't be
                        // parsed, GMT2Local returns UtcNow and the offset comes out about zero.
                        m_serverTimeSpan = GMT2Local(resp.GetFirstHeaderValue("date")) - DateTime.UtcNow;
                    }

                    // The token is stored both globally and in HeadPars, because the headers for
                    // the Refresh below and later requests are set from HeadPars.
                    CloudInitializing.Instance.Token = strResult["access_token"].ToString();
                    HeadPars.Token = CloudInitializing.Instance.Token;
                    CloudFileBucket.LoadFileServerInfo();
                    // Custom fields are cleared so Refresh reloads them from the server rather
                    // than merging over stale values. The password goes with them.
                    this.ClearCustomerData();
                    this.Refresh((u, state) =>
                    {
                        if (callback == null)
                        {
                            return;
                        }
                        if (state.State == HTTPRequestStates.Finished && state.ResponseSuccess)
                        {
                            callback(u, state);
                        }
                        else
                        {
                            callback(null, state);
                        }

                    });
                }
                else
                {
                    if (callback != null) callback(null, lastState);
                }

                CloudRequestState.OnSuccess(req);
            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                CloudRequestState.OnError(req);
                // Exceptions reach callback with a null state as well, so callers must allow for
                // that.
                if (callback != null) callback(null, null);
            }
        });

        HeadLoader.Instance.SetLoginHead(request, HeadPars);
        var postData = new JObject();
        postData["username"] = this.Account;
        postData["password"] = this.Passward;

        request.RawData = System.Text.Encoding.UTF8.GetBytes(postData.ToString());
        HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// Loads the current user from users/me with the headers from SetLoginTokenHead. The reply is
    /// merged over the existing profile without clearing it first.
    /// </summary>
    public void LoginWithToken(string token, Action<CloudUser, CloudRequestState> callback = null)
    {
        var url = string.Format("{0}/api/apps/{1}/users/me", HeadPars.Url, HeadPars.AppId);
        var request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            try
            {
                var lastState = new CloudRequestState(req, resp);

                if (lastState.State == HTTPRequestStates.Finished && lastState.ResponseSuccess)
                {
                    JObject strResult = null;
                    try
                    {
                        strResult = JObject.Parse(resp.DataAsText);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message + ",content=" + resp.DataAsText);
                    }
                    if (HeadPars.ServerType == CloudServerType.LandeTro)
                    {
                        if (strResult.Has("_time"))
                        {
                            m_serverTimeSpan = Convert.ToDateTime(strResult["_time"].ToString()) - DateTime.UtcNow;
                            // _time is removed here because every remaining reply field is merged
                            // into the profile.
                            strResult.Remove("_time");
                        }
                        else
                        {
                            m_serverTimeSpan = DateTime.UtcNow - DateTime.UtcNow;
                        }
                    }
                    else
                    {
                        m_serverTimeSpan = GMT2Local(resp.GetFirstHeaderValue("date")) - DateTime.UtcNow;
                    }

                    foreach (var item in strResult)
                    {
                        if (HeadPars.ServerType == CloudServerType.LandeTro)
                        {
                            m_serverData[item.Key] = strResult[item.Key];
                        }
                        m_userData[item.Key] = strResult[item.Key];
                    }
                    CloudFileBucket.LoadFileServerInfo();

                    if (callback != null) callback(this, lastState);
                    CloudRequestState.OnSuccess(req);
                }
                else
                {
                    if (callback != null) callback(null, lastState);
                    CloudRequestState.OnSuccess(req);
                }

            }
            catch (Exception e)
            {
                CloudLog.LogError(e);
                // Unlike Login, an exception here never reaches callback.
                CloudRequestState.OnError(req);
            }
        });

        HeadLoader.Instance.SetLoginTokenHead(request, HeadPars);
        HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// Merges the given fields over the profile. For the non-Kii type they also become the server
    /// baseline, so Update won't resend them.
    /// </summary>
    public void LoadFrom(JObject newdata)
    {
        foreach (var item in newdata)
        {
            if (HeadPars.ServerType == CloudServerType.LandeTro)
            {
                m_serverData[item.Key] = newdata[item.Key];
            }
            m_userData[item.Key] = newdata[item.Key];
        }
    }

    public void LoadFrom(CloudUser user)
    {
        // HeadPars is taken from the other user before the loop, so the branch follows that user's
        // server type.
        HeadPars = user.HeadPars;
        foreach (var item in user.m_userData)
        {
            if (HeadPars.ServerType == CloudServerType.LandeTro)
            {
                m_serverData[item.Key] = user.m_userData[item.Key];
            }
            m_userData[item.Key] = user.m_userData[item.Key];
        }
    }

    /// <summary>
    /// Deletes the signed-in account. Callback runs only on success, and a failure is not reported.
    /// </summary>
    public void Delete(Action callback = null)
    {
        var url = string.Format("{0}/api/apps/{1}/users/me", HeadPars.Url, HeadPars.AppId);
        HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Delete, (req, resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                if (callback != null) callback();
            }
        });

        HeadLoader.Instance.SetDeleteHead(request, HeadPars);

        HTTPManager.SendRequest(request);
    }



    /// <summary>
    /// Parses an HTTP Date header into UTC. A numeric offset such as +0800 is parsed with the zzz
    /// pattern after GMT is stripped, and a GMT suffix is parsed with the literal pattern. Anything
    /// else goes to Convert.ToDateTime. Any failure, null input included, yields DateTime.UtcNow.
    /// </summary>
    private static DateTime GMT2Local(string gmt)
    {
        DateTime result = DateTime.MinValue;
        try
        {
            string rfc1123Pattern = String.Empty;
            if (gmt.IndexOf("+0") != -1)
            {
                gmt = gmt.Replace("GMT", String.Empty);
                rfc1123Pattern = "ddd, dd MMM yyyy HH':'mm':'ss zzz";
            }

            if (gmt.ToUpper().IndexOf("GMT") != -1)
            {
                rfc1123Pattern = @"ddd, dd MMM yyyy HH':'mm':'ss 'GMT'";
            }

            if (rfc1123Pattern != String.Empty)
                result = DateTime.ParseExact(gmt, rfc1123Pattern, CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal);
            else
                result = Convert.ToDateTime(gmt);

        }
        catch
        {
            result = DateTime.UtcNow;
        }

        return result;
    }

    /// <summary>
    /// Raw access to profile fields, bypassing the per-server key mapping of the typed properties.
    /// </summary>
    public JToken this[string key]
    {
        get
        {
            return m_userData[key];
        }
        set
        {
            m_userData[key] = value;
        }

    }
}
