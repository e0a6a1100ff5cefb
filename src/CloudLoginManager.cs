/*
 * Signs the player in to the game's cloud server and keeps the profile (CurrentUser) in step with
 * the local save. AutoLogin tries the saved token first, then the saved account, and registers a
 * new device account when there is none or the server no longer knows it; without a connection
 * the state ends at LoginFailed and the game plays on from the local save (OffLine in offline
 * mode). After a login the player's public data, friends and messages are loaded, the synced
 * fields are merged into LocalUser by CloudSyncManager, and only then does the state become
 * LoginSuccess and OnDownloadDataFromServer fire. Also keeps head images, the downloaded config
 * files and the player's entry in the friend nomination list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class CloudLoginManager
{
    public static CloudLoginManager Instance;

    private KiiLoginState m_loginState = KiiLoginState.LoginFailed;
    private int m_localStage;
    private CloudBackUpData m_rollBack;
    private List<CloudObject> m_backUps;
    private int m_savedVersion;
    private CloudObject m_nomination;
    private CloudConfig m_config = new CloudConfig();
    private Dictionary<string, Texture2D> m_heads = new Dictionary<string, Texture2D>();
    private Dictionary<string, Action<Texture2D>> m_loadingHeads = new Dictionary<string, Action<Texture2D>>();

    public CloudLoginManager()
    {
        Instance = this;
        CurrentUser = new CloudGameUser();
    }

    public event Action<KiiLoginState> OnLoginStateChange;
    public event Action OnDownloadDataFromServer;
    public event Action OnUploadDataToServer;
    public event Action OnRollbackDataFromServer;
    public event Action OnDownloadHead;

    public CloudGameUser CurrentUser { get; private set; }

    /// <summary>
    /// OnLoginStateChange fires only when the state really changes.
    /// </summary>
    public KiiLoginState CurrLoginState
    {
        get { return m_loginState; }
        private set
        {
            if (m_loginState == value)
                return;
            m_loginState = value;
            if (OnLoginStateChange != null)
                OnLoginStateChange(value);
        }
    }

    public bool IsUploadingUserData { get; set; }

    /// <summary>
    /// Whether the last login brought further progress than the local save had.
    /// </summary>
    public bool GetNewProgress { get; private set; }

    public string GetNewProgressMsg { get; private set; }

    /// <summary>
    /// The map area the local save was in before the last login's progress was merged.
    /// </summary>
    public int LocalMapIndex
    {
        get { return MapController.Instance.GetMapAreaIndex(m_localStage); }
    }

    public Texture2D MyHeadImg { get; set; }

    public string Account
    {
        get { return CurrentUser.Account; }
    }

    #region login
    public static void SetupDeviceId()
    {
        if (string.IsNullOrEmpty(DB.GetString("DeviceId", string.Empty)))
        {
            string id = SystemInfo.deviceUniqueIdentifier;
            DB.SetString("DeviceId", string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString("N") : id);
        }
    }

    public void OffLineMode()
    {
        CurrLoginState = KiiLoginState.OffLine;
    }

    public void AutoLogin()
    {
        if (GameEnviroment.Instance.OffLineMode)
        {
            OffLineMode();
            return;
        }
        if (CurrLoginState == KiiLoginState.Logining || CurrLoginState == KiiLoginState.LoginSuccess)
            return;

        CurrLoginState = KiiLoginState.Logining;
        string token = CloudInitializing.Instance.Token;
        if (string.IsNullOrEmpty(token))
        {
            LoginWithAccount();
            return;
        }
        CurrentUser.HeadPars.Token = token;
        CurrentUser.LoginWithToken(token, (user, state) =>
        {
            if (user != null)
            {
                OnLogined();
            }
            else if (state.ResponseCode == 401 || state.ResponseCode == 404)
            {
                // The server no longer knows the token.
                CloudInitializing.Instance.Token = null;
                DB.DeleteKey("kiitoken");
                LoginWithAccount();
            }
            else
            {
                CurrLoginState = KiiLoginState.LoginFailed;
            }
        });
    }

    public void RetryAutoLogin()
    {
        if (CurrLoginState == KiiLoginState.LoginFailed)
        {
            AutoLogin();
        }
    }

    private void LoginWithAccount()
    {
        string account = DB.GetString("CloudAccount", string.Empty);
        if (string.IsNullOrEmpty(account))
        {
            RegisterDevice();
            return;
        }
        CurrentUser.Account = account;
        CurrentUser.Passward = DB.GetString("CloudPassword", string.Empty);
        CurrentUser.Login((user, state) =>
        {
            if (user != null)
            {
                OnLogined();
            }
            else if (state != null && state.ResponseCode == 400)
            {
                // The server no longer knows the account; the local save moves to a new one.
                RegisterDevice();
            }
            else
            {
                CurrLoginState = KiiLoginState.LoginFailed;
            }
        });
    }

    private void RegisterDevice()
    {
        SetupDeviceId();
        string account = DB.GetString("DeviceId") + "_" + DateTime.UtcNow.Ticks.ToString("x");
        string password = Guid.NewGuid().ToString("N");
        var user = new CloudGameUser();
        user.Account = account;
        user.Passward = password;
        user.DisplayName = LocalUser.Current.DisplayName;
        user.UserType = KiiUserType.Guest;
        CurrentUser = user;
        user.Register((code, state) =>
        {
            if (!state.ResponseSuccess)
            {
                CurrLoginState = KiiLoginState.LoginFailed;
                return;
            }
            DB.SetString("CloudAccount", account);
            DB.SetString("CloudPassword", password);
            user.Login((u, loginState) =>
            {
                if (u != null)
                    OnLogined();
                else
                    CurrLoginState = KiiLoginState.LoginFailed;
            });
        });
    }

    /// <summary>
    /// Logs in to the account of a social platform id, creating it on the first login, and makes
    /// it the current user. Its password is derived from the id.
    /// </summary>
    public void RegeisterToLoginWithSocial(string socialId, string nickName, string headUrl, Action onSuccess, Action onError)
    {
        string password = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(CloudInitializing.Instance.AppID + socialId)));
        var user = new CloudGameUser();
        user.Account = socialId;
        user.Passward = password;
        user.Login((u, state) =>
        {
            if (u != null)
            {
                BindUser(user, password, onSuccess);
                return;
            }
            if (state == null || state.ResponseCode != 400)
            {
                onError();
                return;
            }
            user.DisplayName = nickName;
            user.HeadUrl = headUrl;
            user.UserType = KiiUserType.Registered;
            user.Register((code, registerState) =>
            {
                if (!registerState.ResponseSuccess)
                {
                    onError();
                    return;
                }
                user.Login((u2, loginState) =>
                {
                    if (u2 != null)
                        BindUser(user, password, onSuccess);
                    else
                        onError();
                });
            });
        });
    }

    private void BindUser(CloudGameUser user, string password, Action callback)
    {
        DB.SetString("CloudAccount", user.Account);
        DB.SetString("CloudPassword", password);
        CurrentUser = user;
        OnLogined(callback);
    }

    /// <summary>
    /// done runs once the login has brought the profile in, as the state becomes LoginSuccess.
    /// </summary>
    private void OnLogined(Action done = null)
    {
        DB.SetString("kiitoken", CloudInitializing.Instance.Token);
        DB.SetString("UserShortId", CurrentUser.NumberId.ToString());
        m_nomination = null;
        CloudStore.Instance.LoadUserDatas(ok =>
        {
            if (!ok)
            {
                CurrLoginState = KiiLoginState.LoginFailed;
                return;
            }
            CheckRollBack(() =>
            {
                m_localStage = LocalUser.Current.StageAvailableCount;
                GetNewProgress = CurrentUser.AvailabeStage > m_localStage;
                if (GetNewProgress)
                    GetNewProgressMsg = string.Format(Localization.Get("LoginSuccessProgressDownloaded"), CurrentUser.AvailabeStage);
                CountLoginToday();

                CloudSyncManager.Instance.SyncDataToClient(() =>
                {
                    if (m_rollBack != null)
                        CoverWithRollBack();
                    CurrLoginState = KiiLoginState.LoginSuccess;
                    if (OnDownloadDataFromServer != null)
                        OnDownloadDataFromServer();
                    UploadUserData();
                    if (done != null)
                        done();
                });
            });
        });
    }

    /// <summary>
    /// LoginToServerCountToday is 0 at the first login of a day and counts the later ones.
    /// </summary>
    private void CountLoginToday()
    {
        DateTime now = GlobalVars.ServerTime;
        int today = now.Year * 1000 + now.DayOfYear;
        if (LocalUser.Current.LastLoginToServerDay != today)
        {
            LocalUser.Current.LastLoginToServerDay = today;
            LocalUser.Current.LoginToServerCountToday = 0;
            DB.SetInt("LastLoginToServerDay", today);
        }
        else
        {
            LocalUser.Current.LoginToServerCountToday++;
        }
    }

    /// <summary>
    /// When the profile was last saved by another client version, backs it up under that version
    /// and keeps its backups for ApplyRollBack.
    /// </summary>
    private void CheckRollBack(Action callback)
    {
        int savedVersion;
        if (!int.TryParse(CurrentUser.Version, out savedVersion) || savedVersion == GameEnviroment.Instance.clientVersionNumber)
        {
            callback();
            return;
        }
        CloudBucket bucket = CurrentUser.CreateBucket("BackUp");
        bucket.Query(null, (list, state) =>
        {
            if (list == null)
            {
                callback();
                return;
            }
            var backUp = new CloudBackUpData();
            backUp.LoadFromCloudObject(bucket.CreateNewObj(), true);
            backUp.DataVersion = savedVersion;
            backUp.Data = CurrentUser.ToJson();
            backUp.Save();

            m_savedVersion = savedVersion;
            m_backUps = list;
            ApplyRollBack();
            callback();
        });
    }

    /// <summary>
    /// Runs once both the backups of a login's profile and the server game info's rollback list
    /// (which CloudStore loads on its own and which calls this when it arrives) are there. When an
    /// open rollback starts from the version that saved the profile, the profile is replaced by its
    /// backup from the rollback's target version, to be uploaded with the next save, and the local
    /// save follows it once the login completes.
    /// </summary>
    public void ApplyRollBack()
    {
        GameInfo info = CloudStore.Instance.ServerInfo;
        if (m_backUps == null || info == null || !info.HasGetDataFromServer)
            return;
        List<CloudObject> list = m_backUps;
        m_backUps = null;
        CloudRollBack rollBack = info.RollBacks == null ? null : info.RollBacks.FirstOrDefault(p => p.IsOpen
            && p.FromVersion == m_savedVersion
            && (string.IsNullOrEmpty(p.DebugAccounts) || p.DebugAccounts.Split(',').Contains(Account)));
        if (rollBack == null)
            return;
        m_rollBack = list.Select(p =>
        {
            var data = new CloudBackUpData();
            data.LoadFromCloudObject(p, false);
            return data;
        }).FirstOrDefault(p => p.DataVersion == rollBack.ToVersion);
        if (m_rollBack == null)
            return;
        foreach (var item in JObject.Parse(m_rollBack.Data))
            CurrentUser[item.Key] = item.Value;
        m_rollBack.FinishedRollBack = rollBack.FromVersion + "_" + rollBack.ToVersion;
        m_rollBack.Save();
        if (CurrLoginState == KiiLoginState.LoginSuccess)
        {
            CoverWithRollBack();
            UploadUserData();
        }
    }

    private void CoverWithRollBack()
    {
        m_rollBack = null;
        CloudSyncManager.Instance.CoverWithServerData();
        if (OnRollbackDataFromServer != null)
            OnRollbackDataFromServer();
    }

    public void LogOut()
    {
        DB.DeleteKey("kiitoken");
        DB.DeleteKey("CloudAccount");
        DB.DeleteKey("CloudPassword");
        CloudInitializing.Instance.Token = null;
        CurrentUser = new CloudGameUser();
        MyHeadImg = null;
        m_nomination = null;
        CurrLoginState = GameEnviroment.Instance.OffLineMode ? KiiLoginState.OffLine : KiiLoginState.LoginFailed;
    }
    #endregion

    #region profile
    /// <summary>
    /// Merges the local save into the profile and saves both the profile and the public data.
    /// onError runs at once when not logged in.
    /// </summary>
    public void UploadUserData(Action onSuccess = null, Action onError = null)
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
        {
            if (onError != null)
                onError();
            return;
        }
        IsUploadingUserData = true;
        CloudSyncManager.Instance.SyncDataToCloud();
        if (OnUploadDataToServer != null)
            OnUploadDataToServer();
        CurrentUser.PublicData.Save();
        CurrentUser.Save(onSuccess, onError);
    }

    public void ChangeName(string name)
    {
        LocalUser.Current.DisplayName = name;
        DB.SetString("DisplayName", name);
        CurrentUser.DisplayName = name;
        CurrentUser.UserType = KiiUserType.Registered;
        UploadUserData();
    }

    /// <summary>
    /// Returns whether the head changed and the profile needs saving.
    /// </summary>
    public bool ChangeHead(string head)
    {
        if (CurrentUser.HeadUrl == head)
            return false;
        CurrentUser.HeadUrl = head;
        MyHeadImg = null;
        return true;
    }

    /// <summary>
    /// The player's head for SocialHeadTexture.TryDisplayHead: the profile's head once logged in,
    /// else the given one or the local head number.
    /// </summary>
    public string GetUserHeadStr(string defaultHead = null)
    {
        if (CurrLoginState == KiiLoginState.LoginSuccess && !string.IsNullOrEmpty(CurrentUser.HeadUrl))
            return CurrentUser.HeadUrl;
        return string.IsNullOrEmpty(defaultHead) ? LocalUser.Current.LocalHead : defaultHead;
    }

    /// <summary>
    /// Re-reads the public data, which other players change when they praise this one.
    /// </summary>
    public void RefreshMyPublicData()
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return;
        CloudStore.Instance.LoadPublicData(CurrentUser, ok =>
        {
            LocalUser.Current.Sentiment = Math.Max(LocalUser.Current.Sentiment, CurrentUser.PublicData.Sentiment);
            DB.SetInt("Sentiment", LocalUser.Current.Sentiment);
        });
    }

    /// <summary>
    /// Writes the player's current progress into the list other players pick friends from.
    /// </summary>
    public void RefreshFriendsNomination()
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return;
        if (m_nomination != null)
        {
            SaveNomination();
            return;
        }
        var bucket = new CloudBucket("FriendNomination");
        bucket.Query(new CloudQuery(CloudClause.Equals("UserId", CurrentUser.UserId)), (list, state) =>
        {
            if (list == null)
                return;
            m_nomination = m_nomination ?? (list.Count > 0 ? list[0] : bucket.CreateNewObj());
            SaveNomination();
        });
    }

    private void SaveNomination()
    {
        m_nomination["UserId"] = CurrentUser.UserId;
        m_nomination["DisplayName"] = CurrentUser.DisplayName;
        m_nomination["HeadUrl"] = GetUserHeadStr();
        m_nomination["AvailabeStage"] = LocalUser.Current.StageAvailableCount;
        m_nomination["TotalStar"] = LocalUser.Current.TotalStar;
        m_nomination["Repuation"] = LocalUser.Current.Reputation;
        m_nomination["FriendCount"] = CurrentUser.Friends.Count;
        m_nomination.Save();
    }
    #endregion

    #region heads
    /// <summary>
    /// Downloads a head picture once and keeps it; callback runs only when it arrives.
    /// </summary>
    public void DownLoadHead(string url, Action<Texture2D> callback = null)
    {
        Texture2D head;
        if (m_heads.TryGetValue(url, out head))
        {
            if (callback != null)
                callback(head);
            return;
        }
        if (m_loadingHeads.ContainsKey(url))
        {
            m_loadingHeads[url] += callback;
            return;
        }
        m_loadingHeads[url] = callback;
        HTTPManager.SendRequest(new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            Action<Texture2D> waiting = m_loadingHeads[url];
            m_loadingHeads.Remove(url);
            if (resp == null || !resp.IsSuccess)
                return;
            head = new Texture2D(2, 2);
            head.LoadImage(resp.Data);
            m_heads[url] = head;
            if (waiting != null)
                waiting(head);
            if (url == CurrentUser.HeadUrl && OnDownloadHead != null)
                OnDownloadHead();
        }));
    }

    public void DownLoadHead(string url, SocialHeadTexture headTexture)
    {
        headTexture.StartLoadingHead();
        DownLoadHead(url, head =>
        {
            if (!headTexture.hasDestroyed)
                headTexture.EndLoadingHead(head);
        });
    }

    /// <summary>
    /// Copies a social platform's head picture to the cloud file bucket and makes its public URL
    /// the player's head.
    /// </summary>
    public IEnumerator SaveHeadImg(string url)
    {
        HTTPResponse image = null;
        bool done = false;
        HTTPManager.SendRequest(new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            image = resp;
            done = true;
        }));
        while (!done)
            yield return null;
        if (image == null || !image.IsSuccess || CurrLoginState != KiiLoginState.LoginSuccess)
            yield break;

        MyHeadImg = new Texture2D(2, 2);
        MyHeadImg.LoadImage(image.Data);
        CloudObject head = new CloudFileBucket("HeadImg").CreateNewObj();
        head["UserId"] = CurrentUser.UserId;
        head.Save((obj, state) =>
        {
            if (!state.ResponseSuccess)
                return;
            head.Body.UploadImage(image.Data, (o, uploadState) =>
            {
                if (!uploadState.ResponseSuccess)
                    return;
                head.Body.Publish((publicUrl, publishState) =>
                {
                    if (publicUrl == null)
                        return;
                    m_heads[publicUrl] = MyHeadImg;
                    CurrentUser.HeadUrl = publicUrl;
                    DB.SetString("HeadUrl", publicUrl);
                    DB.DeleteKey("SocialHeadUrl");
                    UploadUserData();
                    if (OnDownloadHead != null)
                        OnDownloadHead();
                });
            });
        });
    }
    #endregion

    #region downloaded config
    /// <summary>
    /// Reads the config files downloaded by an earlier run, then looks for newer ones on the
    /// server; these are stored for the next run.
    /// </summary>
    public void LoadDownloadConfig()
    {
        m_config.LocalMap.Clear();
        if (DB.HasKey("DownloadedConfigContent"))
        {
            var files = JsonConvert.DeserializeObject<List<ConfigFileItem>>(ZipHelper.GZipDecompressString(DB.GetString("DownloadedConfigContent")));
            foreach (var file in files)
            {
                m_config.LocalMap[file.FileName] = file.Content;
            }
        }
        if (!GameEnviroment.Instance.OffLineMode)
        {
            DownloadNewConfig();
        }
    }

    private void DownloadNewConfig()
    {
        int client = GameEnviroment.Instance.clientVersionNumber;
        var query = new CloudQuery();
        query.SortByDesc("ConfigVersion");
        new CloudBucket("GameConfig").Query(query, (list, state) =>
        {
            if (list == null)
                return;
            CloudConfigs config = list.Select(p => new CloudConfigs(p)).FirstOrDefault(p =>
                p.ConfigVersion > DB.GetInt("DownloadedConfigVersion")
                && p.ConfigGameMinVersion <= client && (p.ConfigGameMaxVersion == 0 || client <= p.ConfigGameMaxVersion)
                && (string.IsNullOrEmpty(p.ChannelName) || p.ChannelName == GameEnviroment.Instance.ChannelName));
            if (config == null)
                return;
            config.DownLoadBody(() =>
            {
                DB.SetString("DownloadedConfigContent", ZipHelper.GZipCompressString(JsonConvert.SerializeObject(config.ConfigFiles)));
                DB.SetInt("DownloadedConfigVersion", config.ConfigVersion);
            });
        });
    }

    public bool GetConfigString(string name, out string content)
    {
        return m_config.LocalMap.TryGetValue(name, out content);
    }
    #endregion
}
