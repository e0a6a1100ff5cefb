/*
 * Runs the result screen shown when a stage ends, for both wins and losses. OnCreate caches child
 * widgets by name and wires the button handlers. OnShow then calls RefreshData, which decides
 * m_bWin and m_starCount and saves progress, statistics and analytics. After that, ShowInsertAd
 * and the board setup read those fields, and ShowVipScoreEffect starts the score and star
 * animations. The heart-loss animation and the collect-goal pop-ins on a loss run later, from
 * OnShowEffectPlayOver, when the BackBoard effect ends; they use heart widgets that OnShow picked.
 * The buttons lead to retry, the next stage, close, a remove-ads purchase and a rewarded video for
 * coins.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;


/// <summary>
/// Overrides the UIWindow lifecycle hooks. State set during one showing is kept in fields and read
/// by later callbacks of that same showing. This includes m_bWin, m_starCount, collectcount and the
/// heart widget references.
/// </summary>
public class UIRetry : UIWindow
{
    private UILabel m_currentScore;
    private UILabel m_currentScoreShadow;
    /// <summary>
    /// Label for the best score. In normal mode it shows the saved score when one exists, and the
    /// current score otherwise. It is filled in OnShow and again after the subscriber score
    /// animation.
    /// </summary>
    private UILabel m_maxScroe;
    /// <summary>
    /// Label and effect transform for the subscriber score animation. ShowVipScoreEffect hides both
    /// at the start of each showing.
    /// </summary>
    private UILabel m_vipScore;
    private Transform vipScoreEffect;

    /// <summary>
    /// Three slots each, indexed by star position 0 to 2. OnCreate fills them from children whose
    /// names end in 1 to 3.
    /// </summary>
    private UISprite[] m_starsSprites = new UISprite[3];
    private UISprite[] m_horns = new UISprite[3];
    private ParticleSystem[] m_starParticles = new ParticleSystem[3];
    /// <summary>
    /// Set by RefreshData. It is true only when the stage finished with no fail reason. Everything
    /// after RefreshData in OnShow, and the later effect callbacks, branch on it.
    /// </summary>
    private bool m_bWin = false;
    /// <summary>
    /// Stars earned in this play, from 0 to 3, and 0 on a loss. ShowEffect and ShowStarEffect read
    /// it to decide which stars appear.
    /// </summary>
    private int m_starCount = 0;

    private UILabel m_levelLabel;

    private UIButton m_retryBtn;
    private ShowSimpleUIEffect m_stageInfoEffect;
    private Transform m_winBoard;
    private Transform m_failedBoard;
    private Transform m_hardfailed;
    private Transform m_normalfailed;

    /// <summary>
    /// The heart widgets are reassigned in every OnShow from either the hard or the normal fail
    /// variant. OnShowEffectPlayOver then animates whichever set was chosen.
    /// </summary>
    private Animation m_heartBreakAni;
    private UISprite m_heartFullSprite;
    private TweenPosition m_heartReduceSpriteTweener;

    private UIShaker m_shaker;
    private Transform m_starFlashTrans;

    /// <summary>
    /// Optional bottom panel chosen by SetUpBottomUI. It is shown at the end of OnShow and hidden
    /// in OnHide; null means no panel.
    /// </summary>
    private UIWindow m_popBottom;
    private UILabel m_endInformation;
    
    /// <summary>
    /// Four collect-goal widgets. Slot 0 comes from the layout and slots 1 to 3 are clones made in
    /// OnCreate.
    /// </summary>
    private Transform[] m_collectTargets = new Transform[4];
    /// <summary>
    /// Set through SetShowReduceHeart before the window shows. On a loss it makes the board show
    /// the full heart first. The break and fly-away animation then plays when the backboard effect
    /// ends.
    /// </summary>
    private bool m_bShowReduceHeart = false;
    private int m_likeTheStage = 0;

    /// <summary>
    /// Result screens seen since an interstitial was last actually shown. ShowInsertAd compares it
    /// with the step threshold.
    /// </summary>
    private int m_showCount = 0;
    private UISprite m_titleImg;
    private UISprite m_riddleBottom;
    private UISprite m_riddleTitle;
    private UISprite spriteActivityEnergy;
    private UISprite[] spriteEnergys = new UISprite[3];
    private UISprite[] spriteEnergysFG = new UISprite[3];
    private ParticleSystem[] activityStarParticles = new ParticleSystem[3];
    private UISprite[] activityStarsSprites = new UISprite[3];
    private Transform christmasEnergy;
    private Transform activityStarsPanel;
    private Transform activityStarsBoard;
    /// <summary>
    /// Remove-ads offer button. It is hidden at the start of OnShow and shown only after an
    /// interstitial appears.
    /// </summary>
    private UIButton m_removeAdsBtn;
    /// <summary>
    /// Board holding the rewarded-video coin button. It is visible only while a rewarded ad is
    /// available.
    /// </summary>
    private Transform m_adsCoinsBoard;
    private Transform m_newGuyTrans;
    /// <summary>
    /// Bonus added to the rewarded-video coin payout. It is reset to 0 in every ShowInsertAd and
    /// set to 5 on a win when the NewGuy widget exists.
    /// </summary>
    private int m_extraCoins = 0;
    /// <summary>
    /// Extra upward offset for the heart fly-away target. OnShow sets it to 60 on hard stages and
    /// 50 otherwise.
    /// </summary>
    private float m_reduceMoveOffset;
    /// <summary>
    /// Holds the delay of the last star timeline step scheduled by ShowStarEffect.
    /// </summary>
    private float m_starPlayDruation;

    private int m_lastShowInsertAdStage = 0;
    /// <summary>
    /// Number of collect goals with a nonzero target, counted in OnShow on a loss.
    /// OnShowEffectPlayOver animates that many slots, starting from slot 0.
    /// </summary>
    private int collectcount = 0;
    /// <summary>
    /// True once an interstitial has been shown during the current showing. OnShow resets it. When
    /// it is set, the close button skips its own interstitial. It also decides whether the
    /// remove-ads button appears.
    /// </summary>
    private bool m_hasShowInsert = false;
    /// <summary>
    /// Ad placement ids, resolved once in OnCreate. levelEnd is used for interstitials and the ad
    /// threshold settings; videoId is used for the rewarded coin video.
    /// </summary>
    private string levelEnd = string.Empty;
    private string videoId = string.Empty;

    /// <summary>
    /// Caches child widgets by name, wires every button handler, clones the collect-goal slots and
    /// resolves the ad placement ids. OnShow and the later callbacks rely on the references stored
    /// here.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();
        m_currentScore = GetChildComponent<UILabel>("CurrentScoreValue");
        m_currentScoreShadow = GetChildComponent<UILabel>("CurrentScoreShadow");
        m_maxScroe = GetChildComponent<UILabel>("MaxScoreValue");
        m_vipScore = GetChildComponent<UILabel>("VipScoreValue");
        m_levelLabel = GetChildComponent<UILabel>("LevelBoardText");

        m_winBoard = UIToolkits.FindChild(mUIObject.transform, "WinBoard");
        m_failedBoard = UIToolkits.FindChild(mUIObject.transform, "FailedBoard");
        // Hard and Normal are the two variants inside the fail board. OnShow activates one of them
        // and takes the heart widgets from it.
        m_hardfailed = UIToolkits.FindComponent<Transform>(m_failedBoard, "Hard");
        m_normalfailed = UIToolkits.FindComponent<Transform>(m_failedBoard, "Normal");



        m_titleImg = GetChildComponent<UISprite>("Title");
        m_riddleBottom = GetChildComponent<UISprite>("RiddleBottom");
        m_riddleTitle = GetChildComponent<UISprite>("RiddleTitle");

        m_endInformation = GetChildComponent<UILabel>("EndInfomation");

        m_retryBtn = GetChildComponent<UIButton>("RetryBtn");

        // The shaker and the show effect both come from the BackBoard child. OnShowEffectPlayOver
        // reacts only to the effect named BackBoard.
        m_shaker = GetChildComponent<UIShaker>("BackBoard");

        m_starFlashTrans = GetChildComponent<Transform>("StarFlash");

        m_stageInfoEffect = GetChildComponent<ShowSimpleUIEffect>("BackBoard");

        m_removeAdsBtn = GetChildComponent<UIButton>("RemoveAdsBtn");
        vipScoreEffect = GetChildComponent<Transform>("VipScoreEffect");

        m_adsCoinsBoard = GetChildComponent<Transform>("AdsGoldBoard");
        m_newGuyTrans = GetChildComponent<Transform>("NewGuy");

        // Remove-ads purchase. The callback given to Pay sets the global purchase flag and hides
        // the button. ShowInsertAd reads that flag to decide whether interstitials are counted at
        // all.
        AddChildComponentMouseClick("RemoveAdsBtn", () =>
        {
            PaymentManager.GetInstance().Pay((int)PayIndex.RemoveAds, () =>
            {
                GlobalVars.Ads.HasBuyRemoveAds = true;
                m_removeAdsBtn.gameObject.SetActive(false);
            }, PaymentManager.PurchaseMethod.None);
        });

        // Close button. It reports festival results, resets fail counters, closes the popup, and
        // may show a closing interstitial.
        AddChildComponentMouseClick("CloseBtn", () =>
        {
            // In festival mode a loss is reported to the festival manager before the festival map
            // opens; a win goes straight to the map.
            if (FestivalManager.Instance.isFestivalMode)
            {
                if(!m_bWin)
                {
                    FestivalManager.Instance.LevelFail();
                }
                FestivalManager.Instance.ShowFestivalMap();
            }
            // Clears the head-move flag only in the state right after the first stage was
            // unlocked, which is when two stages are available.
            if (LocalUser.Current.NeedMoveHeadToNextStage == 1
                && LocalUser.Current.StageAvailableCount == 2)
            {
                //startUI为了解决第一关老用户没有玩完的bug
                LocalUser.Current.NeedMoveHeadToNextStage = 0;
            }

            // Closing resets the fail counters kept by UIGameEnd and SubscribeManager.
            UIGameEnd.m_failedCount = 0;

            SubscribeManager.Instance.StageFailNumber = 0;

            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            // Tries a closing interstitial only if ShowInsertAd did not already show one this
            // time. A successful show also reveals the remove-ads button and restarts the
            // m_showCount cycle from 0.
            if (!m_hasShowInsert)
            {
                if (GlobalVars.Ads.ShowInsertAD(false, levelEnd))
                {
                    GlobalVars.Ads.HasPopAdsInGameMode = true;
                    UIToolkits.SetActive(m_removeAdsBtn, true);
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        AnalyticsEvent.Custom("Ads:ShowGameAD in RetryUI");
                    }
                    m_showCount = 0;
                }
            }
        });

        // Three buttons share the retry handler. ActivityQuitBtn takes the place of RetryBtn1 on
        // the fail board in festival mode.
        AddChildComponentMouseClick("RetryBtn", OnRetryClicked);

        AddChildComponentMouseClick("RetryBtn1", OnRetryClicked);

        AddChildComponentMouseClick("ActivityQuitBtn", OnRetryClicked);

        AddChildComponentMouseClick("NextLevelBtn", OnNextLevelClicked);
        AddChildComponentMouseClick("NextLevelBtnActivity", OnNextLevelClicked);

        // Children are named Star1 to Star3, StarEffect1 to StarEffect3 and Horn1 to Horn3. The
        // particles are stopped so nothing plays until ShowStarEffect starts them.
        for (int i = 0; i < 3;i++ )
        {
            m_starsSprites[i] = GetChildComponent<UISprite>("Star" + (i + 1));
            m_starParticles[i] = GetChildComponent<ParticleSystem>("StarEffect" + (i + 1));
            m_starParticles[i].Stop();
            m_horns[i] = GetChildComponent<UISprite>("Horn" + (i + 1));
        }

        // The layout holds a single CollectItem. It is hidden and used as the template for the
        // other three slots.
        m_collectTargets[0] = GetChildComponent<Transform>("CollectItem");
        m_collectTargets[0].gameObject.SetActive(false);
        for (int i = 1; i < m_collectTargets.Length; i++)
        {
            // Each clone copies the template's parent, local scale and position. On a loss, OnShow
            // later spreads the slots horizontally according to how many goals are active.
            m_collectTargets[i] = GameObject.Instantiate(m_collectTargets[0]);
            m_collectTargets[i].parent = m_collectTargets[0].parent;
            m_collectTargets[i].localScale = m_collectTargets[0].localScale;
            m_collectTargets[i].localPosition = m_collectTargets[0].localPosition;
            m_collectTargets[i].gameObject.SetActive(false);
        }

        // Creates the gift guide window here. SetUpBottomUI, the click handlers and RefreshData
        // look it up later through GetUIWindow.
        UIWindowManager.Singleton.CreateWindow<UIGiftGuide>();

        spriteActivityEnergy = GetChildComponent<UISprite>("ActivityEnergySprite");
        christmasEnergy = GetChildComponent<Transform>("ChristmasEnergy");
        // SpriteEnergyN is a candy icon and SpriteLostN is its overlay. On a festival loss, OnShow
        // sets both from the activity energy.
        for(int i = 0; i < spriteEnergys.Length; i++)
        {
            spriteEnergys[i] = GetChildComponent<UISprite>("SpriteEnergy" + (i + 1));
            spriteEnergysFG[i] = GetChildComponent<UISprite>("SpriteLost" + (i + 1));
        }
        activityStarsPanel = GetChildComponent<Transform>("ActivityStarPanel");
        activityStarsBoard = GetChildComponent<Transform>("ActivityStarBoard");
        for (int i = 0; i < 3; i++)
        {
            activityStarsSprites[i] = GetChildComponent<UISprite>("ActivityStar" + (i + 1));
            activityStarParticles[i] = GetChildComponent<ParticleSystem>("ActivityStarEffect" + (i + 1));
            if (activityStarParticles[i] != null)
            {
                activityStarParticles[i].Stop();
            }
        }

        // Both placement ids are read once and reused for every showing of this window.
        levelEnd = GameEnviroment.Instance.GetAdsId(PlacementID.levelEnd);
        videoId = GameEnviroment.Instance.GetAdsId(PlacementID.LevelTo);
        // The payout is computed when the button is clicked, so it includes the m_extraCoins set
        // by the latest ShowInsertAd. For example, AdsCoins 20 plus a win bonus of 5 grants 25
        // coins. The HUD coin item is shown before the ad and hidden again inside the reward
        // callback.
        AddButtonClick("AdsGoldBtn", () =>
        {
            int gold = GameEnviroment.Instance.AdsCoins + m_extraCoins;
            HudManager.Instance.SetShowItem(true, true, false, false, false, false, false, false);
            HudManager.Instance.UpdateItems(true);
            GlobalVars.ResourceSource = "WatchVideo";
            GlobalVars.Ads.ShowGiftAd(
                () =>
                {
                    AnalyticsEvent.Custom("Ads:GetCoinsFromUIRetry");
                    PaymentManager.GetInstance().AddCoins(gold, true);
                    HudManager.Instance.PlayFlyEffect(HudFlyEffect.Gold, GetChildComponent<Transform>("AdsGoldBtn"), 10);
                    HudManager.Instance.HideAllItem(false);
                }, 
                videoId
            );
        });
    }

    /// <summary>
    /// Stops any star particles still running, since ShowStarEffect's delayed callbacks may have
    /// started them. It then hides the bottom panel and the UIMask window.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();

        for (int i = 0; i < 3; i++)
        {
            if (m_starParticles[i] != null)
                m_starParticles[i].Stop();
        }

        if (m_popBottom != null) m_popBottom.HideWindow(true);
        UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
    }

    /// <summary>
    /// Must be called before OnShow for the heart loss to appear. In the non-festival path the flag
    /// is cleared only once the break animation starts.
    /// </summary>
    public void SetShowReduceHeart()
    {
        m_bShowReduceHeart = true;
    }

    public void RefreshFriendsRank()
    {
        if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            UIRankBottom window = m_popBottom as UIRankBottom;
            if (window != null)
            {
            }

        }
    }

    /// <summary>
    /// Reactivates the root object and puts the stars straight into their end state, with no timed
    /// particles, shakes or sounds. Earned stars get full scale and alpha; the others are disabled.
    /// It uses the m_starCount from the last RefreshData. Festival mode uses the activity star
    /// panel instead of StarPanel.
    /// </summary>
    public void ShowEffect()
    {
        mUIObject.gameObject.SetActive(true);

        if (FestivalManager.Instance.isFestivalMode)
        {
            UIToolkits.SetActive(activityStarsPanel, true);
            this.GetChildComponent<Transform>("StarPanel").gameObject.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                activityStarsSprites[i].transform.localScale = Vector3.one;
                if (i < m_starCount)
                {
                    activityStarsSprites[i].enabled = true;
                    activityStarsSprites[i].alpha = 1.0f;
                }
                else
                {
                    activityStarsSprites[i].enabled = false;
                }
            }
        }
        else
        {
            UIToolkits.SetActive(activityStarsPanel, false);
            this.GetChildComponent<Transform>("StarPanel").gameObject.SetActive(true);
            for (int i = 0; i < 3; i++)
            {
                m_starsSprites[i].transform.localScale = Vector3.one;
                if (i < m_starCount)
                {
                    m_starsSprites[i].enabled = true;
                    m_starsSprites[i].alpha = 1.0f;
                }
                else
                {
                    m_starsSprites[i].enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Only deactivates the root object; it is the counterpart of ShowEffect.
    /// </summary>
    public void HideEffect()
    {
        mUIObject.gameObject.SetActive(false);
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();

        try
        {

        }
        catch (Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }

    /// <summary>
    /// Runs for each finished show effect, but does work only for the BackBoard effect on a loss.
    /// It first plays the heart-loss animation if one was requested, then a staggered pop-in for
    /// each counted collect goal.
    /// </summary>
    public override void OnShowEffectPlayOver(string effectName)
    {
        base.OnShowEffectPlayOver(effectName);
        if (effectName == "BackBoard" && !m_bWin)
        {
            if (m_bShowReduceHeart)
            {
                // Festival losses hide both heart objects, so no heart is shown.
                if (FestivalManager.Instance.isFestivalMode)
                {
                    m_heartFullSprite.gameObject.SetActive(false);
                    m_heartBreakAni.gameObject.SetActive(false);
                }
                else
                {
                    m_heartFullSprite.gameObject.SetActive(false);
                    m_heartBreakAni.gameObject.SetActive(true);
                    m_heartBreakAni.Play();
                    // The flight starts from the HUD heart button's screen position, converted to
                    // coordinates centred on the screen. With Width 720, Height 1280, startPos
                    // (100, 50) and the hard-stage offset 60, the target is (100-360, 50+640+60,
                    // 0) = (-260, 750, 0).
                    Vector2 startPos = UIToolkits.GetUIObjectScreenPos(HudManager.Instance.GetHudTransform("HeartBtn"), CurCamera);
                    if (m_heartReduceSpriteTweener != null)
                    {
                        m_heartReduceSpriteTweener.gameObject.SetActive(true);
                        m_heartReduceSpriteTweener.to = new Vector3(startPos.x - BaseApplication.BaseSingleton.Width / 2, startPos.y + BaseApplication.BaseSingleton.Height / 2 + m_reduceMoveOffset, 0);
                        // The position, alpha and scale tweens on the same object are each rewound
                        // before playing, so every showing starts them from the beginning.
                        m_heartReduceSpriteTweener.ResetToBeginning();
                        m_heartReduceSpriteTweener.PlayForward();
                        m_heartReduceSpriteTweener.GetComponent<TweenAlpha>().ResetToBeginning();
                        m_heartReduceSpriteTweener.GetComponent<TweenAlpha>().PlayForward();
                        m_heartReduceSpriteTweener.GetComponent<TweenScale>().ResetToBeginning();
                        m_heartReduceSpriteTweener.GetComponent<TweenScale>().PlayForward();
                    }
                    // After 0.7 seconds the HUD stops showing the fake heart that OnShow turned
                    // on, which matches the heart leaving the board.
                    Timer.AddDelayFunc(0.7f, () =>
                    {
                        HudManager.Instance.ShowFakeHeart(false);
                    });
                    m_bShowReduceHeart = false;
                }
            }

            // index copies i so that each callback refers to its own slot rather than the value i
            // has after the loop.
            for (int i = 0; i < collectcount; i++)
            {
                int index = i;
                FlyEffectManager.Singleton.AddTweenerAnim("UICollectTarget", m_collectTargets[i], () =>
                {
                    m_collectTargets[index].gameObject.SetActive(true);
                    // The fail marker appears when the goal was missed or nothing was collected.
                    // For example, 5 of 8 shows the marker and 8 of 8 does not.
                    if (GameLogic.Singleton.PlayingStageData.CollectCount[index] < GlobalVars.CurStageData.CollectCount[index]
                    || GameLogic.Singleton.PlayingStageData.CollectCount[index] == 0)
                    {
                        UILabel collectFailLabel = UIToolkits.FindComponent<UILabel>(m_collectTargets[index], "CollectDrawer");
                        FlyEffectManager.Singleton.AddTweenerAnim("UICollectTargetFaile", collectFailLabel.transform, () =>
                        {
                            collectFailLabel.gameObject.SetActive(true);
                        });
                    }
                });
            }
        }
    }

    /// <summary>
    /// Chooses the optional bottom panel. During a Halloween festival it is the Halloween progress
    /// window. Otherwise it is the gift guide, but only within the first 12 finished stages, on
    /// stage 12 or lower, with OpenGiftGuide on, and never in a riddle flow. The online and offline
    /// branches pick the gift guide under the same conditions.
    /// </summary>
    private void SetUpBottomUI()
    {
        if (FestivalManager.Instance.isFestivalMode && FestivalManager.Instance.CurrentType == FestivalType.Halloween)
        {
            m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIHalloweenProgress>();
        }
        else if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.OffLine)
        {
            if (GlobalVars.CurAppFlow != TAppFlow.RiddleScreen
                && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                if (LocalUser.Current.FinishedStageCount <= 12 
                    && GameEnviroment.Instance.OpenGiftGuide
                    && GameEnviroment.Instance.OpenGiftGuide
                    && GlobalVars.CurStageNum <= 12)
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                }
                else
                {
                }
            }
            else
            {
                m_popBottom = null;
            }
        }
        else
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen
                || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                return;
            }

            if (LocalUser.Current.FinishedStageCount <= 12)
            {
                if (GameEnviroment.Instance.OpenGiftGuide
                && GlobalVars.CurStageNum <= 12)
                {
                    m_popBottom = UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>();
                }
                else
                {
                    m_popBottom = null;
                }
            }
            else
            {
                m_popBottom = null;
            }
        }
    }

    /// <summary>
    /// Decides whether this result screen shows an interstitial, then sets the remove-ads button,
    /// the rewarded coin board and the win bonus. It runs after RefreshData because it reads
    /// m_bWin.
    /// </summary>
    void ShowInsertAd()
    {
        bool isRemove = false;
        m_extraCoins = 0;
        // isRemove is true when the remove-ads purchase has not been made. Only those players
        // count toward interstitials; for the others the counter never moves.
        isRemove = !GlobalVars.Ads.HasBuyRemoveAds;
        //艾满达的插屏广告Interstitial
        int showStep = 3;
        if (isRemove)
        {

            m_showCount++;
            bool force = true;
            // The step threshold depends on progress. More than 80 unlocked stages uses AdLevel80
            // (default 1); 40 or fewer uses AdLevel0 (default 4); anything between uses AdLevel40
            // (default 3). The values come from server flags, or from the levelEnd ad settings
            // when OpenUpltvCloud is on.
            if (!GameEnviroment.Instance.OpenUpltvCloud)
            {
                showStep = LocalUser.Current.StageAvailableCount > 80 ?
                ServerFlag.Instance.GetIntFlag("AdLevel80", 1) :
                LocalUser.Current.StageAvailableCount <= 40 ?
                ServerFlag.Instance.GetIntFlag("AdLevel0", 4) :
                ServerFlag.Instance.GetIntFlag("AdLevel40", 3);
            }
            else
            {
                if (LocalUser.Current.StageAvailableCount > 80)
                {
                    showStep = GlobalVars.Ads.GetAdData<int>(levelEnd, 1, "AdLevel80");
                }
                else
                {
                    showStep = LocalUser.Current.StageAvailableCount <= 40 ?
                        GlobalVars.Ads.GetAdData<int>(levelEnd, 4, "AdLevel0") :
                        GlobalVars.Ads.GetAdData<int>(levelEnd, 3, "AdLevel40");
                }

            }
            // The interstitial request below is always made with force false.
            force = false;
            // A threshold of 0 means riddle and festival results request an interstitial every
            // time, because m_showCount is at least 1 at this point.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                showStep = 0;
            }
            if (FestivalManager.Instance.isFestivalMode)
            {
                showStep = 0;
            }

            // With a threshold of 3, the counter reaches 3 on the third result and an ad is
            // requested. If ShowInsertAD returns false, the counter keeps rising and every
            // following result tries again. TestAD skips the count entirely.
            if (m_showCount >= showStep || GameEnviroment.Instance.TestAD)
            {
                if (GlobalVars.Ads.ShowInsertAD(force, levelEnd))
                {
                    m_showCount = 0;
                    m_hasShowInsert = true;
                    GlobalVars.Ads.HasPopAdsInGameMode = true;
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        AnalyticsEvent.Custom("Ads:ShowGameAD in RetryUI");
                    }
                }
            }
        }

        // The remove-ads offer appears only after an interstitial was shown during this showing;
        // the close button can also reveal it.
        UIToolkits.SetActive(m_removeAdsBtn, m_hasShowInsert);
        // The coin video board follows the rewarded ad's availability at this moment.
        if (GlobalVars.Ads.IsGiftAdAvailable(videoId))
        {
            m_adsCoinsBoard.gameObject.SetActive(true);
        }
        else
        {
            m_adsCoinsBoard.gameObject.SetActive(false);
        }

        // On a win, the NewGuy badge adds 5 coins to the video payout and its extend label is kept
        // hidden.
        if (m_bWin && m_newGuyTrans != null)
        {
            m_newGuyTrans.gameObject.SetActive(true);
            m_extraCoins = 5;
            UIToolkits.FindComponent<UILabel>(m_newGuyTrans, "extend").gameObject.SetActive(false);
        }
        else if (m_newGuyTrans != null)
        {
            m_newGuyTrans.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds the whole result screen, and the order matters. SetUpBottomUI runs first. RefreshData
    /// then records the outcome and sets m_bWin and m_starCount. ShowInsertAd and all the board
    /// setup that branch on m_bWin come next. ShowVipScoreEffect then starts the score and star
    /// animations. The bottom panel is shown last.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        // Hidden at the start; ShowInsertAd turns it on again if an interstitial appears.
        UIToolkits.SetActive(m_removeAdsBtn, false);

        SetUpBottomUI();

        ActivieButtons();

        #region . 数据统计 .
        // A failure inside RefreshData is logged with the stage number and does not stop the
        // screen from opening.
        try
        {
            RefreshData();
        }
        catch (Exception ex)
        {
            Debug.LogError("Refresh Data in stage" + GlobalVars.CurStageNum + "ex :" + ex.ToString());
        }
        #endregion
        bool isRemove = false;
        if (GameEnviroment.Instance.ABTestIncreaseIAP)
        {
            isRemove = LocalUser.Current.IAPTest_HideAd;
        }
        // A non-null entry from CapsConfig marks a hard stage. Outside riddle mode it selects the
        // hard fail board, the hard star board and the difficult title sprite.
        HardStage hardStage = CapsConfig.GetHardStage(GlobalVars.CurStageNum);
        m_hasShowInsert = false;
        ShowInsertAd();

        Transform m_normalStarBoard = GetChildComponent<Transform>("StarBoard");
        Transform m_hardStarBoard = GetChildComponent<Transform>("StarBoard1");
        //显示难关的UI
        if (hardStage != null
            && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
        {
            // The heart widgets come from whichever fail variant is active. The loss branch below
            // and OnShowEffectPlayOver both use these references, so they must be set before
            // either runs.
            m_heartBreakAni = UIToolkits.FindComponent<Animation>(m_hardfailed, "Heart");
            m_heartFullSprite = UIToolkits.FindComponent<UISprite>(m_hardfailed, "HeartFullSprite");
            m_heartReduceSpriteTweener = UIToolkits.FindComponent<TweenPosition>(m_hardfailed, "HeartReduceSprite");

            m_hardfailed.gameObject.SetActive(true);
            m_normalfailed.gameObject.SetActive(false);
            m_reduceMoveOffset = 60;


            if (m_normalStarBoard != null)
            {
                m_normalStarBoard.gameObject.SetActive(false);
            }
            if (m_hardStarBoard != null)
            {
                m_hardStarBoard.gameObject.SetActive(true);
            }

            m_titleImg.spriteName = "title-difficult";
            m_riddleBottom.gameObject.SetActive(false);
            m_riddleTitle.gameObject.SetActive(false);
            m_titleImg.gameObject.SetActive(true);
        }
        else
        {
            m_heartBreakAni = UIToolkits.FindComponent<Animation>(m_normalfailed, "Heart");
            m_heartFullSprite = UIToolkits.FindComponent<UISprite>(m_normalfailed, "HeartFullSprite");
            m_heartReduceSpriteTweener = UIToolkits.FindComponent<TweenPosition>(m_normalfailed, "HeartReduceSprite");

            m_hardfailed.gameObject.SetActive(false);
            m_normalfailed.gameObject.SetActive(true);
            m_reduceMoveOffset = 50;

            if (m_normalStarBoard != null)
            {
                m_normalStarBoard.gameObject.SetActive(true);
            }
            if (m_hardStarBoard != null)
            {
                m_hardStarBoard.gameObject.SetActive(false);
            }
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                m_riddleBottom.gameObject.SetActive(true);
                m_riddleTitle.gameObject.SetActive(true);
                m_titleImg.gameObject.SetActive(false);
            }
            else
            {
                m_titleImg.spriteName = "BoardTitleLevel";
                m_riddleTitle.gameObject.SetActive(false);
                m_riddleBottom.gameObject.SetActive(false);
                m_titleImg.gameObject.SetActive(true);
            }
        }

        // The rating prompt is returned to its unanswered state on every showing.
        this.GetChildComponent<TweenAlpha>("LikeImg").gameObject.SetActive(false);
        this.GetChildComponent<TweenAlpha>("UnLikeImg").gameObject.SetActive(false);
        this.GetChildComponent<UILabel>("MessageLabel").text = Localization.Get("RateMsg3");

        this.GetChildComponent<UIButton>("LikeBtn").gameObject.SetActive(true);
        this.GetChildComponent<UIButton>("UnLikeBtn").gameObject.SetActive(true);
        // The flying heart stays hidden until OnShowEffectPlayOver plays it.
        m_heartReduceSpriteTweener.gameObject.SetActive(false);
        m_starFlashTrans.gameObject.SetActive(false);


        // The current score is written directly here. For subscribers, ShowVipScoreEffect replaces
        // it with an animated count.
        m_currentScore.text = GameLogic.Singleton.GetProgress().ToString();
        m_currentScoreShadow.text = m_currentScore.text;
        int progress = GameLogic.Singleton.GetProgress();
        // Normal mode shows the saved score for this stage (array index is stage minus 1) when it
        // is above 0. Other modes and unscored stages show the current score.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1] > 0)
        {
            progress = LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1];
        }
        m_maxScroe.text = progress.ToString();

        ShowVipScoreEffect();

        for (int i = 0; i < 3; i++)
        {
            if (m_horns[i] != null)
            {
                m_horns[i].gameObject.SetActive(true);
            }

        }

        // Records the highest normal stage reached for first-time guidance, both in the DB and in
        // memory.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && LocalUser.Current.StageFTUEFinished < GlobalVars.CurStageNum)
        {
            DB.SetInt("StageFTUEFinished", GlobalVars.CurStageNum);
            LocalUser.Current.StageFTUEFinished = GlobalVars.CurStageNum;
        }

        Transform m_rateBoard = this.GetChildComponent<Transform>("RateBoard");
        if (m_rateBoard != null)
        {
            m_rateBoard.gameObject.SetActive(false);
        }
        if (m_bWin)
        {
            // RefreshData has already run, so StageAvailableCount here is the value after any
            // unlock. The fast-pass score requires stage 12 and TotalStep/12 under 12, which means
            // TotalStep below 144.
            if (GlobalVars.CurStageNum == 12
                && GlobalVars.CurStageNum == LocalUser.Current.StageAvailableCount
                && (LocalUser.Current.TotalStep / 12.0f) < 12)
            {
                LocalUser.Current.ChangeHardScore(HardScores.FastPassLevel);
            }
            #region 更新本地信息
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                // Normal stages show the stage number between fixed prefix and suffix characters,
                // written in Chinese numerals when the language is Chinese. Riddles show a fixed
                // prefix and the sub-level. RefreshData sets the same text earlier.
                if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
                {
                    m_levelLabel.text = "第" + StringHelper.GetChineseNumber(GlobalVars.CurStageNum) + "关";
                }
                else
                {
                    m_levelLabel.text = "第" + GlobalVars.CurStageNum + "关";
                }
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                m_levelLabel.text = "谜题" + RiddleManager.Singleton.CurSubLevel;
            }

            // Festival wins show only the activity next button. The label switches to the festival
            // stage id, and the pass is reported to the festival analytics.
            if (FestivalManager.Instance.isFestivalMode)
            {
                this.GetChildComponent<UIButton>("NextLevelBtnActivity").gameObject.SetActive(true);
                this.GetChildComponent<UIButton>("RetryBtn").gameObject.SetActive(false);
                this.GetChildComponent<UIButton>("NextLevelBtn").gameObject.SetActive(false);

                m_levelLabel.text = "第" + FestivalManager.Instance.GetCurrentStageId() + "关";
                FestivalManager.Instance.LevelPassAnalytics();
            }
            else
            {
                UIToolkits.SetActive(this.GetChildComponent<UIButton>("NextLevelBtnActivity"), false);
                this.GetChildComponent<UIButton>("RetryBtn").gameObject.SetActive(true);
                this.GetChildComponent<UIButton>("NextLevelBtn").gameObject.SetActive(true);
            }

            m_winBoard.gameObject.SetActive(true);
            m_failedBoard.gameObject.SetActive(false);

            SubscribeManager.Instance.StageFailNumber = 0;
            #endregion
        }
        else
        {

            // Every loss raises the persistent total failed count.
            GlobalVars.TotalFailedCount++;
            DB.SetInt("TotalFailedCount", GlobalVars.TotalFailedCount);
            if (FestivalManager.Instance.isFestivalMode)
            {
                m_heartFullSprite.gameObject.SetActive(false);
                m_heartBreakAni.gameObject.SetActive(false);
                if (FestivalManager.Instance.CurrentType == FestivalType.Halloween)
                {
                    UIToolkits.SetActive(spriteActivityEnergy, true);
                    UIToolkits.SetActive(christmasEnergy, false);
                }
                else
                {
                    UIToolkits.SetActive(spriteActivityEnergy, false);
                    UIToolkits.SetActive(christmasEnergy, true);
                    for (int i = 0; i < spriteEnergys.Length; i++)
                    {
                        // Icons below energy minus 1 are full candies; the rest are grey and
                        // pulse. With energy 3, slots 0 and 1 are full and slot 2 pulses. With
                        // energy 1 or less, every slot is grey, none pulses, and all show at full
                        // alpha.
                        if (i < FestivalManager.Instance.GetActivityEnergy() - 1)
                        {
                            spriteEnergysFG[i].alpha = 0;
                            spriteEnergys[i].spriteName = "christmas_candy_big";
                            spriteEnergys[i].GetComponent<TweenAlpha>().enabled = false;
                        }
                        else
                        {
                            spriteEnergysFG[i].alpha = 1;
                            spriteEnergys[i].spriteName = "christmas_candy_big_gray";
                            spriteEnergys[i].GetComponent<TweenAlpha>().enabled = true;
                            spriteEnergys[i].GetComponent<TweenAlpha>().PlayForward();
                        }
                        if (FestivalManager.Instance.GetActivityEnergy() <= 1)
                        {
                            spriteEnergys[i].GetComponent<TweenAlpha>().enabled = false;
                            spriteEnergys[i].alpha = 1;
                        }
                    }
                }
            }
            else
            {
                UIToolkits.SetActive(spriteActivityEnergy, false);
                UIToolkits.SetActive(christmasEnergy, false);
                // When a heart is being taken, the HUD shows a fake heart and the board shows the
                // full heart, which OnShowEffectPlayOver later breaks. Otherwise the broken-heart
                // object is shown directly.
                if (m_bShowReduceHeart)
                {
                    HudManager.Instance.ShowFakeHeart(true);
                    m_heartBreakAni.gameObject.SetActive(false);
                    m_heartFullSprite.gameObject.SetActive(true);
                }
                else
                {
                    m_heartFullSprite.gameObject.SetActive(false);
                    m_heartBreakAni.gameObject.SetActive(true);
                }
            }

            // On a loss the level label is replaced with a fixed failure title.
            m_levelLabel.text = "闯关失败";
            m_winBoard.gameObject.SetActive(false);
            m_failedBoard.gameObject.SetActive(true);

            Transform quitBtn = this.GetChildComponent<Transform>("ActivityQuitBtn");
            // In festival mode the quit button replaces RetryBtn1. Both lead to OnRetryClicked,
            // which reports the loss and returns to the festival map.
            if(FestivalManager.Instance.isFestivalMode)
            {
                this.GetChildComponent<Transform>("RetryBtn1").gameObject.SetActive(false);
                this.GetChildComponent<Transform>("ActivityQuitBtn").gameObject.SetActive(true);
            }
            else
            {
                this.GetChildComponent<Transform>("RetryBtn1").gameObject.SetActive(true);
                if(quitBtn != null)
                {
                    quitBtn.gameObject.SetActive(false);
                }
            }

            // Counts and fills in the collect goals, each indexed by goal position. A goal with a
            // nonzero target gets its colour icon and either a completion mark or a
            // collected/target text such as 5/8. Slots for zero targets stay hidden.
            collectcount = 0;
            for (int i = 0; i < GameLogic.Singleton.PlayingStageData.CollectCount.Length; i++)
            {
                m_collectTargets[i].gameObject.SetActive(false);
                if (GlobalVars.CurStageData.CollectCount[i] != 0)
                {
                    collectcount++;
                    UISprite collect = UIToolkits.FindComponent<UISprite>(m_collectTargets[i], "CollectIcon");
                    collect.spriteName = GameUitil.CollectColorToIcon(GlobalVars.CurStageData.CollectColors[i], false);

                    UILabel collectCountLabel = UIToolkits.FindComponent<UILabel>(m_collectTargets[i], "CollectDrawer");
                    if (GlobalVars.CurStageData.CollectCount[i] == GameLogic.Singleton.PlayingStageData.CollectCount[i])
                    {
                        collectCountLabel.gameObject.SetActive(false);
                        UIToolkits.FindComponent<UISprite>(m_collectTargets[i], "Complete").gameObject.SetActive(true);
                    }
                    else
                    {
                        collectCountLabel.gameObject.SetActive(true);
                        UIToolkits.FindComponent<UISprite>(m_collectTargets[i], "Complete").gameObject.SetActive(false);
                        collectCountLabel.text = GameLogic.Singleton.PlayingStageData.CollectCount[i] + "/"
                        + GlobalVars.CurStageData.CollectCount[i];
                    }
                }
            }
            // Slots are spaced by count. One goal sits at 0; two at -60 and 60; three at -100, 0
            // and 100; four at -126, -40, 40 and 126.
            if (collectcount == 1)
            {
                m_collectTargets[0].transform.localPosition = new Vector3(0, 0, 0);
            }
            if (collectcount == 2)
            {
                m_collectTargets[0].transform.localPosition = new Vector3(-60, 0, 0);
                m_collectTargets[1].transform.localPosition = new Vector3(60, 0, 0);
            }

            if (collectcount == 3)
            {
                m_collectTargets[0].transform.localPosition = new Vector3(-100, 0, 0);
                m_collectTargets[1].transform.localPosition = new Vector3(0, 0, 0);
                m_collectTargets[2].transform.localPosition = new Vector3(100, 0, 0);
            }

            if (collectcount == 4)
            {
                m_collectTargets[0].transform.localPosition = new Vector3(-126, 0, 0);
                m_collectTargets[1].transform.localPosition = new Vector3(-40, 0, 0);
                m_collectTargets[2].transform.localPosition = new Vector3(40, 0, 0);
                m_collectTargets[3].transform.localPosition = new Vector3(126, 0, 0);
            }
            // Total pre-game boosters owned, used by the hint choice below.
            int itemCount = 0;
            itemCount += GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_AddBomb);
            itemCount += GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_AddEatColor);
            itemCount += GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep);
            // Hints are tried in priority order. First comes an unused free item. Then stages 7 to
            // 40 with jelly and no minimum bee count, then stages 1 to 6. Next, more than two
            // step-limit failures on this stage with boosters owned, then a time-bomb loss, and
            // otherwise the default text.
            if (GameLogic.Singleton.GetFreeItemCount > 0
                && !UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().IsFreeItemUsed)
            {
                m_endInformation.text = "尝试使用本关中免费赠送的道具，这对过关很有帮助";
            }
            else if (GlobalVars.CurStageNum >= 7
                && GlobalVars.CurStageNum <= 40
                && GlobalVars.CurStageData.GetJellyCount() > 0
                && GlobalVars.CurStageData.MinBeeCount == 0)
            {
                m_endInformation.text = "当角落里存在不易消除的冰层时，需全程留意，优先消除";
            }
            else if (GlobalVars.CurStageNum <= 6)
            {
                m_endInformation.text = "底部消除往往能创造奇迹";
            }
            else if (LocalUser.Current.GameStatistics.Stages.Count >= GlobalVars.CurStageNum
                && LocalUser.Current.GameStatistics.Stages[GlobalVars.CurStageNum - 1].FaileCount > 2
                && itemCount > 0)
            {
                m_endInformation.text = "你得到了关前增益道具，下次闯关前试试它们的效果吧";
            }
            else if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed ||
                GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
            {
                m_endInformation.text = "定时炸弹爆炸了，看来下次要优先解决它们";
            }
            else
            {
                m_endInformation.text = "收集饼干没有达到目标所需数量";
            }

            // SubscribeManager gets a call when no hearts remain, and another on every loss with
            // the stage number.
            if (HeartManager.HeartCount <= 0)
            {
                SubscribeManager.Instance.PushWhenNoHeart();
            }

            SubscribeManager.Instance.PushWhenFail(GlobalVars.CurStageNum);
        }


        // Any first-time guidance step still visible is ended.
        if (UIWindowManager.Singleton.GetUIWindow<UIFTUE>().Visible)
        {
            UIWindowManager.Singleton.GetUIWindow<UIFTUE>().EndFTUEStep();
        }

        if (m_popBottom != null)
        {
            m_popBottom.ShowWindow();
        }

        // Pixel snap on the retry button is turned on for every skin except the two listed.
        if(GameEnviroment.Instance.CurSkin != SkinName.DessertCrush
            && GameEnviroment.Instance.CurSkin != SkinName.BillingCrush)
        {
            m_retryBtn.pixelSnap = true;
        }
        m_retryBtn.normalSprite = "BtnRetry";

        // On the DessertCrush skin, the backboard sprite differs for stages listed in
        // CapsConfig.HardStages.
        if(CapsConfig.HardStages.Count(p => p.StageNum == GlobalVars.CurStageNum) > 0)
        {
            if(GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
            {
                GetChildComponent<UISprite>("BackBoard").spriteName = "BoardMain";
            }
        }
        else
        {
            if(GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
            {
                GetChildComponent<UISprite>("BackBoard").spriteName = "BoardStart";
            }
        }
    }

    /// <summary>
    /// Plays the earned stars on a fixed timeline. Particles for stars 1, 2 and 3 start at 0.6, 0.9
    /// and 1.5 seconds; the shake and sound follow at 0.8, 1.1 and 1.7 seconds, with a stronger
    /// shake and a flash on the third star. Each delayed callback first checks that the window is
    /// still showing or playing its show effect, so closing early drops the pending effects.
    /// Festival mode uses the activity stars and particles; otherwise the normal ones are used.
    /// Each earned star also hides its horn.
    /// </summary>
    void ShowStarEffect()
    {
        if (FestivalManager.Instance.isFestivalMode)
        {
            UIToolkits.SetActive(activityStarsPanel, true);
            this.GetChildComponent<Transform>("StarPanel").gameObject.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                if (i < m_starCount)
                {
                    activityStarsSprites[i].enabled = true;
                    if (m_horns[i] != null)
                    {
                        m_horns[i].gameObject.SetActive(false);
                    }

                    if (i == 0)
                    {
                        Timer.AddDelayFunc(0.6f, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                activityStarParticles[0].Play();
                            }
                        });
                        // After the loop, m_starPlayDruation holds the delay of the last earned
                        // star, for example 1.1 seconds for two stars.
                        m_starPlayDruation = 0.8f;
                        Timer.AddDelayFunc(m_starPlayDruation, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_shaker.AddAShake(0.3f, 0.15f, 25);

                                if (GlobalVars.UseSFX)
                                {
                                    AudioController.Play("GetBigStar1");
                                }
                            }
                        });
                    }
                    if (i == 1)
                    {
                        Timer.AddDelayFunc(0.9f, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                activityStarParticles[1].Play();
                            }
                        });
                        m_starPlayDruation = 1.1f;
                        Timer.AddDelayFunc(m_starPlayDruation, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_shaker.AddAShake(0.4f, 0.2f, 25);

                                if (GlobalVars.UseSFX)
                                {
                                    AudioController.Play("GetBigStar2");
                                }
                            }
                        });
                    }
                    if (i == 2)
                    {
                        Timer.AddDelayFunc(1.5f, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                activityStarParticles[2].Play();
                            }
                        });
                        m_starPlayDruation = 1.7f;
                        Timer.AddDelayFunc(m_starPlayDruation, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_shaker.AddAShake(0.6f, 0.35f, 35);

                                if (GlobalVars.UseSFX)
                                {
                                    AudioController.Play("GetBigStar3");
                                }
                                m_starFlashTrans.gameObject.SetActive(true);
                                m_starFlashTrans.GetComponent<TweenScale>().PlayForward();
                            }
                        });
                    }
                }
                else
                {
                    activityStarsSprites[i].enabled = false;
                }
            }
        }
        else
        {
            UIToolkits.SetActive(activityStarsPanel, false);
            this.GetChildComponent<Transform>("StarPanel").gameObject.SetActive(true);
            for (int i = 0; i < 3; i++)
            {
                if (i < m_starCount)
                {
                    m_starsSprites[i].enabled = true;
                    if (m_horns[i] != null)
                    {
                        m_horns[i].gameObject.SetActive(false);
                    }

                    if (i == 0)
                    {
                        Timer.AddDelayFunc(0.6f, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_starParticles[0].Play();
                            }
                        });
                        m_starPlayDruation = 0.8f;
                        Timer.AddDelayFunc(m_starPlayDruation, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_shaker.AddAShake(0.3f, 0.15f, 25);

                                if (GlobalVars.UseSFX)
                                {
                                    AudioController.Play("GetBigStar1");
                                }
                            }
                        });
                    }
                    if (i == 1)
                    {
                        Timer.AddDelayFunc(0.9f, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_starParticles[1].Play();
                            }
                        });
                        m_starPlayDruation = 1.1f;
                        Timer.AddDelayFunc(m_starPlayDruation, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_shaker.AddAShake(0.4f, 0.2f, 25);

                                if (GlobalVars.UseSFX)
                                {
                                    AudioController.Play("GetBigStar2");
                                }
                            }
                        });
                    }
                    if (i == 2)
                    {
                        Timer.AddDelayFunc(1.5f, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_starParticles[2].Play();
                            }
                        });
                        m_starPlayDruation = 1.7f;
                        Timer.AddDelayFunc(m_starPlayDruation, () =>
                        {
                            if (uiWindowState == UIWindowStateEnum.Show
                            || uiWindowState == UIWindowStateEnum.PlayingShowEffect)
                            {
                                m_shaker.AddAShake(0.6f, 0.35f, 35);

                                if (GlobalVars.UseSFX)
                                {
                                    AudioController.Play("GetBigStar3");
                                }
                                m_starFlashTrans.gameObject.SetActive(true);
                                m_starFlashTrans.GetComponent<TweenScale>().PlayForward();
                            }
                        });
                    }
                }
                else
                {
                    m_starsSprites[i].enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// For subscribers, the score first shows progress/1.2, truncated, so 6001 shows 5000. After
    /// 0.5 seconds the VIP effect flies in, and on arrival the score counts up to the real value,
    /// the best score is refreshed, and only then do the stars start. The star show delays move
    /// from 0.5, 0.8 and 1.4 seconds to 1.5, 1.8 and 2.4 seconds to fit. Non-subscribers get the
    /// stars immediately.
    /// </summary>
    void ShowVipScoreEffect()
    {
        if (m_vipScore != null)
        {
            m_vipScore.gameObject.SetActive(false);
        }
        if (vipScoreEffect != null)
        {
            vipScoreEffect.gameObject.SetActive(false);
        }
        //如果是订阅用户
        if (SubscribeManager.Instance.SubscribeValidity())
        {
            m_starsSprites[0].GetComponent<ShowSimpleUIEffect>().Delay = 1.5f;
            m_starsSprites[1].GetComponent<ShowSimpleUIEffect>().Delay = 1.8f;
            m_starsSprites[2].GetComponent<ShowSimpleUIEffect>().Delay = 2.4f;

            m_currentScore.GetComponent<NumberDrawer>().SetNumberRapid(
                (int)(GameLogic.Singleton.GetProgress() / 1.2f));
            m_currentScoreShadow.GetComponent<NumberDrawer>().SetNumberRapid(
                (int)(GameLogic.Singleton.GetProgress() / 1.2f));

            Timer.AddDelayFunc(0.5f, () =>
            {
                vipScoreEffect.gameObject.SetActive(true);
                FlyEffectManager.Singleton.AddTweenerAnim("VipScoreEffect", vipScoreEffect, 0.0f, () =>
                {
                    m_currentScore.GetComponent<NumberDrawer>().SetNumber(
                        GameLogic.Singleton.GetProgress(),
                        0.1f);
                    m_currentScoreShadow.GetComponent<NumberDrawer>().SetNumber(
                        GameLogic.Singleton.GetProgress(),
                        0.1f);

                    int progress = GameLogic.Singleton.GetProgress();
                    // Applies the same best-score rule as OnShow.
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1] > 0)
                    {
                        progress = LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1];
                    }
                    m_maxScroe.text = progress.ToString();
                    if (m_bWin)
                    {
                        ShowStarEffect();
                    }
                });
            });
        }
        else
        {
            m_starsSprites[0].GetComponent<ShowSimpleUIEffect>().Delay = 0.5f;
            m_starsSprites[1].GetComponent<ShowSimpleUIEffect>().Delay = 0.8f;
            m_starsSprites[2].GetComponent<ShowSimpleUIEffect>().Delay = 1.4f;
            if (m_bWin)
            {
                ShowStarEffect();
            }
        }
    }
    
    /// <summary>
    /// Re-enables both main buttons on every showing.
    /// </summary>
    public void ActivieButtons()
    {
        GetChildComponent<UIButton>("RetryBtn").isEnabled = true;
        GetChildComponent<UIButton>("NextLevelBtn").isEnabled = true;
    }

    /// <summary>
    /// Records the outcome of the play. It decides m_bWin and updates per-stage statistics and
    /// analytics, advances stage unlocks and saves them to the DB. It also computes m_starCount and
    /// saves stars and the best score, then fires missions and a user data upload. OnShow calls it
    /// before anything else that reads the outcome.
    /// </summary>
    void RefreshData()
    {
        //一堆统计的需求
        bool winLevelZero = GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge;

        #region . 更新统计数据 .
        {
            // Without statistics the method returns here, so unlocks, stars, missions and the
            // upload are all skipped.
            if (LocalUser.Current.GameStatistics == null)
            {
                Debug.LogError("LocalUser.Current.GameStatistics == null");
                return;
            } 

            if (LocalUser.Current.GameStatistics.GetStageStatistics() == null)
            {
                Debug.LogError("LocalUser.Current.GameStatistics.GetStageStatistics() == null");
                return;
            }

            int curProgress = GameLogic.Singleton.GetProgress();

            if (winLevelZero)
                LocalUser.Current.GameStatistics.GetStageStatistics().EndPlay();


            if (GameLogic.Singleton.GetFailReason() != TGameFailReason.None)
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                {
                    // D3 pads the stage number to three digits, so stage 7 becomes 007 after the
                    // fixed prefix.
                    TDGAMission.OnFailed(string.Format("CookyLevel{0:D3}",
                    GlobalVars.CurStageNum), GameLogic.Singleton.GetFailReason().ToString());
                    // The GA level failure is sent only while the stage still has zero stars.
                    if (GameEnviroment.Instance.EnableGA && LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1] == 0)
                    {
                        string itemUsed = GameLogic.Singleton.RuntimeStatistics.useItemCount > 0 ? "UseItem" : "UnUseItem";
                        string stageName = string.Format("NormalStage{0:D3}", GlobalVars.CurStageNum);
                        AnalyticsEvent.LevelFail(string.Format("{0:D3}", GlobalVars.CurStageNum));

                    }
                }
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
                    TDGAMission.OnFailed(string.Format("CookyRiddle{0:D3}Stage{1}",
                    RiddleManager.Singleton.GetCurrentRiddleId(), GlobalVars.CurStageNum), GameLogic.Singleton.GetFailReason().ToString());
                    if (GameEnviroment.Instance.EnableGA)
                    {
                        int curRiddleId = RiddleManager.Singleton.GetCurrentRiddleId();
                        if (LocalUser.Current.RiddleStars[curRiddleId - 1] == 0)
                        {
                            string itemUsed = GameLogic.Singleton.RuntimeStatistics.useItemCount > 0 ? "UseItem" : "UnUseItem";
                            AnalyticsEvent.LevelFail("Riddle" + RiddleManager.Singleton.GetCurrentRiddleId());

                        }
                    }
                }
            }

            // A win requires the stage to be finished with no fail reason.
            if (GameLogic.Singleton.IsStageFinish()
                && GameLogic.Singleton.GetFailReason() == TGameFailReason.None)
            {
                m_bWin = true;
                // ContinuousFailCount returns to 0 on a win and grows by one on each loss.
                DB.SetInt("ContinuousFailCount", 0);
                if (winLevelZero)
                    LocalUser.Current.GameStatistics.GetStageStatistics().WinCount++;

                if (!FestivalManager.Instance.isFestivalMode)
                {
                    HeartManager.ExitStageRecoverHeart();
                }
                CollectionManager.Instance.AddCollectCount();

                ChasingManager.Instance.ChangeStateWhenWin(GlobalVars.CurStageNum);
                ChasingManager.Instance.CheckActive();

            }
            else
            {
                m_bWin = false;

                DB.SetInt("ContinuousFailCount", DB.GetInt("ContinuousFailCount") + 1);

                //仅统计正常流程的失败
                if (winLevelZero
                    && GameLogic.Singleton.GetFailReason() != TGameFailReason.QuitBySelf)
                {
                    if (GameLogic.Singleton.RuntimeStatistics.addStepCount == 0)
                    {
                        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)
                        {
                            LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount++;
                        }
                        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.TimeBombIsBombed)
                        {
                            LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount1++;
                        }
                        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimitAndTimeBombIsBombed)
                        {
                            LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount2++;
                        }
                        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.ScoreNotEnough)
                        {
                            LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount3++;
                        }
                        if (GameLogic.Singleton.GetFailReason() == TGameFailReason.CanNotRestore)
                        {
                            LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount4++;
                        }
                    }
                    else
                    {
                        LocalUser.Current.GameStatistics.GetStageStatistics().FaileCount5++;
                    }
                }

                if (HeartManager.HeartCount <= 0 && !FestivalManager.Instance.isFestivalMode)
                {
                    FestivalManager.Instance.LoginPush();
                }
            }

            // The starter flow is told when stage 1 of normal mode is won.
            if (m_bWin && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GlobalVars.CurStageNum == 1)
            {
                GlobalVars.InvokeStarterStep(StarterStep.Stage1Win);
            }
        }
        #endregion
        #region . 更新本地信息 .
        if (m_bWin)
        {
            if (FestivalManager.Instance.isFestivalMode)
            {
                // Festival progress moves forward by one stage when the current stage is beyond
                // the last finished one.
                if (FestivalManager.Instance.GetCurrentStageId() > FestivalManager.Instance.CurrentActivity.FinishedStageId)
                {
                    FestivalManager.Instance.CurrentActivity.FinishedStageId++;
                    FestivalManager.Instance.isLevelUp = true;
                }
            }
            // Unlocks happen only for normal-mode wins on the newest unlocked stage; replaying an
            // older stage changes no progress.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                && LocalUser.Current.StageAvailableCount == GlobalVars.CurStageNum
                && !FestivalManager.Instance.isFestivalMode)
            {
                #region ABTestIncreaseIAP

                // A/B test. Players with hidden ads below stage 40 get ads back at stage 15 or 30
                // if they spent no coins and failed at least once in that range. At stage 40 they
                // get ads back in any case.
                if (GameEnviroment.Instance.ABTestIncreaseIAP)
                {

                    if (GlobalVars.CurStageNum < 40
                        && LocalUser.Current.IAPTest_HideAd)
                    {
                        if (GlobalVars.CurStageNum == 15)
                        {
                            if (LocalUser.Current.IAPTest_UseCoinsIn1_15 == 0
                                && LocalUser.Current.IAPTest_FailedCount1_15 > 0)
                            {
                                LocalUser.Current.IAPTest_HideAd = false;
                                DB.SetInt("IAPTest_HideAd", 0);
                            }
                        }
                        else if (GlobalVars.CurStageNum == 30)
                        {
                            if (LocalUser.Current.IAPTest_UseCoinsIn16_30 == 0
                                && LocalUser.Current.IAPTest_FailedCount16_30 > 0)
                            {
                                LocalUser.Current.IAPTest_HideAd = false;
                                DB.SetInt("IAPTest_HideAd", 0);
                            }
                        }
                        else if (GlobalVars.CurStageNum == 40)
                        {
                            LocalUser.Current.IAPTest_HideAd = false;
                            DB.SetInt("IAPTest_HideAd", 0);
                        }
                    }
                }

                #endregion

                // Below the last stage, FinishedStageCount takes the current available count. A
                // stage next to a blocker only sets the head-move flag in memory, without
                // unlocking the next stage. Otherwise the next stage unlocks, the pass time is
                // saved and the flags are persisted. At the last stage, FinishedStageCount is set
                // to the total.
                if (LocalUser.Current.StageAvailableCount < CapsConfig.TotalStageCount)//当前和当前解锁的是同一关
                {
                    LocalUser.Current.FinishedStageCount = LocalUser.Current.StageAvailableCount;
                    DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);

                    if (CapsConfig.IsNextToBlocker(GlobalVars.CurStageNum))
                    {
                        LocalUser.Current.NeedMoveHeadToNextStage = 1;
                    }
                    else
                    {
                        LocalUser.Current.StageAvailableCount++;
                        DB.SetLong("PassStageTime", GlobalVars.TimeUtcNow.Ticks);

                        LocalUser.Current.NeedMoveHeadToNextStage = 1;
                        if (LocalUser.Current.FinishedStageCount <= 12
                            && GameEnviroment.Instance.OpenGiftGuide)
                        {
                            UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>().SetGiftGuidProgress();
                        }
                        if (GlobalVars.TDAccount != null)
                        {
                            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);
                        }
                        // With BirdFlyAnimation on, the area tip is queued for the map in two
                        // cases. One is when the new stage is the first of an area; the other is
                        // when no map exists and stage 2 was just unlocked.
                        if (GameEnviroment.Instance.BirdFlyAnimation)
                        {
                            //进入每个区的第一关的时候 就是播放动画的时候
                            if (MapController.Instance != null && MapController.Instance.IsAreaFirstStage())
                            {
                                //将流程放置到地图，进入地图才开始运动
                                GlobalVars.NeedPlayArearTip = 1;
                                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
                            }

                            //确保玩家已经过了第一关
                            if (MapController.Instance == null && LocalUser.Current.StageAvailableCount == 2)
                            {
                                //将流程放置到地图，进入地图才开始运动
                                GlobalVars.NeedPlayArearTip = 1;
                                DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
                            }
                        }
                        DB.SetInt("NeedMoveHeadToNextStage", 1);//是否移动头像解锁下一个关卡

                        DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
                        if(WinningStreak.Instance.IsActive)
                        {
                            WinningStreak.Instance.RweardLevelUp();
                        }
                    }

                }
                else
                {
                    LocalUser.Current.FinishedStageCount = CapsConfig.TotalStageCount;
                    DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
                }

            }

            //动画根据本轮挑战更新

            for (int i = 2; i >= 0; i--)
            {
                // Stars come from the highest StarScore threshold reached, checking index 2, then
                // 1, then 0. With thresholds 1000, 2000 and 3000 and a score of 2500, index 2
                // fails and index 1 passes, giving 2 stars.
                if (GameLogic.Singleton.GetProgress() >= GlobalVars.CurStageData.StarScore[i])
                {
                    m_starCount = i + 1;
                    break;
                }
            }

            #region . 统计打点 .
            {
                float pow =
                    1
                    + LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount
                    + LocalUser.Current.GameStatistics.GetStageStatistics().GetFailCount();
            }
            #endregion

            #region . 其他关卡指标记录 .
            {
                int playCoins = CalcCoins();
                int playtime = CalcPlayTime();
                int reserveSteps = GameLogic.Singleton.RuntimeStatistics.startStep - GameLogic.Singleton.RuntimeStatistics.useStep;
                float costCoin = (GameLogic.Singleton.RuntimeStatistics.startCoins - GameLogic.Singleton.RuntimeStatistics.endCoins)
                    + GameLogic.Singleton.RuntimeStatistics.costCoins;
                int useItemCount = GameLogic.Singleton.RuntimeStatistics.useItemCount;
                int addStepCount = GameLogic.Singleton.RuntimeStatistics.addStepCount;
                int watchAdsCount = GameLogic.Singleton.RuntimeStatistics.watchAdsCount;
                int purchaseCount = GameLogic.Singleton.RuntimeStatistics.endPaymentCount - GameLogic.Singleton.RuntimeStatistics.startPaymentCount;
                float purchaseAmount = GameLogic.Singleton.RuntimeStatistics.endPayments - GameLogic.Singleton.RuntimeStatistics.startPayments;
                int purchased = PaymentManager.PurchaseCount > 0 ? 1 : 0;
            }
            #endregion

            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
            {
                if (FestivalManager.Instance.isFestivalMode)
                {
                    // Festival stars are stored only when higher than before. For a Christmas
                    // activity the gain and the stage index are also kept; 1 star before and 3 now
                    // gives newStarsCount 2.
                    if (m_starCount > FestivalManager.Instance.CurrentActivity.GetStageStars(FestivalManager.Instance.GetCurrentStageId() - 1))
                    {
                        if(FestivalManager.Instance.CurrentActivity is ChristmasActivity)
                        {
                            (FestivalManager.Instance.CurrentActivity as ChristmasActivity).newStarsCount = m_starCount
                                - FestivalManager.Instance.CurrentActivity.GetStageStars(FestivalManager.Instance.GetCurrentStageId() - 1);
                            (FestivalManager.Instance.CurrentActivity as ChristmasActivity).newStarsLevel = FestivalManager.Instance.GetCurrentStageId() - 1;
                        }

                        FestivalManager.Instance.CurrentActivity.SetStageStars(FestivalManager.Instance.GetCurrentStageId() - 1, m_starCount);
                    }
                }
                else
                {
                    // Normal stars and the best score only ever go up. TotalStar grows by the
                    // difference, so 1 saved star and 3 now adds 2.
                    if (m_starCount > LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1])
                    {
                        LocalUser.Current.TotalStar += m_starCount - LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1];
                        LocalUser.Current.StageStars[GlobalVars.CurStageNum - 1] = m_starCount;
                        DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
                    }
                    if (GameLogic.Singleton.GetProgress() > LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1])
                    {
                        LocalUser.Current.StageScores[GlobalVars.CurStageNum - 1] = GameLogic.Singleton.GetProgress();
                        DB.SetIntArray("StageScores", LocalUser.Current.StageScores);

                        // A new best score is uploaded. The sync indicator is shown first and
                        // ended in the upload callback. An exception from the upload call is
                        // logged and the rest of the method still runs.
                        UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowSyncData();
                        try
                        {
                            CloudStore.Instance.UploadLevelData(GlobalVars.CurStageNum, GameLogic.Singleton.GetProgress(), m_starCount, string.Empty, () =>
                            {
                                UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().SyncEnd();
                            });
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("try CloudStore.Instance.UploadLevelData ex:" + ex.ToString());
                        }
                    }

                    if (MapController.Instance != null)
                    {
                        MapController.Instance.RefreshStage(GlobalVars.CurStageNum);
                    }
                }
            }
            else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                // Riddle results go to RiddleManager with the star count and score.
                RiddleManager.Singleton.PassCurrentSubLevel(m_starCount, GameLogic.Singleton.GetProgress());
            }
        }
        else
        {
            // A loss always means zero stars.
            m_starCount = 0;
        }
        #endregion

        // Sets the level label for normal and riddle flows. OnShow sets it again on a win, and on
        // a loss replaces it with the failure title.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
            {
                m_levelLabel.text = "第" + StringHelper.GetChineseNumber(GlobalVars.CurStageNum) + "关";
            }
            else
            {
                m_levelLabel.text = "第" + GlobalVars.CurStageNum + "关";
            }
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            m_levelLabel.text = "谜题" + RiddleManager.Singleton.CurSubLevel;
        }

        if (!m_bWin)
        {
            if (GameLogic.Singleton.RuntimeStatistics.useStep > 0)
            {
                float costCoin = GameLogic.Singleton.RuntimeStatistics.startCoins - GameLogic.Singleton.RuntimeStatistics.endCoins
                + GameLogic.Singleton.RuntimeStatistics.costCoins;
                int purchaseCount = GameLogic.Singleton.RuntimeStatistics.endPaymentCount - GameLogic.Singleton.RuntimeStatistics.startPaymentCount;
                float purchaseAmount = GameLogic.Singleton.RuntimeStatistics.endPayments - GameLogic.Singleton.RuntimeStatistics.startPayments;
                int useItemCount = GameLogic.Singleton.RuntimeStatistics.useItemCount;
                int addStepCount = GameLogic.Singleton.RuntimeStatistics.addStepCount;
                int watchAdsCount = GameLogic.Singleton.RuntimeStatistics.watchAdsCount;
                int purchased = PaymentManager.PurchaseCount > 0 ? 1 : 0;
            }
        }



        // Missions are evaluated and user data is uploaded after every result, whether win or
        // loss.
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.GetStars);
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.FinishStageWithStar);
        MissionManager.Instance.InvokeMission(MissionManager.MissionCase.FinishStage);

        CloudLoginManager.Instance.UploadUserData(null, null);

    }

    /// <summary>
    /// Rounds a percentage into a band 10 wide and returns the band's middle. Multiples of 10 stay
    /// as they are, 37 becomes 35 and 3 becomes 5. Any value below 10 that is not a multiple of 10
    /// gives 5. Values above 100 that are not multiples of 10 come back unchanged.
    /// </summary>
    private int CalcsWinRate(int winrate)
    {
        if (winrate % 10 == 0)
        {
            return winrate;
        }
        if (winrate < 10)
        {
            return 5;
        }

        if (winrate > 10 && winrate < 20)
        {
            return 15;
        }

        if (winrate > 20 && winrate < 30)
        {
            return 25;
        }

        if (winrate > 30 && winrate < 40)
        {
            return 35;
        }

        if (winrate > 40 && winrate < 50)
        {
            return 45;
        }

        if (winrate > 50 && winrate < 60)
        {
            return 55;
        }

        if (winrate > 60 && winrate < 70)
        {
            return 65;
        }

        if (winrate > 70 && winrate < 80)
        {
            return 75;
        }

        if (winrate > 80 && winrate < 90)
        {
            return 85;
        }

        if (winrate > 90 && winrate < 100)
        {
            return 95;
        }
        return winrate;
    }

    /// <summary>
    /// Buckets the coin balance. Below 10 gives 0, 10 to 49 gives 30 and 50 to 99 gives 75. Each
    /// hundred after that maps to its midpoint, so 250 gives 250 and 420 gives 450; 1000 or more
    /// gives 1000.
    /// </summary>
    private int CalcCoins()
    {
        int coins = LocalUser.Current.Coins;

        if (coins < 10)
            return 0;
        if (coins < 50 && coins >= 10)
            return 30;
        if (coins < 100 && coins >= 50)
            return 75;
        if (coins < 200 && coins >= 100)
            return 150;
        if (coins < 300 && coins >= 200)
            return 250;
        if (coins < 400 && coins >= 300)
            return 350;
        if (coins < 500 && coins >= 400)
            return 450;
        if (coins < 600 && coins >= 500)
            return 550;
        if (coins < 700 && coins >= 600)
            return 650;
        if (coins < 800 && coins >= 700)
            return 750;
        if (coins < 900 && coins >= 800)
            return 850;
        if (coins < 1000 && coins >= 900)
            return 950;

        return 1000;
    }

    /// <summary>
    /// Buckets the stage play time. Under 15 gives 0, and each band returns a value inside it, such
    /// as 100 giving 90 and 200 giving 210. Anything above 600 gives 600.
    /// </summary>
    private int CalcPlayTime()
    {
        int playTime = LocalUser.Current.GameStatistics.GetStageStatistics().PlayTime;
        if (playTime < 15)
            return 0;
        if (playTime > 15 && playTime <= 60)
            return 40;
        if (playTime > 60 && playTime <= 120)
            return 90;
        if (playTime > 120 && playTime <= 180)
            return 150;
        if (playTime > 180 && playTime <= 240)
            return 210;
        if (playTime > 240 && playTime <= 300)
            return 270;
        if (playTime > 300 && playTime <= 360)
            return 330;
        if (playTime > 360 && playTime <= 420)
            return 390;
        if (playTime > 420 && playTime <= 480)
            return 450;
        if (playTime > 480 && playTime <= 540)
            return 510;
        if (playTime > 540 && playTime <= 600)
            return 560;
        return 600;
    }

    /// <summary>
    /// A festival retry counts as a loss and returns to the festival map. Otherwise retry is
    /// blocked while the gift guide, within the first 12 stages, has a reward to claim. When
    /// allowed, hearts are refreshed and the game is cleared. Then either the no-hearts window
    /// opens with ClickedStageNumber -1, or the stage info popup opens for the same stage.
    /// </summary>
    private void OnRetryClicked()
    {
        if (FestivalManager.Instance.isFestivalMode)
        {
            UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
            GameLogic.Singleton.ClearGame();
            FestivalManager.Instance.LevelFail();
            FestivalManager.Instance.ShowFestivalMap();
        }
        else
        {
            if (LocalUser.Current.FinishedStageCount > 12
                || !GameEnviroment.Instance.OpenGiftGuide
                || !UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>().NeedGetReward())
            {
                UIWindowManager.Singleton.GetUIWindow<UIMask>().HideWindow(true);
                HeartManager.RefreshHeart();
                GameLogic.Singleton.ClearGame();
                if (HeartManager.HeartCount == 0)
                {
                    UINoMoreHearts.ClickedStageNumber = -1;
                    Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
                }
                else
                {
                    GameState.Instance.PopUpStageInfo();
                }
            }
        }
    }

    private void OnNextLevelClicked()
    {
        // Random.Range with int arguments excludes the upper bound, so value is 0 to 9. The
        // interaction ad plays for 0 or 1, two chances in ten.
        int value = UnityEngine.Random.Range(0, 10);
        if(value <= 1)
        {
            SdkManager.Instance.PlayInteractionAd();
        }
        CollectionManager.Instance.CheckActive();
        if (FestivalManager.Instance.isFestivalMode)
        {
            GameLogic.Singleton.ClearGame();
            UIGameEnd.m_failedCount = 0;
            // Within the activity's stage count, the next festival stage loads; past it, the
            // activity finishes. Both happen only while rewards are not yet sent. In every case
            // the popup closes and the festival map opens.
            if (FestivalManager.Instance.GetCurrentStageId() <= FestivalManager.Instance.CurrentActivity.stages.Count)
            {
                if (!FestivalManager.Instance.CurrentActivity.IsSendRewards())
                {
                    GlobalVars.CurStageData.LoadCurrentFestivalStage();
                }
            }
            else
            {
                if (!FestivalManager.Instance.CurrentActivity.IsSendRewards())
                {
                    FestivalManager.Instance.AllLevelFinished();
                }
            }
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            FestivalManager.Instance.ShowFestivalMap();
        }
        else
        {

            // Finishing the last normal stage shows a notice instead of advancing.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal
                && GlobalVars.CurStageNum == CapsConfig.TotalStageCount)
            {
                UIMessageBox.Show(
                    "天呐！竟然完成了目前的所有关卡！敬请期待更多更有趣的关卡更新，尝试将每关三星通关吧！",
                    true,
                    null,
                    "通知"
                    );
            }
            else
            {
                // While the gift guide has an unclaimed reward within the first 12 stages, this
                // button does nothing.
                if (LocalUser.Current.FinishedStageCount <= 12
                    && GameEnviroment.Instance.OpenGiftGuide
                    && UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>().NeedGetReward())
                {

                }
                else
                {
                    GameLogic.Singleton.ClearGame();
                    UIGameEnd.m_failedCount = 0;
                    if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                    {
                        // The stage number advances only when a later stage is unlocked, or in
                        // developer mode. After a blocker stage no unlock happened, so it stays in
                        // place.
                        if (GlobalVars.CurStageNum < LocalUser.Current.StageAvailableCount || GlobalVars.DeveloperMode)
                        {
                            GlobalVars.CurStageNum++;
                        }
                        // When an unlock set the head-move flag, the popup closes so the map can
                        // move the head; on stage 2 with BirdFlyAnimation the flag is cleared
                        // first. Otherwise the stage data loads and its info popup opens directly.
                        if (LocalUser.Current.NeedMoveHeadToNextStage == 1)
                        {
                            if (LocalUser.Current.StageAvailableCount == 2 && GameEnviroment.Instance.BirdFlyAnimation)
                            {
                                LocalUser.Current.NeedMoveHeadToNextStage = 0;
                            }
                            GameState.Instance.ClosePopUpWindow(true, false);
                        }
                        else
                        {
                            GlobalVars.CurStageData.LoadCurrentStage();
                            GameState.Instance.PopUpStageInfo();
                        }
                    }
                    else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                    {
                        GameState.Instance.ClosePopUpWindow(true, false);
                        UIWindowManager.Singleton.GetUIWindow<UIRiddle>().ShowWindow();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the game on every close, then routes by flow. Normal mode returns to the map, and
    /// also to the festival map in festival mode. It also queues the pet unlock window, with 5 as
    /// the argument, when a pet opens at the current FinishedStageCount and is not owned yet.
    /// Riddle mode switches back to the riddle screen on the next frame. Other flows just hide this
    /// window.
    /// </summary>
    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        //无论什么情况都栋关卡数据！

        GameLogic.Singleton.ClearGame();

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            GlobalVars.GotoMap();
            if (FestivalManager.Instance.isFestivalMode)
            {
                FestivalManager.Instance.ShowFestivalMap();
            }

            if (GameEnviroment.Instance.UseChallenge)
            {
                PetData pet = PetManager.Singleton.PetsList.FirstOrDefault(p =>
                {
                    return p.openStage == LocalUser.Current.FinishedStageCount;
                });

                if (pet != null && !PetManager.Singleton.MyPets.ContainsKey(pet.id))
                {
                    MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIUnlockPet>(), 5);
                }
            }
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            GlobalVars.CurAppFlow = TAppFlow.RiddleScreen;
            BaseApplication.BaseSingleton.ChangeStateNextFrame(0);
            this.HideWindow(true);
            UIWindowManager.Singleton.GetUIWindow<UIRiddle>().ShowWindow();
        }
        else
        {
            this.HideWindow(true);
        }
    }
}
