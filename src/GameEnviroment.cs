/*
 * Holds the game's build and runtime settings in one scene component, reached through a static
 * Instance that Awake sets and Update restores. On Android it reads manifest meta-data over JNI to
 * get the channel, SDK name and SMS mode, and falls back to the inspector's ChannelName when a
 * value is empty. It also keeps one ad-parameter entry per ad platform and maps placements to ad
 * ids. GameInfo wraps a cloud record: its constructor loads server flags, InitAsync reads them and
 * overrides purchase settings on GameEnviroment.Instance, and DownLoadBody fills the activity,
 * notice, rollback and reward lists from a gzipped JSON body. GameItem and GameItemPack are plain
 * data holders.
 */
#region

using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using static BaseApplication;
using Random = UnityEngine.Random;

#endregion

/// <summary>
/// Because of ExecuteInEditMode, Awake, Update and OnValidate also run in the editor, so Instance
/// and the path fields are filled without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class GameEnviroment : MonoBehaviour
{
    #region 新架构需求

    public string base64Str;

    /// <summary>
    /// Stays null until Awake or Update runs. GetChannelName and GetSDKName read through this field
    /// rather than this, and GameInfo.InitAsync writes purchase settings through it, so both need
    /// the component to have woken first.
    /// </summary>
    public static GameEnviroment Instance = null;

    public string VersionString = "0";

    public int AdsCoins = 5;
    public int AdsPopStage = 15;

    public string GAVersion = "0.0.0";
    //GA 测试
    public int clientVersionNumber;
    public int EffectLevel = 1;
    public bool openServerPurchaseValidate = false;
    public string Url_TermsofUse;
    public string Url_PrivacyPolicy;
    public string AdjustId = string.Empty;
    public bool AdjustProductionMode = true;
    public string FacebookId = String.Empty;
    public Language CurLanguage;
    public bool UseRewardCode;
    public bool UseChallenge = true;
    public string TA_AppId;
    public string AppUrl;
    public string FbUrl;
    public string FbAppLink;
    public string RateUrl;
    public string FacebookHeartId;
    public bool UseShaderEffects;
    public string LibPath = string.Empty;
    public string ProjectPath = string.Empty;
    public string ProjectId = string.Empty;
    public bool OpenDevModeOnMobile;
    public bool DeveloperMode;
    public string GA_GameKey;
    public string GA_SecretKey;
    public bool EnableGA;
    public bool EnableTD;
    public bool EnableUMeng;
    public bool EnableAdjust;
    public bool EnableRecordInit;
    public bool UseSms;
    public bool TestAD;
    public bool FastEnter;
    public bool EnableBugly;
    public string BuglyAppId;
    public bool DisableRewardedVideoIntervalControll;
    public string UMengAppKey;

    public string ChannelName;
    public string PackageName;
    public bool VictoryFailAnimation;
    public bool EnableFreeHeart;
    public bool EnableRiddleStage;
    public bool EmptyProject;
    public int TestRiddleStage;

    public bool EnableAsyncOperation = true;

    public string Currency = "CNY";

    public List<string> ChannelPaymentIds = new List<string>();

    public bool useLoginUI = true;

    public bool useComic = true;

    public bool useMiniMap = true;

    public bool OpenGift = true;

    public bool BirdFlyAnimation = true;

    public bool OpenPet = true;

    /// <summary>
    /// Default price. GameInfo.InitAsync replaces it with the server flag divided by 100 when that
    /// flag exists.
    /// </summary>
    public float PurchaseRemoveAds = 4.99f;

    /// <summary>
    /// Default value. GameInfo.InitAsync sets it to true only when the server flag equals 1.
    /// </summary>
    public bool PurchaseExtraHeart = true;

    public bool EnableStarterPack = true;

    public bool EnableMoveWhenDroping = true;

    public bool TestTimeStage;

    public int TestVersionStageCount;

    public int HideStore;

    #region suzhou

    public bool PaymentPointUploadToServer;

    public bool OpenBigBlockGame;

    public bool UseSDKQuit;

    #endregion suzhou

    public SkinName CurSkin;

    public bool OpenUpltvCloud;

    public bool OffLineMode;

    public bool OpenAddOneStep;

    public bool OpenGiftGuide;

    public bool OpenTimeStage;

    public bool OpenPlaneBomb;

    public bool OpenPiggy;

    public bool OpenSubscribe;

    public bool OpenHalloween;

    public bool OpenChristmas;

    public bool OpenCollection;

    public bool OpenChasing;

    public bool OpenWinningStreak;

    public bool OpenDynamic;

    public bool ABTestIncreaseIAP = false;

    public int BlockerSelectorWidth;

    public bool OpenAITest = false;

    public bool OpenCheckFuuu = false;

    public bool OpenDoubleCoins;

    public Channel EditorChannel;

    public float ShowTimeDuration = 1.2f;

    /// <summary>
    /// Keyed by skin, then by channel. InitUnityAnalytics fills it only while it is null or empty.
    /// </summary>
    public Dictionary<SkinName, Dictionary<Channel, AnalyticsItem>> m_unityAnalyticsMap = new Dictionary<SkinName, Dictionary<Channel, AnalyticsItem>>();

    /// <summary>
    /// Holds the Name and Id that InitUnityAnalytics assigns for each skin and channel. Both are
    /// empty strings where a skin has no entry for that channel.
    /// </summary>
    public class AnalyticsItem
    {
        public string Id { get; set; }
        public string Team { get; set; }
        public string Name { get; set; }
    }
    #endregion

    /// <summary>
    /// Not serialized, so the cached string is rebuilt from CurLanguage after each load instead of
    /// being kept in the scene.
    /// </summary>
    [System.NonSerialized]
    private string m_languageStr;
    [HideInInspector]
    public string LanguageStr
    {
        get
        {
            // Null or empty counts as unset. Setting LanguageStr to "" makes the next read return
            // CurLanguage.ToString() again.
            if (string.IsNullOrEmpty(m_languageStr))
            {
                m_languageStr = CurLanguage.ToString();
            }
            return m_languageStr;
        }
        set
        {
            m_languageStr = value;
        }
    }    
    /// <summary>
    /// Removes the "ClientProject/Assets" segment from the assets path. For example,
    /// "D:/Work/ClientProject/Assets" gives ProjectPath "D:/Work/" and LibPath "D:/Work/Libs\\". If
    /// the segment is absent, the whole data path is used unchanged.
    /// </summary>
    public void OnValidate()
    {
        string path = Application.dataPath.Replace("ClientProject/Assets", string.Empty);
        LibPath = path + "Libs\\";
        ProjectPath = path;
    }

    /// <summary>
    /// Does nothing off Android. The using blocks release the JNI references to the player class
    /// and the current activity once the Java method has been called.
    /// </summary>
    public void OpenMarket()
    {
        if (Application.platform  == RuntimePlatform.Android)
        {
            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                //假定现有activivty对象  
                using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    obj_Activity.Call("goToMarket");
                }
            }
        }
    }

    /// <summary>
    /// On Android this looks up the application info with the meta-data flag, then reads a string
    /// from its meta-data bundle under a fixed key. An empty result falls back to
    /// Instance.ChannelName, and so does every other platform. If any JNI step throws, the catch
    /// returns ChannelName, or "error channel" when that is empty too.
    /// </summary>
    public string GetChannelName()
    {
        try
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                if (cls_UnityPlayer == null) return string.Empty;
               
                AndroidJavaObject context = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaObject localPackageName = context.Call<AndroidJavaObject>("getPackageName");
                AndroidJavaObject localPackageManager = context.Call<AndroidJavaObject>("getPackageManager");

                string str_packageName = localPackageName.Call<string>("toString");
                int getMetaDataFlag = 128;//PackageManager.GET_META_DATA;

                AndroidJavaObject localApplicationInfo = localPackageManager.Call<AndroidJavaObject>(
                    "getApplicationInfo", new object[] {
                        str_packageName,
                        getMetaDataFlag
                    });
                string key = "LandeTro_Channel";
                // Any failure from here on, such as a missing bundle or a failed call, goes to the
                // catch below rather than returning.
                AndroidJavaObject metaData = localApplicationInfo.Get<AndroidJavaObject>("metaData");

                string channel = metaData.Call<string>("getString", new object[] { key });
                if (string.IsNullOrEmpty(channel))
                {
                    return Instance.ChannelName;
                }
                return channel;
            }
            return Instance.ChannelName;
        }
        catch {
            if (string.IsNullOrEmpty(Instance.ChannelName)) {
                return "error channel";
            }
            return Instance.ChannelName;
        }        
    }


    /// <summary>
    /// Compares ordinally and case-sensitively. Off Android and iOS, GetSDKName returns "", so only
    /// an empty argument matches there.
    /// </summary>
    public bool CheckIsSDK(string sdk)
    {
        return GetSDKName().Equals(sdk);
    }
    /// <summary>
    /// Android prefers the "sdkName" meta-data value and falls back to ChannelName. iOS uses
    /// ChannelName directly, and every other platform, the editor included, gets "".
    /// </summary>
    public string GetSDKName()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string channel = GetMetaStringAndroid("sdkName");
            if (string.IsNullOrEmpty(channel))
            {
                return Instance.ChannelName;
            }
            return channel;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return Instance.ChannelName;
        }
        return string.Empty;
    }

    /// <summary>
    /// True only on Android, and only when the "useSms" meta-data value is exactly "open". A
    /// missing value, or any other text such as "Open", gives false.
    /// </summary>
    public bool IsSmsMode()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            string SmsCode = GetMetaStringAndroid("useSms");
            if (string.IsNullOrEmpty(SmsCode))
            {
                return false;
            }
            return SmsCode.Equals("open");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return false;
        }
        return false;
    }

    /// <summary>
    /// Follows the same JNI lookup as GetChannelName but has no try/catch, so a JNI exception
    /// reaches GetSDKName or IsSmsMode. Android's Bundle.getString returns null for a missing key,
    /// and both callers treat that as empty.
    /// </summary>
    public string GetMetaStringAndroid(string key) {
        AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
       
        AndroidJavaObject context = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject localPackageName = context.Call<AndroidJavaObject>("getPackageName");
        AndroidJavaObject localPackageManager = context.Call<AndroidJavaObject>("getPackageManager");

        string str_packageName = localPackageName.Call<string>("toString");
        int getMetaDataFlag = 128;
        AndroidJavaObject localApplicationInfo = localPackageManager.Call<AndroidJavaObject>(
            "getApplicationInfo", new object[] {
                str_packageName,
                getMetaDataFlag
            });
           
        AndroidJavaObject metaData = localApplicationInfo.Get<AndroidJavaObject>("metaData");
        return metaData.Call<string>("getString",new object[] { key });
    }
    

    /// <summary>
    /// Instance is assigned first so that anything reached from the later steps can already use it.
    /// DeveloperMode is copied into GlobalVars for code that reads the global value.
    /// </summary>
    void Awake() {
        Instance = this;
        GlobalVars.DeveloperMode = DeveloperMode;
        InitUnityAnalytics();
    }

    /// <summary>
    /// The null-or-empty guard keeps a filled map as it is. It also stops a second Awake from
    /// calling Dictionary.Add with keys already present, which would throw.
    /// </summary>
    public void InitUnityAnalytics() {
        if (m_unityAnalyticsMap == null || m_unityAnalyticsMap.Count == 0)
        {
            m_unityAnalyticsMap = new Dictionary<SkinName, Dictionary<Channel, AnalyticsItem>>();
            m_unityAnalyticsMap.Add(SkinName.CookieCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem { Name = "CookieCrush-Skin5-GP", Id = "UNITY_ANALYTICS_ID_COOKIECRUSH_GP" } },
                { Channel.IOS, new AnalyticsItem { Name = "CookieCrush-Skin5-IOS", Id = "UNITY_ANALYTICS_ID_COOKIECRUSH_IOS" } }
            });
            m_unityAnalyticsMap.Add(SkinName.JellyJam, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem { Name = "JellyJamBlast-Skin10-GP", Id = "UNITY_ANALYTICS_ID_JELLYJAMBLAST_GP" } },
                { Channel.IOS, new AnalyticsItem { Name = "JellyJamBlast-Skin10-IOS", Id = "UNITY_ANALYTICS_ID_JELLYJAMBLAST_IOS" } }
            });
            m_unityAnalyticsMap.Add(SkinName.FarmCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem { Name = "FarmCrush-Skin8-GP", Id = "UNITY_ANALYTICS_ID_FARMCRUSH_GP" } },
                { Channel.IOS, new AnalyticsItem { Name = "FarmFrush-Skin8-IOS", Id = "UNITY_ANALYTICS_ID_FARMCRUSH_IOS" } }
            });
            m_unityAnalyticsMap.Add(SkinName.FruitBlast, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem { Name = "FruitBlast-Skin11-GP", Id = "UNITY_ANALYTICS_ID_FRUITBLAST_GP" } },
                { Channel.IOS, new AnalyticsItem { Name = string.Empty, Id = string.Empty } }
            });
            m_unityAnalyticsMap.Add(SkinName.JewelCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem { Name = "JewelCrush-Skin12-GP", Id = "UNITY_ANALYTICS_ID_JEWELCRUSH_GP" } },
                { Channel.IOS, new AnalyticsItem { Name = "JewelCrush-Skin12-IOS", Id = "UNITY_ANALYTICS_ID_JEWELCRUSH_IOS" } }
            });
            m_unityAnalyticsMap.Add(SkinName.CookeMania, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "CookieMania-Skin1-GP", Id = "UNITY_ANALYTICS_ID_COOKIEMANIA_GP"} },
                { Channel.IOS, new AnalyticsItem { Name = "CookieMania-Skin1-IOS", Id ="UNITY_ANALYTICS_ID_COOKIEMANIA_IOS"} }
            });
            m_unityAnalyticsMap.Add(SkinName.FishCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "FishCrush-Skin4-GP", Id = "UNITY_ANALYTICS_ID_FISHCRUSH_GP"} },
                { Channel.IOS, new AnalyticsItem { Name = string.Empty, Id = string.Empty } }
            });
            m_unityAnalyticsMap.Add(SkinName.CandyMania, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "CandyMania-Skin7-GP", Id ="UNITY_ANALYTICS_ID_CANDYMANIA_GP"} },
                { Channel.IOS, new AnalyticsItem { Name = string.Empty, Id = string.Empty } }
            });
            m_unityAnalyticsMap.Add(SkinName.CandyWorld, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "CandyWorld-Skin2-GP", Id = "UNITY_ANALYTICS_ID_CANDYWORLD_GP"} },
                { Channel.IOS, new AnalyticsItem { Name = string.Empty, Id = string.Empty } }
            });

            m_unityAnalyticsMap.Add(SkinName.JewelMania, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "JewelMania-Skin6-GP", Id = "UNITY_ANALYTICS_ID_JEWELMANIA_GP"} },
                { Channel.IOS, new AnalyticsItem { Name = string.Empty, Id = string.Empty } }
            });
            
            m_unityAnalyticsMap.Add(SkinName.CookieBlast, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "CookieBlast-Skin3-GP", Id ="UNITY_ANALYTICS_ID_COOKIEBLAST_GP" } },
                { Channel.IOS, new AnalyticsItem { Name = string.Empty, Id = string.Empty } }
            });

            m_unityAnalyticsMap.Add(SkinName.ToyCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "ToyCrush-Skin14-GP", Id = "UNITY_ANALYTICS_ID_TOYCRUSH_GP"} },
                { Channel.IOS, new AnalyticsItem {
                 Name = "ToyCrush-Skin14-IOS", Id = "UNITY_ANALYTICS_ID_TOYCRUSH_IOS"}}
            });

            m_unityAnalyticsMap.Add(SkinName.JellyCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "JellyCrush-Skin9-GP", Id = "UNITY_ANALYTICS_ID_JELLYCRUSH"} },
                { Channel.IOS, new AnalyticsItem {
                    Name = "JellyCrush-Skin9-IOS", Id = "UNITY_ANALYTICS_ID_JELLYCRUSH"} }
            });

            m_unityAnalyticsMap.Add(SkinName.BillingCrush, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "BilingCrush-Skin13-GP", Id = "UNITY_ANALYTICS_ID_BILINGCRUSH_GP"} },
                { Channel.IOS, new AnalyticsItem {
                    Name = "BilingCrush-Skin13-IOS", Id = "UNITY_ANALYTICS_ID_BILINGCRUSH_IOS"} }
            });

            m_unityAnalyticsMap.Add(SkinName.JewelTemple, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "Skin15-JewelTemple-GP", Id = "UNITY_ANALYTICS_ID_JEWELTEMPLE_GP"} },
                { Channel.IOS, new AnalyticsItem {
                    Name = "Skin15-JewelTemple-IOS", Id = "UNITY_ANALYTICS_ID_JEWELTEMPLE_IOS"} }
            });

            m_unityAnalyticsMap.Add(SkinName.JewelWitch, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "Skin16-JewelWitch-GP", Id = "UNITY_ANALYTICS_ID_JEWELWITCH_GP"} },
                { Channel.IOS, new AnalyticsItem {
                    Name = "Skin16-JewelWitch-IOS", Id = "UNITY_ANALYTICS_ID_JEWELWITCH_IOS"} }
            });

            // Uses the same Name and Id as JewelTemple, so both skins resolve to one analytics
            // entry.
            m_unityAnalyticsMap.Add(SkinName.JewelTemple2, new Dictionary<Channel, AnalyticsItem> {
                { Channel.GooglePlay, new AnalyticsItem {
                    Name = "Skin15-JewelTemple-GP", Id = "UNITY_ANALYTICS_ID_JEWELTEMPLE_GP"} },
                { Channel.IOS, new AnalyticsItem {
                    Name = "Skin15-JewelTemple-IOS", Id = "UNITY_ANALYTICS_ID_JEWELTEMPLE_IOS"} }
            });
        }
    }
    // Update is called once per frame
    void Update()
    {
        // Editor script reloads reset static fields without running Awake again on the existing
        // object, so each frame this puts the reference back.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Entries added through SetAdParameters are unique per platform, because that method returns
    /// an existing entry before it creates a new one.
    /// </summary>
    public List<AdParameters> AdsPlatform = new List<AdParameters>();

    public bool IsTestServer;

    [Serializable]
    public class AdParametersId {
        public string id;
        public int maxPopCount;
        public int popSpace;
    }

	/// <summary>
	/// Serializable so the id lists can be edited in the inspector. Each Set method adds an id only
	/// if the list doesn't already hold it, so setting the same id twice leaves one copy.
	/// </summary>
	[Serializable]
    public class AdParameters {
        public TelviDor.AdPlatform platform;
        public string appId;
        public string appKey;
        public bool openRule;
        public List<string> bannerIds = new List<string>();
        public List<string> naviteIds = new List<string>();
        public List<string> insertIds = new List<string>();
        public List<string> videoIds = new List<string>();

        public List<string> downloadAndWatchids = new List<string>();

        public void SetBannerId(string id) {
            if (!bannerIds.Contains(id))
                bannerIds.Add(id);
        }

        public void SetNaviteId(string id)
        {
            if (!naviteIds.Contains(id))
                naviteIds.Add(id);
        }
        public void SetVideoId(string id, bool downloadAndWatch = false)
        {
            if (!videoIds.Contains(id))
                videoIds.Add(id);
        }
        public void SetInsertId(string id)
        {
            if (!insertIds.Contains(id))
                insertIds.Add(id);
        }
        public void SetDownloadAndWatch(string id)
        {
            if (!downloadAndWatchids.Contains(id))
                downloadAndWatchids.Add(id);
        }
    }

    public bool HoldingBannerInGame;

    public float HoldingBannerHeightReduce;

    /// <summary>
    /// Find-or-create by platform. When an entry exists, appid and appkey are ignored. For example,
    /// calling with ("a", "k") and then ("b", "k2") for the same platform returns one object whose
    /// appId is still "a".
    /// </summary>
    public AdParameters SetAdParameters(TelviDor.AdPlatform platform, string appid, string appkey)
    {
        AdParameters adParam = AdsPlatform.FirstOrDefault<AdParameters>((p) => {
            return p.platform == platform;
        });
        if (adParam == null)
        {
            adParam = new AdParameters();
            adParam.appId = appid;
            adParam.appKey = appkey;
            adParam.platform = platform;
            this.AdsPlatform.Add(adParam);
            return adParam;
        }
       return adParam;
    }

    /// <summary>
    /// Empties the list, so the next SetAdParameters for any platform builds a fresh entry with the
    /// ids given then.
    /// </summary>
    public void ClearADParameters() {
        AdsPlatform.Clear();
    }



    public string KochavaAppKey;

    public string AppsFlyerKey;

    public string AppsFlyerAppleId;

    /// <summary>
    /// Checks in order: with OpenUpltvCloud set, the placement's enum name is returned, so spin
    /// gives "spin". Next come two channel-specific tables. Anything else gives "".
    /// </summary>
    public string GetAdsId(PlacementID placement)
    {
        if (OpenUpltvCloud)
        {
            return placement.ToString();
        }

        if (IsToyTouTiao())
        {
            switch (placement)
            {
                // Several placements share one of two fixed ids here. Placements in neither group
                // get "".
                case PlacementID.levelEnd:
                case PlacementID.spin:
                case PlacementID.spinReward:
                case PlacementID.tournament:
                case PlacementID.discount:
                    {
                        return "TOUTIAO_PLACEMENT_ID_A";
                    }
                case PlacementID.giftBox:
                case PlacementID.hardLevelReward:
                case PlacementID.cdReduce:
                case PlacementID.dailyReward:
                case PlacementID.fiveMoves:
                case PlacementID.freeCoins:
                case PlacementID.oneMove:
                case PlacementID.freeEntry:
                case PlacementID.freeSpin:
                case PlacementID.freeItem:
                case PlacementID.freeLife:
                case PlacementID.freeGame:
                case PlacementID.freeShop:
                case PlacementID.mission:
                case PlacementID.halloween:
                case PlacementID.piggy:
                case PlacementID.rainbow:
                case PlacementID.christmas:
                case PlacementID.chasingReward:
                    {
                        return "TOUTIAO_PLACEMENT_ID_B";
                    }
                default:
                    {
                        return string.Empty;
                    }
            }
        }

        if (IsViGameAds())
        {
            // Gives one id per placement. Placements not listed, such as halloween, christmas and
            // chasingReward, fall through the switch to the empty return below.
            switch (placement)
            {
                case PlacementID.levelEnd:
                    {
                        return "level_win/fail";
                    }
                case PlacementID.spin:
                    {
                        return "rotary_mfzs";
                    }
                case PlacementID.spinReward:
                    {
                        return "mfdj";
                    }
                case PlacementID.tournament:
                    {
                        return "activity_win";
                    }
                case PlacementID.discount:
                    {
                        return "gift_mfzs";
                    }
                case PlacementID.giftBox:
                    {
                        return "box_mfzs";
                    }
                case PlacementID.hardLevelReward:
                    {
                        return "game_fail_mfzs";
                    }
                case PlacementID.cdReduce:
                    {
                        return "open_fast_mfzs";
                    }
                case PlacementID.dailyReward:
                    {
                        return "double_mfzs";
                    }
                case PlacementID.fiveMoves:
                    {
                        return "level_fail_mfzs";
                    }
                case PlacementID.freeCoins:
                    {
                        return "goal_mfzs";
                    }
                case PlacementID.oneMove:
                    {
                        return "add_fruit_mfzs";
                    }
                case PlacementID.freeEntry:
                    {
                        return "add_vice_mfzs";
                    }
                case PlacementID.freeSpin:
                    {
                        return "double_rotary_mfzs";
                    }
                case PlacementID.freeItem:
                    {
                        return "dj_mfzs";
                    }
                case PlacementID.freeLife:
                    {
                        return "add_energy_mfzs";
                    }
                case PlacementID.freeGame:
                    {
                        return "extra_mfzs";
                    }
                case PlacementID.freeShop:
                    {
                        return "home_mfzs";
                    }
                case PlacementID.mission:
                    {
                        return "mission_mfzs";
                    }
                case PlacementID.piggy:
                    {
                        return "piggy_mfzs";
                    }
                case PlacementID.rainbow:
                    {
                        return "rainbow_mfzs";
                    }
                case PlacementID.banner:
                    {
                        return "banner";
                    }
            }
        }

        return string.Empty;
    }

    public bool IsToyTouTiao() {
        return false;
    }

    public bool IsViGameAds()
    {
        return false;
    }
}
/// <summary>
/// Built from a cloud record, it carries server-driven game data: version list, activities,
/// notices, rollbacks and reward codes. Call order matters. The data constructor loads server
/// flags, then InitAsync reads them and resets the lists, and DownLoadBody must come after
/// InitAsync, because InitAsync would otherwise overwrite the downloaded lists with empty ones.
/// </summary>
public class GameInfo
{
    /// <summary>
    /// Null when the parameterless constructor is used, as it is when DownLoadBody deserializes a
    /// body. InitAsync and DownLoadBody dereference it, so they need the data constructor.
    /// </summary>
    private CloudObject m_data;
    private Dictionary<string, string> m_serverExtend = new Dictionary<string, string>();

    public GameInfo()
    {
    }

    /// <summary>
    /// Loads server flags from "ServerExtend" here so that InitAsync can read FriendCount, ADLevel
    /// and the purchase flags afterwards.
    /// </summary>
    public GameInfo(CloudObject data)
    {
        m_data = data;
        if (m_data.Has("ServerExtend"))
        {
            string st = m_data["ServerExtend"].ToString();
            ServerFlag.Instance.LoadServerFlag(st);
        }
    }

    /// <summary>
    /// Properties marked JsonIgnore are not taken from the downloaded body. Version comes from the
    /// record's "NewGameVersion" field, and the counts come from server flags.
    /// </summary>
    [JsonIgnore]
    public List<GameVersion> Version { get; set; }

    public List<ActivityItem> Activities { get; set; }

    public List<NoticeItem> Notices { get; set; }

    public List<CloudRollBack> RollBacks { get; set; }

    public List<CloudReward> RewardCodes { get; set; }

    [JsonIgnore]
    public int UserQualityFriendCount { get; set; }
    [JsonIgnore]
    public int UserQualityStageCount { get; set; }

    [JsonIgnore]
    public int ADLevel { get; set; }

    [JsonIgnore]
    public bool HasGetDataFromServer { get; set; }

    /// <summary>
    /// Runs on the caller's thread. It parses the version list, or uses an empty one when the field
    /// is absent, then replaces the four data lists with empty ones before reading flags.
    /// </summary>
    public void InitAsync()
    {
        if (m_data.Has("NewGameVersion"))
        {
            Version = JsonConvert.DeserializeObject<List<GameVersion>>(m_data["NewGameVersion"].ToString());
        }
        else
        {
            Version = new List<GameVersion>();
        }

        Activities = new List<ActivityItem>();
        Notices = new List<NoticeItem>();
        RollBacks = new List<CloudRollBack>();
        RewardCodes = new List<CloudReward>();

        // If a flag read throws, the steps after it are skipped and a log line is written. Values
        // assigned before the failure are kept.
        try
        {
            UserQualityFriendCount = ServerFlag.Instance.GetIntFlag("FriendCount");
            UserQualityStageCount = ServerFlag.Instance.GetIntFlag("FriendPassStage");
            ADLevel = ServerFlag.Instance.GetIntFlag("ADLevel");

            if (ServerFlag.Instance.ContainsKey("PurchaseRemoveAds"))
            {
                // The integer flag is divided by 100.0f to get a price, so a value of 499 becomes
                // 4.99f.
                GameEnviroment.Instance.PurchaseRemoveAds = ServerFlag.Instance.GetIntFlag("PurchaseRemoveAds")/100.0f;
            }

            if (ServerFlag.Instance.ContainsKey("PurchaseExtraHeart"))
            {
                // Only exactly 1 enables it. Flag values 0 and 2 both give false.
                GameEnviroment.Instance.PurchaseExtraHeart = ServerFlag.Instance.GetIntFlag("PurchaseExtraHeart") == 1;
            }
        }
        catch
        {
            UnityEngine.Debug.Log("GameInfo 中有未配置的服务器项!");
        }
    }

    /// <summary>
    /// Downloads the body text. On success it decompresses and deserializes on
    /// BaseSingleton.RunAsync, and the callback is handed to RunAsync. On failure it only clears
    /// HasGetDataFromServer and doesn't invoke the callback itself.
    /// </summary>
    public void DownLoadBody(Action callback)
    {
        m_data.Body.DownLoadText(delegate (CloudObject d, string txt, CloudRequestState state)
       {
           if (state.ResponseSuccess)
           {
               GameInfo gameinfo = null;
               BaseSingleton.RunAsync(delegate ()
               {
                   gameinfo = JsonConvert.DeserializeObject<GameInfo>(ZipHelper.GZipDecompressString(txt));
                   // A null result leaves the lists as InitAsync set them and doesn't change
                   // HasGetDataFromServer.
                   if (gameinfo != null)
                   {
                       RollBacks = gameinfo.RollBacks;
                       RewardCodes = gameinfo.RewardCodes;
                       Notices = gameinfo.Notices;
                       Activities = gameinfo.Activities;
                       HasGetDataFromServer = true;
                   }
               }, callback);
           }
           else
           {
               HasGetDataFromServer = false;
           }
       });
    }
}

/// <summary>
/// Plain data describing a purchasable item, its price, its unlock conditions and its order in the
/// store and bag.
/// </summary>
public class GameItem
{
    public PurchasedItem Item;
    public int Price;
    public int UnLockNum;
    public int UnLockStage;
    public bool IsStore;
    public int StoreOrder;
    public int BagOrder;
    public bool UseInBag;//是否背包使用
    public int TimeLimit;
    public GameItem() { }
}

/// <summary>
/// Plain data for a pack. Price is a float, while Coin and PayIndex are integers.
/// </summary>
public class GameItemPack
{
    public int PayIndex;
    public float Price;
    public int Coin;
    public GameRewards items;
}
