/*
 * Holds the signed-in player's profile as a CloudUser. Most properties map one-to-one onto a keyed
 * slot of the same name, and Stars, Scores and TreeSelectedState are stored as strings and parsed
 * into cached int arrays on first read. The constructor creates empty friend, message, invite,
 * backup and use-code lists so callers can add to them at once; these lists and PublicData are
 * [JsonIgnore] client state. SetShareDataBucket must run before CreatePublicData, because it
 * supplies the bucket the public data is created in. Save stamps device and version details and
 * uploads the profile, and Clear asks server code to wipe the user and then logs out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CloudGameUser : CloudUser
{
    /// <summary>
    /// Set only by SetShareDataBucket. CreatePublicData dereferences it, so it has to be set first.
    /// </summary>
    private CloudBucket m_shareBucket = null;

    public CloudGameUser() : base() {
        Messages = new List<CloudMessageData>();
        Friends = new List<CloudFriendData>();
        Invites = new List<CloudInviteData>();
        BackUpDatas = new List<CloudBackUpData>();
        UseCodes = new List<CloudUserUseCode>();
    }

    public void SetShareDataBucket(CloudBucket shareBucket)
    {
        m_shareBucket = shareBucket;
        // Each call replaces PublicData with a fresh object created in the new bucket.
        PublicData = CreatePublicData<CloudUserPublicData>();
    }

    public int AvailabeStage
    {
        get { return Get<int>("AvailabeStage"); }
        set { this["AvailabeStage"] = value; }
    }

    public int FinishedStageCount
    {
        get { return Get<int>("FinishedStageCount"); }
        set { this["FinishedStageCount"] = value; }
    }

    public string ChallengeDay
    {
        get { return Get<string>("ChallengeDay"); }
        set { this["ChallengeDay"] = value; }
    }
    public int ChallengeLevel
    {
        get { return Get<int>("ChallengeLevel"); }
        set { this["ChallengeLevel"] = value; }
    }
    public int ChallengeScore
    {
        get { return Get<int>("ChallengeScore"); }
        set { this["ChallengeScore"] = value; }
    }
    public int ChallengeRank
    {
        get { return Get<int>("ChallengeRank"); }
        set { this["ChallengeRank"] = value; }
    }
    public int ChallengeReputation
    {
        get { return Get<int>("ChallengeReputation"); }
        set { this["ChallengeReputation"] = value; }
    }
    public int PeriodRankScore
    {
        get { return Get<int>("PeriodRankScore"); }
        set { this["PeriodRankScore"] = value; }
    }
    public int ChallengeFriendPoint
    {
        get { return Get<int>("ChallengeFriendPoint"); }
        set { this["ChallengeFriendPoint"] = value; }
    }
    public string Pets
    {
        get { return Get<string>("Pets"); }
        set { this["Pets"] = value; }
    }
    public string PetInChallenge
    {
        get { return Get<string>("PetInChallenge"); }
        set { this["PetInChallenge"] = value; }
    }

   

    public string Version
    {

        get { return Get<string>("Version"); }
        set { this["Version"] = value; }

    }

    public string Archivements
    {
        get { return Get<string>("Archivements"); }
        set { this["Archivements"] = value; }
    }

    public string Statistics
    {
        get { return Get<string>("Statistics"); }
        set { this["Statistics"] = value; }

    }
    public int ChallengeRoomId
    {
        get { return Get<int>("ChallengeRoomId"); }
        set { this["ChallengeRoomId"] = value; }
    }


    public string HeadUrl
    {
        get { return Get<string>("HeadUrl"); }
        set { this["HeadUrl"] = value; }
    }
    public KiiUserType UserType
    {
        get { return (KiiUserType)Get<int>("UserType"); }
        // Stored as an int and cast back to KiiUserType on read, so an int with no matching enum
        // member still comes back as that raw value.
        set { this["UserType"] = value.ToInt(); }
    }
    public int FriendHeart
    {
        get { return Get<int>("FriendHeart"); }
        set { this["FriendHeart"] = value; }
    }


    public int SendFriendHeart
    {
        get { return Get<int>("SendFriendHeart"); }
        set { this["SendFriendHeart"] = value; }
    }

    /// <summary>
    /// Read-only here: CheatUser and ChallengeCount have no setter, so the client only reads them
    /// from the stored data.
    /// </summary>
    public int CheatUser
    {
        get { return Get<int>("CheatUser"); }
    }
    public int TotalStar
    {
        get { return Get<int>("TotalStar"); }
        set { this["TotalStar"] = value; }

    }
    public int Sentiment
    {
        get { return Get<int>("Sentiment"); }
        set { this["Sentiment"] = value; }

    }

    public int ChallengeCount
    {
        get { return Get<int>("ChallengeCount"); }
    }

    public int InviteCollectStep
    {
        get { return Get<int>("InviteCollectStep"); }
        set { this["InviteCollectStep"] = value; }

    }

    int[] m_stars = null;
    public int[] Stars
    {
        get
        {
            if (m_stars == null)
            {
                m_stars = StringHelper.TransStringToIntArray(Get<string>("Stars"), CapsConfig.TotalStageCount);
            }
            return m_stars;
        }
        set
        {
            m_stars = value;
            this["Stars"] = StringHelper.TransArrayIntToString(m_stars);

        }
    }

    int[] m_scores = null;
    public int[] Scores
    {
        get
        {
            if (m_scores == null)
            {
                m_scores = StringHelper.TransStringToIntArray(Get<string>("Scores"), CapsConfig.TotalStageCount);
            }
            return m_scores;
        }
        set
        {
            m_scores = value;
            this["Scores"] = StringHelper.TransArrayIntToString(m_scores);
        }
    }

    int[] m_treeSelectedState;

    public int[] TreeSelectedState
    {
        get
        {
            if (m_treeSelectedState == null)
            {
                // Unlike Stars and Scores, this array is parsed to a fixed length of 30 rather
                // than CapsConfig.TotalStageCount.
                m_treeSelectedState = StringHelper.TransStringToIntArray(Get<string>("TreeSelectedState"), 30);
            }
            return m_treeSelectedState;
        }
        set
        {
            m_treeSelectedState = value;
            this["TreeSelectedState"] = StringHelper.TransArrayIntToString(m_treeSelectedState);
        }
    }


    /// <summary>
    /// Runs the clear_user server code with this user's id. On success it logs out before calling
    /// sucCallBack; on failure it calls failedCallBack if one was given.
    /// </summary>
    public void Clear(System.Action sucCallBack,  System.Action failedCallBack=null)
    {
        CloudServerCodeEntry entry = new CloudServerCodeEntry();
        JObject obj = new JObject();
        obj["userid"] = UserId;
        entry.Execute("clear_user",obj, (data, state) =>
        {
            if (state.ResponseSuccess)
            {
                CloudLoginManager.Instance.LogOut();
                if (sucCallBack != null)
                {
                    sucCallBack();
                }
            }
            else
            {
                if (failedCallBack != null)
                {
                    failedCallBack();
                }
            }
        });

        // Runs as soon as Execute returns, without waiting for the server's answer, so local
        // customer data is cleared whether or not the remote clear succeeds.
        ClearCustomerData(true);
    }

    public void Save(System.Action onSuccess = null, System.Action onError = null)
    {
        // These four keys are rewritten on every save, so a value assigned through Version
        // beforehand is replaced by the client version number.
        this["Device"] = Application.platform.ToString();
        this["Version"] = GameEnviroment.Instance.clientVersionNumber.ToString();
        this["ChannelName"] = GameEnviroment.Instance.ChannelName;
        this["ConfigVersion"] = DB.GetInt("DownloadedConfigVersion");
        // Normalises placeholder names. The check is case-sensitive and matches "User" anywhere in
        // the name, so "NewUser12" with NumberId 57 is uploaded as "User57". A name without
        // "User", or a NumberId of 0, is left unchanged.
        if (DisplayName.Contains("User") && NumberId > 0)
        {
            DisplayName = "User" + NumberId;
        }
        Update((user, state) =>
        {
            if (state.ResponseSuccess)
            {
                Debug.Log("[kiicloud]upload user data to server complete!");
                if (onSuccess != null)
                {
                    onSuccess();
                }
                // IsUploadingUserData is reset on both outcomes: on success it is cleared after
                // onSuccess runs, on error before onError runs. Save itself does not set it to
                // true.
                CloudLoginManager.Instance.IsUploadingUserData = false;
            }
            else
            {
                CloudLoginManager.Instance.IsUploadingUserData = false;
                if (onError != null)
                {
                    onError();
                }
            }
        });
    }

    [JsonIgnore]
    public CloudUserPublicData PublicData { get; set; }

    [JsonIgnore]
    public List<CloudFriendData> Friends { get; set; }

    [JsonIgnore]
    public List<CloudMessageData> Messages { get; set; }

    [JsonIgnore]
    public List<CloudInviteData> Invites { get; set; }

    [JsonIgnore]
    public List<CloudBackUpData> BackUpDatas { get; set; }

    [JsonIgnore]
    public List<CloudUserUseCode> UseCodes { get; set; }

    /// <summary>
    /// 创建一个新的公共设置
    /// </summary>
    public T CreatePublicData<T>()
        where T : CloudObject, new()
    {
        // Creates T and loads it from a new object produced by m_shareBucket.CreateNewObj, which
        // is why the bucket must be set first.
        T data = new T();
        CloudObject obj = m_shareBucket.CreateNewObj();
        data.LoadFromCloudObject(obj, true);
        return data;
    }

}
