/*
 * Boots a Unity match-3 game and keeps its global managers ticking. The constructor registers the
 * single instance. Init finds the scene cameras and loading-bar objects, registers which DB fields
 * are encrypted and starts the LoadingRes coroutine. That coroutine creates managers in a fixed
 * order, restores saved player data through LoadLocalData, moves the loading bar via
 * SetLoadingProgress and finally switches to the login state. Only after it sets
 * m_bLoadingFinished does DoFixedUpdate update the managers and send analytics at most once per
 * five seconds. Subclasses hook in through virtual methods such as OnLoadingSteps, OnProgressed,
 * CheckLoadingFinished and InitAdsAdapter.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;
using System;
using System.Collections.Generic;

/// <summary>
/// Single For Develop. 
/// </summary>
public class Match3Application : BaseApplication
{
    /// <summary>
    /// Set by the constructor for the first instance; a second construction throws instead of
    /// replacing it.
    /// </summary>
    public static Match3Application Singleton { get; private set; }

    /// <summary>
    /// Real time of the last analytics batch in DoFixedUpdate; the next batch waits until more than
    /// 5 seconds have passed since this value.
    /// </summary>
    private float m_lastSumbitTime = UnityEngine.Time.realtimeSinceStartup;

    /// <summary>
    /// Last value passed to SetLoadingProgress, on the 0 to 100 scale that LoadingRes uses.
    /// </summary>
    public static float LoadingProgress { get; set; }

    /// <summary>
    /// Cached result of LoadGameArea, so the GameArea prefab is instantiated at most once while
    /// this field is non-null.
    /// </summary>
    GameObject m_gameArea;

    /// <summary>
    /// Init overwrites any assigned value with the scene objects named LoadingHead and LoadingBar;
    /// SetLoadingProgress then fills the bar and slides the head along it.
    /// </summary>
    public GameObject m_loadingHead;
    public UISprite m_loadingBar;

    /// <summary>
    /// Shown object for first-time players; nothing in this class assigns or reads it.
    /// </summary>
    public GameObject m_firstTimeLabel;

    /// <summary>
    /// Created in Init from the StartObjects/NGUIClip prefab, with its UIRoot height limits copied
    /// from NGUIRootGameArea.
    /// </summary>
    public GameObject ClipRoot;

    /// <summary>
    /// In this class only the last statement of LoadingRes sets this, and DoFixedUpdate does
    /// nothing beyond the base update until it is true.
    /// </summary>
    protected bool m_bLoadingFinished = false;

    /// <summary>
    /// Exposes m_bLoadingFinished; the setter body is empty, so the flag can only change through
    /// the field.
    /// </summary>
    public bool LoadingFinished
    {
        get { return m_bLoadingFinished; }
        private set { }
    }

    /// <summary>
    /// Both values are captured in Init from the bar width and the head's starting x position.
    /// </summary>
    protected int loadingBarLength;
    protected float loadingStartX;

    /// <summary>
    /// Raised from 1 to 12 as sections of LoadLocalData complete, so after an exception the value
    /// records the last section that was reached.
    /// </summary>
    int loadLocalDataStep = 0;

    protected static int loadingTick;

    /// <summary>
    /// Only the first instance becomes Singleton and calls CalcWH; any later construction throws,
    /// which leaves Singleton pointing at the first one.
    /// </summary>
    public Match3Application()
        : base()
    {
        if (Singleton == null)
        {
            Match3Application.Singleton = this;
            CalcWH();
        }
        else
            throw new Exception();
    }

    /// <summary>
    /// Login and Game map to their default state implementations; any other enum value yields null.
    /// </summary>
    protected override State DoCreateState(int statEnum)
    {
        switch ((StateEnum)statEnum)
        {
            case StateEnum.Login:
                return new LoginStateDefaultImpl();

            case StateEnum.Game:
                return new GameStateDefaultImpl();

            default:
                return null;
        }

    }

    /// <summary>
    /// Logs the message and stack trace with an "[Application Update]" prefix; being virtual,
    /// subclasses can replace how errors are handled.
    /// </summary>
    protected virtual void ExceptionProcessor(Exception e)
    {
        Debug.LogError("[Application Update] " + e.Message + " " + e.StackTrace);
    }

    /// <summary>
    /// Order matters here: m_loadingBar and m_loadingHead must be found before
    /// StartCoroutine(LoadingRes), because the coroutine runs synchronously up to its first yield
    /// and its first statement already calls SetLoadingProgress.
    /// </summary>
    public override void Init()
    {
        base.Init();

        GlobalVars.cameraGame = GameObject.Find("NGUIRootGameArea/Camera");
        GlobalVars.cameraUI = GameObject.Find("NGUIRootUI/CameraUI");

        GameObject goLoadingPanel = GameObject.Find("LoadingPanel");

        // Scales the loading panel against a 1136-unit reference height, e.g. a height of 2272
        // gives a scale of 2.0 and 568 gives 0.5; z stays 1.
        float fScale = BaseSingleton.Height / 1136.0f;

        goLoadingPanel.transform.localScale = new Vector3(fScale, fScale, 1.0f);

        // Lets the loading coroutine and updates continue while the app is not focused.
        Application.runInBackground = true;

        // The instances are not stored here; CountDownManager.Instance is read right after its
        // constructor runs and must already exist for Load.
        new UIWindowManager();
        new TextTable();
        new UIDrawer();
        new CountDownManager();
        CountDownManager.Instance.Load();

        //load loading info
        m_loadingHead = GameObject.Find("LoadingHead");
        m_loadingBar = GameObject.Find("LoadingBar").GetComponent<UISprite>();

        loadingBarLength = m_loadingBar.width;
        Vector3 vecHeadStartPos = m_loadingHead.transform.localPosition;
        loadingStartX = vecHeadStartPos.x;

        // The resolved channel name is stored back on GameEnviroment so later code reads it
        // without recomputing.
        GameEnviroment.Instance.ChannelName = GameEnviroment.Instance.GetChannelName();

        Debug.Log("ChannelName = " + GameEnviroment.Instance.ChannelName);
        Debug.Log("Sys Mem = " + SystemInfo.systemMemorySize);

        // m_startAppTime is not declared in this class; it records when Init ran.
        m_startAppTime = Time.realtimeSinceStartup;

        // Encrypt Sensitive Datah
        DB.InitEncryptionField(new string[]
        {
            "Coins",
            "StageAvailableCount",
            "FinishedStageCount",
            "PetPoint",
            "CurMission",
            "CurMissionProgress",
            "ServerTimeToLocalInterval"
        });

        // Runs LoadingRes up to its first yield immediately, which sets the bar to 0 using the
        // objects found above.
        StartCoroutine(LoadingRes("a", "b"));
        ClipRoot = GameObject.Instantiate(Resources.Load("StartObjects/NGUIClip")) as GameObject;

        GameObject gameRoot = GameObject.Find("NGUIRootGameArea");
        UIRoot myGameRoot = gameRoot.GetComponent<UIRoot>();

        // Copies the game root's height settings so the clip root scales the same way as
        // NGUIRootGameArea.
        UIRoot mUiRoot = ClipRoot.GetComponent<UIRoot>();
        mUiRoot.manualHeight = myGameRoot.manualHeight;
        mUiRoot.maximumHeight = myGameRoot.maximumHeight;
        mUiRoot.minimumHeight = myGameRoot.minimumHeight;

        // Instantiated for its side effects; CheckFirstRun later reaches it through
        // SingletonMonoBehaviour<AudioController>.Instance.
        GameObject.Instantiate(Resources.Load("StartObjects/AudioController"));
    }

    public virtual void OnInit()
    { }

    /// <summary>
    /// Each object is created under NGUIRootUI/CenterAnchor only when no object with that name
    /// exists; renaming the clone afterward is what makes the Find check succeed on the next call,
    /// so repeated calls do not create duplicates.
    /// </summary>
    public virtual void EnterLoading()
    {
        GameObject go = GameObject.Find("NGUIRootUI/CenterAnchor");
        if (GameObject.Find("ColorMaskSprite") == null)
        {
            GameObject prefap = Resources.Load("StartObjects/ColorMaskSprite") as GameObject;
            GameObject mask = (GameObject)GameObject.Instantiate(prefap);
            mask.transform.parent = go.transform;
            mask.transform.localPosition = new Vector3(0, 0, 0);
            mask.transform.localScale = new Vector3(1, 1, 1);
            mask.name = "ColorMaskSprite";

            // Init Camera Effect Manager with color mask sprite
            CameraEffectManager.Singleton.SetColorMask(mask.GetComponent<UISprite>());
        }

        if (GameObject.Find("UIHud") == null)
        {
            GameObject prefap = Resources.Load("UIPerfab/UIHud") as GameObject;
            GameObject UIHud = (GameObject)GameObject.Instantiate(prefap);
            UIHud.transform.parent = go.transform;
            UIHud.transform.localPosition = new Vector3(0, 0, 0);
            UIHud.transform.localScale = new Vector3(1, 1, 1);
            UIHud.name = "UIHud";
        }
    }

    /// <summary>
    /// Until loading finishes only the base update runs. Managers that LoadingRes creates only
    /// without FastEnter are null-checked, while GameUserItemManager and InGameNoticeManager, which
    /// it always creates, are called directly.
    /// </summary>
    protected override void DoFixedUpdate()
    {
        base.DoFixedUpdate();

        if (LoadingFinished)
        {
            GameUserItemManager.Instance.Update();

            if (CloudStore.Instance != null)
            {
                CloudStore.Instance.Update();
            }

            if (ArchivementManager.Instance != null)
            {
                ArchivementManager.Instance.Update();
            }

            InGameNoticeManager.Instance.Update();

            if (RankManager.Singleton != null)
            {
                RankManager.Singleton.Update();
            }

            WindowHelper.Update();

            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.Update();
            }

            if (HudManager.Instance != null)
            {
                HudManager.Instance.Update();
            }

            // The gift bag manager is updated only while it reports Active.
            if (GiftBagManager.Instance != null && GiftBagManager.Instance.Active)
            {
                if (GiftBagManager.Instance != null)
                {
                    GiftBagManager.Instance.Update();
                }
            }

            if (CountDownManager.Instance != null)
            {
                CountDownManager.Instance.Update();
            }

            // Throttles analytics: with a last submission at 100.0 s, ticks at 104.9 s and at
            // exactly 105.0 s are skipped, and the first tick past 105.0 s submits and resets the
            // timer.
            if (GameUserItemManager.Instance != null
                && PaymentManager.GetInstance() != null &&
                Time.realtimeSinceStartup - m_lastSumbitTime > 5.0f)
            {
                m_lastSumbitTime = Time.realtimeSinceStartup;

                GameUserItemManager.Instance.SubmitDataToAnalytics();
                PaymentManager.GetInstance().SubmitDataToAnalytics();
                HeartManager.SubmitDataToAnalytics();
                if (PetManager.Singleton != null)
                    PetManager.Singleton.SubmitDataToAnalytics();
            }
        }
    }

    /// <summary>
    /// Returns before touching player data until GlobalVars.InitFinished is set. With zero hearts
    /// it records a pay score, then counts a missed use of owned heart items or, failing that,
    /// having more coins than the one-heart item price.
    /// </summary>
    public override void OnApplicationQuit()
    {
        base.OnApplicationQuit();

        if (!GlobalVars.InitFinished)
        {
            return;
        }

        if (HeartManager.HeartCount == 0)
        {
            LocalUser.Current.ChangePayScore(PayScores.NoHeartQuit, 0);
            // no hearts
            if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart) > 0
                || GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Hearts) > 0)
            {
                ++LocalUser.Current.GameStatistics.DontUseHeartItemWhenNoHeart;
            }
            else if (LocalUser.Current.Coins > GameUserItemManager.Instance.GetItem(PurchasedItem.Item_AddOneHeart).ItemData.Price)
            {
                ++LocalUser.Current.GameStatistics.DontUseGoldWhenNoHeart;
            }
        }

        // UsePush is loaded from DB in LoadLocalData, where a missing key is seeded to 1.
        if (GlobalVars.UsePush == 1 && NotificationManager.Singleton != null)
        {
            NotificationManager.Singleton.PushNotification();
        }
        if (LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
        {
            LocalUser.Current.GameStatistics.Save();
        }

        // The TelviDor lifecycle calls here and in OnApplicationPause run only when the adapter
        // chosen by InitAdsAdapter is a LandeTroAdapter.
        if (GlobalVars.Ads is LandeTroAdapter)
        {
            TelviDor.Instance.onDestory();
        }
    }

    /// <summary>
    /// Pausing saves statistics and pauses audio; resuming runs the matching steps in reverse order
    /// (social, audio, then ads). Nothing happens before GlobalVars.InitFinished is set.
    /// </summary>
    public override void OnApplicationPause(bool bPause)
    {
        base.OnApplicationPause(bPause);

        if (!GlobalVars.InitFinished)
        {
            return;
        }

        Debug.Log("App Paused = " + bPause);
        if (bPause)
        {
            if (GlobalVars.Ads is LandeTroAdapter)
            {
                TelviDor.Instance.onPause();
            }
            // Saves statistics while pausing, so they are written even if the app is never
            // resumed.
            LocalUser.Current.GameStatistics.Save();

            AudioController.PauseAll(1.0f);

            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnPause();
            }
        }
        else
        {
            if (SocialLoginManager.Instance != null)
            {
                SocialLoginManager.Instance.OnResume();
            }

            AudioController.UnpauseAll(1.0f);

            if (GlobalVars.Ads is LandeTroAdapter)
            {
                TelviDor.Instance.onResume();
            }
        }
    }

    /// <summary>
    /// Reports one use of an item with a mode prefix, e.g. "Hammer" in challenge mode is sent as
    /// "Challenge_Hammer" and in riddle mode as "Riddle_Hammer". The literal "None" is rejected
    /// before anything is counted; otherwise UsedItemCount in DB grows by one whatever the mode.
    /// </summary>
    public void SubmitUseItemData(string itemName)
    {
        if (itemName == "None")
        {
            Debug.LogError("Item None");
            return;
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            TDGAItem.OnUse("Challenge_" + itemName, 1);
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            TDGAItem.OnUse("Riddle_" + itemName, 1);
        }
        else
        {
            TDGAItem.OnUse(itemName, 1);
        }

        int iUsedItemCount = DB.GetInt("UsedItemCount", 0);
        DB.SetInt("UsedItemCount", iUsedItemCount + 1);
    }

    /// <summary>
    /// Runs in three stages: migrating an old token, seeding defaults for missing DB keys, then
    /// copying stored values into LocalUser.Current, GlobalVars and static manager fields with
    /// clamping. It reads CapsConfig, so LoadingRes calls it only after new CapsConfig(). An
    /// exception stops the rest of the method and is logged by the caller.
    /// </summary>
    public virtual void LoadLocalData()
    {
        try
        {
            // Constructed only for its side effects; a failure is logged with the prefix "1:" and
            // loading continues.
            ServerFlag serverFlag = new ServerFlag();
        }
        catch (Exception ex)
        {
            Debug.LogError("1:" + ex.ToString());
        }

        // Only logs; later lines dereference LocalUser.Current, so a null here ends in an
        // exception that the caller logs.
        if (LocalUser.Current == null)
        {
            Debug.LogError("2:LocalUser.Current is null");
        }

        // A kiitoken shorter than 60 characters, seen while the server type is LandeTro, is moved
        // to savedtoken, the old key is deleted and the in-memory token is cleared.
        if (DB.HasKey("kiitoken") && CloudInitializing.Instance != null &&
            DB.GetString("kiitoken").Length < 60 && CloudInitializing.Instance.ServerType == CloudServerType.LandeTro)
        {
            DB.SetString("savedtoken", DB.GetString("kiitoken"));
            DB.DeleteKey("kiitoken");
            CloudInitializing.Instance.Token = null;
        }

        loadLocalDataStep = 1;

        // Each default is written only when its key is missing, so existing values survive; e.g.
        // UsePush starts at 1 and SentimentChance at 3, and StageAvailableCount is seeded from
        // LocalUser.Current's current value.
        if (!DB.HasKey("HasBuyStartPack"))
            DB.SetInt("HasBuyStartPack", 0);

        if (!DB.HasKey("HasBuySalePackage"))
            DB.SetInt("HasBuySalePackage", 0);

        if (!DB.HasKey("LastShowSalePackageDay"))
            DB.SetInt("LastShowSalePackageDay", 0);

        if (!DB.HasKey("LastConfigDownloadDay"))
            DB.SetInt("LastConfigDownloadDay", 0);

        if (!DB.HasKey("UsePush"))
            DB.SetInt("UsePush", 1);

        if (!DB.HasKey("HasGiveFacebookGold"))
            DB.SetInt("HasGiveFacebookGold", 0);

        if (!DB.HasKey("StageAvailableCount"))
            DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);

        if (!DB.HasKey("HasPay5MoreStepWithMoney"))
            DB.SetInt("HasPay5MoreStepWithMoney", 0);

        if (!DB.HasKey("ChallengeDay"))
            DB.SetInt("ChallengeDay", 0);

        if (!DB.HasKey("Reputation"))
            DB.SetInt("Reputation", 0);

        if (!DB.HasKey("PetPoint"))
            DB.SetInt("PetPoint", 0);

        if (!DB.HasKey("Sentiment"))
            DB.SetInt("Sentiment", 0);

        if (!DB.HasKey("DisplayName"))
            DB.SetString("DisplayName", "User");

        if (!DB.HasKey("LocalHead"))
            DB.SetInt("LocalHead", 1);

        if (!DB.HasKey("ChallengeTakePetCount"))
            DB.SetInt("ChallengeTakePetCount", 1);

        if (!DB.HasKey("NeedSaveUserInfo"))
            DB.SetInt("NeedSaveUserInfo", 0);

        if (!DB.HasKey("GameStatistics"))
            DB.SetString("GameStatistics", string.Empty);

        if (!DB.HasKey("SentimentChance"))
            DB.SetInt("SentimentChance", 3);

        // RollbackVersion is seeded with the running client version on first use.
        if (!DB.HasKey("RollbackVersion"))
            DB.SetInt("RollbackVersion", GameEnviroment.Instance.clientVersionNumber);

        if (!DB.HasKey("GuideRewardLevel"))
            DB.SetInt("GuideRewardLevel", 0);

        // Read before the DB.SetInt further down overwrites it with CapsConfig.TotalStageCount, so
        // this holds the stage count from the previous run, or 160 if it was never stored.
        int localTotalStageCount = DB.GetInt("LocalTotalStageCount", 160);

        //Load Data
        loadLocalDataStep = 2;

        LocalUser.Current.StageAvailableCount = DB.GetInt("StageAvailableCount");
        LocalUser.Current.FinishedStageCount = DB.GetInt("FinishedStageCount");
        GlobalVars.TotalFailedCount = DB.GetInt("TotalFailedCount");

        loadLocalDataStep = 3;

        // Clamps the unlocked stage into 1..TotalStageCount, e.g. a stored 0 becomes 1, and 200
        // with 180 total stages becomes 180.
        if (LocalUser.Current.StageAvailableCount == 0)
            LocalUser.Current.StageAvailableCount = 1;
        if (LocalUser.Current.StageAvailableCount > CapsConfig.TotalStageCount)
            LocalUser.Current.StageAvailableCount = CapsConfig.TotalStageCount;

        loadLocalDataStep = 4;


        GlobalVars.LocalTotalStageCount = localTotalStageCount;
        // VersionUp marks a player who finished every stage of the previous stage count when the
        // current config has more, e.g. finished 160, previous total 160, current total 180 gives
        // true.
        if (LocalUser.Current.FinishedStageCount == localTotalStageCount && CapsConfig.TotalStageCount > localTotalStageCount)
        {
            GlobalVars.VersionUp = true;
        }

        // The current stage starts at the highest unlocked stage.
        LocalUser.Current.CurStageNum = LocalUser.Current.StageAvailableCount;
        PaymentManager.PurchaseInTotal = DB.GetFloat("PurchaseInTotal");
        PaymentManager.PurchaseCount = DB.GetInt("PurchaseCount");

        // Star and score arrays follow the current config: stage arrays use
        // CapsConfig.TotalStageCount, and riddle arrays use three entries per
        // RiddleManager.MAX_LEVEL.
        LocalUser.Current.StageStars = DB.GetIntArray("StageStars", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.RiddleStars = DB.GetIntArray("RiddleStars", 0, RiddleManager.MAX_LEVEL * 3);
        LocalUser.Current.RiddleScores = DB.GetIntArray("RiddleScores", 0, RiddleManager.MAX_LEVEL * 3);

        loadLocalDataStep = 5;
        // SumStars runs after both StageStars and RiddleStars are loaded.
        LocalUser.Current.SumStars();
        LocalUser.Current.StageScores = DB.GetIntArray("StageScores", 0, CapsConfig.TotalStageCount);
        LocalUser.Current.HasBuyGiftBags = DB.GetIntArray("HasBuyGiftBags", 0, 100);
        LocalUser.Current.HasBuyNewGiftBags = DB.GetIntArray("HasBuyNewGiftBags", 0, 100);

        loadLocalDataStep = 6;

        LocalUser.Current.NeedMoveHeadToNextStage = DB.GetInt("NeedMoveHeadToNextStage");

        LocalUser.Current.CurMissionProgress = DB.GetInt("CurMissionProgress");
        LocalUser.Current.StageFTUEFinished = DB.GetInt("StageFTUEFinished");

        LocalUser.Current.Reputation = DB.GetInt("Reputation");
        LocalUser.Current.Sentiment = DB.GetInt("Sentiment");
        LocalUser.Current.PetPoint = DB.GetInt("PetPoint");

        LocalUser.Current.DisplayName = DB.GetString("DisplayName");
        LocalUser.Current.LocalHead = DB.GetString("LocalHead", "1");
        // These tick values are read with GetLong from keys ending in "L".
        LocalUser.Current.LastWatchChallengeVideoTick = DB.GetLong("LastWatchChallengeVideoTickL", 0);
        LocalUser.Current.LastWatchGiftTick = DB.GetLong("LastWatchGiftTickL", 0);
        LocalUser.Current.LastWatchFreeCoinsVideoTick = DB.GetLong("LastWatchFreeCoinsVideoTickL", 0);
        LocalUser.Current.LastWatchHeartVideoTick = DB.GetLong("LastWatchHeartVideoTickL", 0);

        LocalUser.Current.RemoveADS = DB.GetInt("RemoveAD", 0);

        try
        {
            // A LocalHead without "http" is treated as a numeric id capped at 6, e.g. "9" becomes
            // "6" and "3" stays "3". If the conversion throws, the error is logged with "3:" and
            // the stored value is kept.
            if (!LocalUser.Current.LocalHead.Contains("http"))
            {
                LocalUser.Current.LocalHead = Math.Min(6, LocalUser.Current.LocalHead.ToInt()).ToString();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("3:" + e.ToString());
        }

        loadLocalDataStep = 7;

        LocalUser.Current.ChallengeTakePetCount = DB.GetInt("ChallengeTakePetCount");

        LocalUser.Current.SentimentChance = DB.GetInt("SentimentChance");

        LocalUser.Current.Coins = DB.GetInt("Coins");
        // A negative stored balance is reset to 0 both in memory and in DB.
        if (LocalUser.Current.Coins < 0)
        {
            LocalUser.Current.Coins = 0;
            DB.SetInt("Coins", 0);
        }

        LocalUser.Current.FreeItems = DB.GetString("FreeItems");

        LocalUser.Current.VipStartDay = DB.GetInt("VipStartDay");
        LocalUser.Current.VipRewardedDay = DB.GetInt("VipRewardedDay");
        LocalUser.Current.VipGetRewardDay = DB.GetInt("VipGetRewardDay");

        LocalUser.Current.DailyGetRewardDay = DB.GetInt("DailyGetRewardDay");
        LocalUser.Current.DailyRewardedDay = DB.GetInt("DailyRewardedDay");

        loadLocalDataStep = 8;

        // HardScore and PayScore both default to 15.0 when never stored.
        LocalUser.Current.HardScore = DB.GetFloat("HardScore", 15.0f);

        //AB test 读取
        if (GameEnviroment.Instance.ABTestIncreaseIAP)
        {
            LocalUser.Current.IAPTest_UseCoinsIn1_15 = DB.GetInt("IAPTest_UseCoinsIn1_15", 0);
            LocalUser.Current.IAPTest_UseCoinsIn16_30 = DB.GetInt("IAPTest_UseCoinsIn16_30", 0);
            LocalUser.Current.IAPTest_UseCoinsIn31_40 = DB.GetInt("IAPTest_UseCoinsIn31_40", 0);
            LocalUser.Current.IAPTest_FailedCount1_15 = DB.GetInt("IAPTest_FailedCount1_15", 0);
            LocalUser.Current.IAPTest_FailedCount16_30 = DB.GetInt("IAPTest_FailedCount16_30", 0);
            LocalUser.Current.IAPTest_StepChange = DB.GetInt("IAPTest_StepChange", 0);
            LocalUser.Current.IAPTest_HideAd = DB.GetInt("IAPTest_HideAd", 0) == 1;
        }
        LocalUser.Current.TotalStep = DB.GetInt("TotalStep", 0);

        LocalUser.Current.HardScoresCountArray = DB.GetIntArray(
            "HardScoresCountArray", 0, 25);
        // payScores
        LocalUser.Current.PayScore = DB.GetFloat("PayScore", 15.0f);
        LocalUser.Current.PayScoresCountArray = DB.GetIntArray(
            "PayScoresCountArray", 0, 25);

        LocalUser.Current.HasPassedChallenge = DB.GetIntArray("HasPassedChallenge", 0, 5);

        loadLocalDataStep = 9;

        // With challenges disabled the flag is forced to 0 in memory only. Otherwise it opens once
        // the unlocked stage reaches OpenChallengeStageNum and 1 is persisted, e.g. a threshold of
        // 20 and stage 20 opens it.
        if (!GameEnviroment.Instance.UseChallenge)
        {
            ChallengeManager.HasOpenChallenge = 0;
        }
        else
        {
            ChallengeManager.HasOpenChallenge = DB.GetInt("HasOpenChallenge");
            if (ChallengeManager.HasOpenChallenge == 0 && LocalUser.Current.StageAvailableCount >= CapsConfig.Instance.OpenChallengeStageNum)
            {
                ChallengeManager.HasOpenChallenge = 1;
                DB.SetInt("HasOpenChallenge", 1);
            }
        }

        loadLocalDataStep = 10;

        // Any positive MoreEffect enables shader effects; on a first run CheckFirstRun, which
        // LoadingRes calls after this method, decides the value again.
        GameEnviroment.Instance.UseShaderEffects = DB.GetInt("MoreEffect") > 0 ? true : false;

        // Load Challenge Reward Days Left
        ChallengeManager.CanGetChallengeRewardLevelToday = DB.GetIntArray("CanGetChallengeRewardLevelToday", 0, 5);

        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;


        loadLocalDataStep = 11;

        // Without a stored FinishedStageCount it is derived from the last stage with a positive
        // score, e.g. scores 500, 0, 300, 0 give index 2 and a count of 3, and all zeros give 0.
        // The increased NeedSaveUserInfo is persisted and read back a few lines below.
        if (!DB.HasKey("FinishedStageCount"))
        {
            LocalUser.Current.FinishedStageCount = Array.FindLastIndex(LocalUser.Current.StageScores, (score) => { return score > 0; }) + 1;
            DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);

            GlobalVars.NeedSaveUserInfo++;
            DB.SetInt("NeedSaveUserInfo", GlobalVars.NeedSaveUserInfo);
        }

        loadLocalDataStep = 12;

        GlobalVars.NeedPlayArearTip = DB.GetInt("NeedPlayArearTip");


        GlobalVars.UsePush = DB.GetInt("UsePush");
        GlobalVars.NeedSaveUserInfo = DB.GetInt("NeedSaveUserInfo");
        GlobalVars.HasComment = DB.GetInt("HasComment");

        GlobalVars.ABTest = DB.GetInt("ABTest");
        GlobalVars.UserCode = DB.GetInt("UserCode");

        LocalUser.Current.LastLoginToServerDay = DB.GetInt("LastLoginToServerDay", 0);

        LocalUser.Current.LastOpenChallengeUIDay = DB.GetInt("LastOpenChallengeUIDay", -1);

        LocalUser.Current.LastClickChallengeStartDay = DB.GetInt("LastClickChallengeStartDay", -1);

        GlobalVars.JoinChallengeDays = DB.GetInt("JoinChallengeDays");
        GlobalVars.JoinChallengeTimes = DB.GetInt("JoinChallengeTimes");

        // Stores the current stage count for the next run's comparison in the VersionUp check
        // above.
        DB.SetInt("LocalTotalStageCount", CapsConfig.TotalStageCount);

        GlobalVars.RefreshADInterval();

        // Whatever value is read or seeded, MaxHeartCount ends at 30 and is written back before
        // ReadHeart runs.
        if (DB.HasKey("MaxHeartCount"))
        {
            HeartManager.MaxHeartCount = DB.GetInt("MaxHeartCount");
        }
        else
        {
            HeartManager.MaxHeartCount = 5;
            DB.SetInt("MaxHeartCount", 5);
        }

        if (HeartManager.MaxHeartCount == 5)
        {
            HeartManager.MaxHeartCount = 30;
        }
        else
        {
            HeartManager.MaxHeartCount = 30;
        }

        DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);

        HeartManager.ReadHeart();
    }

    /// <summary>
    /// LoadingRes calls this hook with steps 1, 2, 4, 3, 5 and 6 in that order; the default does
    /// nothing.
    /// </summary>
    public virtual void OnLoadingSteps(int step) { }

    /// <summary>
    /// Each yield return 0 waits one frame so the bar can redraw between steps. FastEnter skips
    /// payment, cloud, social login, pets, rank and most feature managers along with their progress
    /// steps. The coroutine ends by switching to the login state and setting m_bLoadingFinished.
    /// </summary>
    IEnumerator LoadingRes(string id, string url)
    {
        SetLoadingProgress(0.0f);
        yield return 0;

        //load bludata
        string statistics = DB.GetString("GameStatistics");
        BaseSingleton.RunAsync(() =>
        {
            LocalUser.Current.InitStatisticsData(statistics);
        }, () =>
        {

        });

        HTTPUpdateDelegator.CheckInstance();
        // Turns on BestHTTP keep-alive by default for requests made after this point.
        HTTPManager.KeepAliveDefaultValue = true;
        SetLoadingProgress(1.0f);
        yield return 0;

        SetLoadingProgress(5.0f);
        yield return 0;

        // Unity reports systemMemorySize in megabytes, so devices under 600 MB get low-memory mode
        // and EffectLevel 0. That level later turns off shader effects in CheckFirstRun and skips
        // the login window.
        if (SystemInfo.systemMemorySize < 600)
        {
            GlobalVars.LowMemMode = true;

            if (GameEnviroment.Instance.EnableGA)
            {
            }

            TDGAMission.OnBegin("内存不足");
            TDGAMission.OnCompleted("内存不足");
        }

        Debug.Log("SystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize);
        if (SystemInfo.systemMemorySize < 600)
        {
            GameEnviroment.Instance.EffectLevel = 0;
            Debug.Log("GameEnviroment.Instance.EffectLevel = 0");
        }
        else
        {
            GameEnviroment.Instance.EffectLevel = 1;
            Debug.Log("GameEnviroment.Instance.EffectLevel = 1");
        }

        // init payment
        if (!GameEnviroment.Instance.FastEnter)
        {
            Initor.InitPayment();
            PaymentManager.GetInstance().Init();
        }

        SetLoadingProgress(7.0f);
        yield return 0;

        TDGAMission.OnBegin("Init_1");
        TDGAMission.OnCompleted("Init_1");

        SetLoadingProgress(15.0f);
        yield return 0;

        if (!GameEnviroment.Instance.FastEnter)
        {
            new CloudStore();
            new CloudLoginManager();
            new CloudSyncManager();
            new GiftBagManager();

            SetLoadingProgress(20.0f);
            yield return 0;
        }

        TDGAMission.OnBegin("Init_2");
        TDGAMission.OnCompleted("Init_2");

        Debug.Log("Cur client version = " + GameEnviroment.Instance.clientVersionNumber + " Last client version = " + DB.GetInt("LastClientVersion"));
        // On a client version change, e.g. stored 12 and running 13, LastClientVersion and
        // RollbackVersion become 12, ClientVersion becomes 13 and the downloaded config keys are
        // deleted. On a first install the stored 0 is replaced by the running version for
        // LastClientVersion.
        if (GameEnviroment.Instance.clientVersionNumber != DB.GetInt("ClientVersion"))
        {
            GlobalVars.LastClientVersionNumber = DB.GetInt("ClientVersion");

            if (GlobalVars.LastClientVersionNumber == 0)
                GlobalVars.LastClientVersionNumber = GameEnviroment.Instance.clientVersionNumber;

            DB.SetInt("LastClientVersion", GlobalVars.LastClientVersionNumber);

            DB.SetInt("RollbackVersion", DB.GetInt("ClientVersion"));
            DB.SetInt("ClientVersion", GameEnviroment.Instance.clientVersionNumber);

            DB.DeleteKey("DownloadedConfigVersion");
            DB.DeleteKey("DownloadedConfigContent");
            DB.DeleteKey("DownloadedNetResource");
        }
        else
            GlobalVars.LastClientVersionNumber = DB.GetInt("LastClientVersion");

        // try to get remote items
        if (!GameEnviroment.Instance.FastEnter)
            CloudLoginManager.Instance.LoadDownloadConfig();

        // CapsConfig must exist before LoadLocalData, which reads TotalStageCount and
        // Instance.OpenChallengeStageNum.
        new CapsConfig();

        CapsConfig.Instance.LoadOldGiftBag(null);
        CapsConfig.Instance.LoadItems();

        SetLoadingProgress(26.0f);
        yield return 0;

        try
        {
            // Errors in LoadLocalData are only logged, so loading continues with whatever fields
            // were set before the failure.
            LoadLocalData();
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }

        OnLoadingSteps(1);

        // Runs after EffectLevel is set above, because the first-run shader decision depends on
        // it.
        CheckFirstRun();

        // Read after CheckFirstRun, which seeds PlayTime with 0 on a first run.
        m_playTime = DB.GetFloat("PlayTime");

        RefreshAppLoginInfo();

        if (!GameEnviroment.Instance.FastEnter)
        {
            // init platform login param
            SocialLoginManager.Init();

            // init cloud custom sync mthods
            CloudSyncManager.Instance.InitCustomerSyncMethod();
        }

        SetLoadingProgress(30.0f);
        yield return 0;

        if (!GameEnviroment.Instance.FastEnter)
        {
            TryToLogin();

            SetLoadingProgress(40.0f);
            yield return 0;
        }

        OnLoadingSteps(2);


        TDGAMission.OnBegin("Init_4");
        TDGAMission.OnCompleted("Init_4");

        GlobalVars.InvokeStarterStep(StarterStep.GameInited);

        // The adapter comes from the virtual InitAdsAdapter; its remove-ads flag is on only for a
        // stored RemoveAD of 1.
        InitAdsAdapter();
        Debug.Log(string.Format("------------------{0}-------------------", GlobalVars.Ads.ToString()));
        GlobalVars.Ads.HasBuyRemoveAds = DB.GetInt("RemoveAD") == 1;

        SetLoadingProgress(48.0f);
        yield return 0;

        OnLoadingSteps(4);

        TDGAMission.OnBegin("Init_5");
        TDGAMission.OnCompleted("Init_5");

        if (!GameEnviroment.Instance.FastEnter)
        {
            {
                new RiddleManager();
                new ActivityManager();
                new LevelCommentManager();
                new ArchivementManager();
                new TreeManager();
                new TimeStageManager();
                new PiggyManager();
                new SubscribeManager();
                new FestivalManager();
                new ItemTimeLimitManager();
                new CollectionManager();
                new ChasingManager();
                new WinningStreak();
                new FtueManager();

                SetLoadingProgress(60.0f);
                yield return 0;
            }
        }

        {
            // Created regardless of FastEnter; DoFixedUpdate calls InGameNoticeManager directly,
            // and CameraEffectManager.Singleton is used for shader caching below.
            new InGameNoticeManager();

            new CameraEffectManager();
            new FilterWord();
        }

        TDGAMission.OnBegin("Init_6");
        TDGAMission.OnCompleted("Init_6");

        new GameUserItemManager();

        SetLoadingProgress(64.0f);
        yield return 0;

        TDGAMission.OnBegin("Init_7");
        TDGAMission.OnCompleted("Init_7");

        if (!GameEnviroment.Instance.FastEnter)
        {
            new PetManager();

            // init pet score array
            Initor.InitPetScoreColor();

            new RankManager();

            SetLoadingProgress(72.0f);
            yield return 0;
        }

        new MissionManager();
        OnLoadingSteps(3);

        SetLoadingProgress(80.0f);
        yield return 0;

        TDGAMission.OnBegin("Init_8");
        TDGAMission.OnCompleted("Init_8");

        SetLoadingProgress(82.0f);
        yield return 0;

        // Cache Shader Effects
        if (GameEnviroment.Instance.UseShaderEffects)
        {
            Debug.Log("Cache shader effects...");
            CameraEffectManager.Singleton.AddShpereEffect(10000, 10000);
            CameraEffectManager.Singleton.AddShockWavesEffect(10000, 10000);
        }

        OnLoadingSteps(5);

        TDGAMission.OnBegin("Init_9");
        TDGAMission.OnCompleted("Init_9");

        SetLoadingProgress(84.0f);
        yield return 0;

        CapsConfig.Instance.LoadBlockerDatas();

        SetLoadingProgress(90.0f);
        yield return 0;


        // Waits for CheckLoadingFinished, parsed statistics and, without FastEnter, three async
        // init flags. While waiting, progress rises by 2 whenever more than 0.05 s has passed: 92,
        // 94, 96, then stays at 96. Each pass yields until end of frame.
        int progress = 90;
        float lastCheckProgressTime = Time.realtimeSinceStartup;

        while (!CheckLoadingFinished() ||
            LocalUser.Current.GameStatistics == null ||
            !GameEnviroment.Instance.FastEnter && (!CloudStore.isInitFinished ||
            !ArchivementManager.isInitFinished ||
            !FilterWord.isInitFinished))
        {
            // Re-runs FTUE init on any pass where FtueManager reports a reload is needed.
            if (FtueManager.Instance != null
                && FtueManager.IsNeedReload())
            {
                FtueManager.Instance.InitFtue();
            }

            if(LocalUser.Current.GameStatistics == null)
            {
                Debug.Log("LocalUser.Current.GameStatistics == null");
            }

            Debug.Log("************** wait async loading ServerManager.isInitFinished = " + CloudStore.isInitFinished +
                " ArchivementManager.isInitFinished = " + ArchivementManager.isInitFinished +
                " FilterWord.isInitFinished = " + FilterWord.isInitFinished);
            if (Time.realtimeSinceStartup - lastCheckProgressTime > 0.05f)
            {
                if (progress < 96)
                {
                    progress += 2;
                }
                SetLoadingProgress(progress);
                lastCheckProgressTime = Time.realtimeSinceStartup;
            }
            yield return new WaitForEndOfFrame();
        }
        OnLoadingSteps(6);

        TDGAMission.OnBegin("Init_10");
        TDGAMission.OnCompleted("Init_10");

        // Statistics init and achievement refresh run only without FastEnter, the same condition
        // under which the loop waited for ArchivementManager.
        if (!GameEnviroment.Instance.FastEnter)
        {
            LocalUser.Current.GameStatistics.Init();
            ArchivementManager.Instance.RefreshArchivement();
        }

        SetLoadingProgress(98.0f);
        yield return 0;

        // Switches to the login state before the bar reaches 100.
        ChangeState((int)StateEnum.Login);
        SetLoadingProgress(100.0f);
        yield return 0;

        GlobalVars.CurAppFlow = TAppFlow.LoginScreen;

        // The login window is skipped on stage 1, when already socially logged in, on effect level
        // 0 or when the login UI is off; only that branch sets InitFinished here before entering
        // the game. Otherwise the login window shows, with map music if music is enabled.
        if (LocalUser.Current.StageAvailableCount == 1 || SocialLoginManager.Instance.HasLogined() ||
            GameEnviroment.Instance.EffectLevel == 0 || !GameEnviroment.Instance.useLoginUI)
        {
            GlobalVars.InitFinished = true;
            UILogin.EnterGame(null);
        }
        else
        {
            UILogin uiLogin = UIWindowManager.Singleton.GetUIWindow<UILogin>();
            uiLogin.ShowWindow();

            if (GlobalVars.UseMusic)
                AudioController.PlayMusic("MapMusic");
        }

        if (PetManager.Singleton != null)
        {
            PetManager.Singleton.InitStage2();
        }

        LoadServerLocalization();

        ResetCustomDimensions();

        // Set last, so DoFixedUpdate starts updating managers only after everything above has run.
        m_bLoadingFinished = true;
    }

    public static void ResetCustomDimensions()
    {
    }

    /// <summary>
    /// Default allows the loading wait loop to finish at once; subclasses can return false to hold
    /// it.
    /// </summary>
    public virtual bool CheckLoadingFinished()
    {
        return true;
    }

    /// <summary>
    /// Loads the scene asynchronously and calls the current state's OnLoadLevel once the load
    /// completes.
    /// </summary>
    public void LoadLevel(string levelName)
    {
        StartCoroutine(LoadLevelEnumerator(levelName));
    }

    public IEnumerator LoadLevelEnumerator(string levelName)
    {
        // Loading...
        yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName);

        Debug.Log("Loading complete");

        mCurGameState.OnLoadLevel();
    }

    /// <summary>
    /// In offline mode only CloudLoginManager's offline path runs. Otherwise nothing happens
    /// without network reachability; with it, the attempt count and start time are recorded, the
    /// device id is set before AutoLogin, and an existing social login is renewed. Exceptions are
    /// logged as warnings so loading continues.
    /// </summary>
    protected void TryToLogin()
    {
        try
        {
            if (GameEnviroment.Instance.OffLineMode)
            {
                CloudLoginManager.Instance.OffLineMode();
            }
            else
            {
                if (Application.internetReachability != NetworkReachability.NotReachable)
                {
                    GlobalVars.LoginTryCount += 1;
                    GlobalVars.LoginStartTime = Timer.GetSysTimeSinceStartUp();


                    if (GameEnviroment.Instance.EnableGA)
                    {
                    }

                    if (UIWindowManager.Singleton != null)
                    {
                        UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();
                    }

                    CloudLoginManager.SetupDeviceId();

                    CloudLoginManager.Instance.AutoLogin();

                    if (SocialLoginManager.Instance.HasLogined())
                    {
                        SocialLoginManager.Instance.Login(null);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't connect to Kii Cloud" + e.Message + "  " + e.StackTrace);
        }
    }

    /// <summary>
    /// A missing PlayTime key marks a first run: the start date is saved and shader effects turn on
    /// only for shader level 30 or higher with EffectLevel 1, e.g. level 35 on a 512 MB device
    /// stays off. Writing PlayTime keeps this block from running again. Music and SFX default to on
    /// when the Music key is missing.
    /// </summary>
    protected void CheckFirstRun()
    {
        try
        {
            if (!DB.HasKey("PlayTime"))
            {
                DB.SetString("StartDate", Convert.ToString(System.DateTime.Now));

                Debug.Log("Shader Level = " + SystemInfo.graphicsShaderLevel);
                int shaderLevel = SystemInfo.graphicsShaderLevel;
                if (shaderLevel >= 30 && GameEnviroment.Instance.EffectLevel == 1)
                {
                    Debug.Log("Open Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = true;
                    DB.SetInt("MoreEffect", 1);
                } 
                else
                {
                    Debug.Log("Close Shader Effects");
                    GameEnviroment.Instance.UseShaderEffects = false;
                    DB.SetInt("MoreEffect", 0);
                }

                DB.SetFloat("PlayTime", 0.0f);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        if (!DB.HasKey("Music"))
        {
            DB.SetInt("Music", 1);
            DB.SetInt("SFX", 1);

            GlobalVars.UseMusic = true;
            GlobalVars.UseSFX = true;
        }
        else
        {
            GlobalVars.UseMusic = DB.GetInt("Music") == 1;
            GlobalVars.UseSFX = DB.GetInt("SFX") == 1;
        }

        //开关音效和背景音乐
        SingletonMonoBehaviour<AudioController>.Instance.musicEnabled = GlobalVars.UseMusic;
        if (!DB.HasKey("UseLevelCommmet"))
        {
            GlobalVars.UseLevelCommmet = true;
        }
        else
        {
            // A missing key means comments are on; a stored value is off only when it is 0.
            GlobalVars.UseLevelCommmet = DB.GetInt("UseLevelCommmet") == 0 ? false : true;
        }
    }

    /// <summary>
    /// Returns the cached area when present. Otherwise it instantiates GameArea under
    /// GameAnchorObject[1] and an inactive BgDust under the game camera; only BgDust's
    /// instantiation result is null-checked.
    /// </summary>
    public GameObject LoadGameArea()
    {
        Debug.Log("Load game area");

        if (m_gameArea != null)
        {
            return m_gameArea;
        }

        GameObject goGameArea = GameObject.Instantiate(Resources.Load("StartObjects/GameArea")) as GameObject;
        goGameArea.transform.parent = UIWindowManager.Singleton.GameAnchorObject[1].transform;
        goGameArea.name = "GameArea";

        goGameArea.SetActive(true);
        goGameArea.transform.localPosition = Vector3.zero;
        goGameArea.transform.localScale = Vector3.one;
        m_gameArea = goGameArea;

        GameObject goBgPrefap = GameObject.Instantiate(Resources.Load("StartObjects/BgDust")) as GameObject;
        if (goBgPrefap != null)
        {
            goBgPrefap.transform.parent = GlobalVars.cameraGame.transform;
            goBgPrefap.name = "BgDust";
            goBgPrefap.SetActive(false);
            goBgPrefap.transform.localPosition = Vector3.zero;
            goBgPrefap.transform.localScale = Vector3.one;
        }

        Debug.Log("Load game area finished");

        return goGameArea;
    }

    /// <summary>
    /// Takes progress on a 0 to 100 scale. The head's x is the bar's x plus scale times width times
    /// the fraction, e.g. bar x -300, scale 1, width 600 and progress 40 give -60. Subclasses
    /// receive each value through OnProgressed.
    /// </summary>
    protected void SetLoadingProgress(float progress)
    {
        LoadingProgress = progress;
        m_loadingBar.fillAmount = progress / 100;
        if (m_loadingHead != null)
        {
            Vector3 vecPos = m_loadingBar.transform.localPosition;
            float newX = vecPos.x + m_loadingBar.transform.localScale.x * m_loadingBar.width * (progress / 100);
            UI_Extensions.LocalPositionX(m_loadingHead, newX);
        }

        OnProgressed(progress); //post update to developer
    }

    protected virtual void OnProgressed(float progress)
    { }
    /// <summary>
    /// Clears EveryDayFlag whenever the login day changes.
    /// </summary>
    protected override void OnLoginDayChange(int sapceDays)
    {
        DB.DeleteKey("EveryDayFlag");
    }

    protected override void OnTodayLogin()
    {
        // Counts days with a login, starting from 0 when the key is missing.
        DB.SetInt("OpenGameCount", DB.GetInt("OpenGameCount", 0) + 1);
    }

    protected override void OnContinuousLogin(bool interrupt)
    {
        if (ContinuousLoginCount == 3)
        {

        }
        else if (ContinuousLoginCount == 7)
        {

        }
    }

    public static string GetStreamingAssetsPath()
    {
        string base_path = "file://" + UnityEngine.Application.streamingAssetsPath;

        if (Application.platform == RuntimePlatform.Android)
            base_path = "jar:file://" + Application.dataPath + "!/assets";

        Debug.Log("**************base_path=" + base_path);
        return base_path;
    }

    protected void InitAnalytics()
    {
        Debug.Log("Init TD...");

        try
        {

        }
        catch (Exception ex)
        {
            Debug.LogError("InitAnalytics Ex:" + ex.ToString());
        }

        var deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
    }
    #region 和服务器上获取本地化有关
    /// <summary>
    /// Returns without change when CloudLoginManager.Instance is null. Otherwise a config string
    /// keyed by the current language, if present, is passed to Localization.Set as UTF-8 bytes.
    /// </summary>
    protected void LoadServerLocalization()
    {
        string loadStr;
        if (CloudLoginManager.Instance == null)
            return;
        bool isLoclizationExsist = CloudLoginManager.Instance.GetConfigString(Localization.language, out loadStr);
        if (isLoclizationExsist)
        {
            byte[] loadBytes = System.Text.Encoding.UTF8.GetBytes(loadStr);
            Localization.Set(Localization.language, loadBytes);
        }
    }
    #endregion

    /// <summary>
    /// The default is a LandeTroAdapter, which enables the TelviDor lifecycle calls in
    /// OnApplicationPause and OnApplicationQuit; an override that picks another adapter skips them.
    /// </summary>
    protected virtual void InitAdsAdapter()
    {
        GlobalVars.Ads = new LandeTroAdapter();
    }
}
