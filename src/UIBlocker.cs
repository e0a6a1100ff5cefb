/*
 * Shows the blocked-stage popup and offers four ways past the blocker: watching video ads, using
 * an owned unlock item, paying coins, or a direct unlock button. OnCreate caches the labels under
 * the stage board and wires the buttons. OnShow calls RefreshBlocker to fill in the star, coin and
 * remaining-watch figures for the blocker picked by GlobalVars.CurBlockerIndex. Every successful
 * path ends in UnlockLevelAndGoToMap, which unlocks the blocker on the map, uploads user data and
 * closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBlocker : UIWindow
{
	#region Child components
	private UILabel m_leftStar;
    private UILabel m_goldCost;
	private UILabel m_starCount;
	private UILabel m_dialogContent;
	private UILabel m_askLabel;
	private UIButton m_askbtn;
	private List<CloudMessageData> m_listmsg;
	private NumberDrawer m_goldcost;
	private UISprite m_dialogImg;
	private Transform m_body;
	private Transform m_socialTrans;
	/// <summary>
	/// Holds the Head1, Head2 and Head3 transforms under the stage board. The array length of three
	/// sets how many heads OnCreate looks up.
	/// </summary>
	private Transform[] m_socialHeads = new Transform[3];
	private UILabel m_watchTip;
	#endregion

	public UIBlocker()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
        // Most later lookups search under this board, so it is found and activated first. The
        // dialog and head-row components are the exceptions, since they are looked up from the
        // window itself.
        m_body = GetChildComponent<Transform>("StageBoard");
        m_body.gameObject.SetActive(true);

        for (int i = 0; i < m_socialHeads.Length; ++i)
            m_socialHeads[i] = m_body.FindComponent<Transform>("Head" + (i + 1));

        m_leftStar = m_body.FindComponent<UILabel>("CollectLeftLabel");
        m_goldCost = m_body.FindComponent<UILabel>("CostGoldLabel");
        m_goldcost = m_body.FindComponent<NumberDrawer>("GoldCost");
        m_starCount = m_body.FindComponent<UILabel>("StarCountLabel");
        m_askLabel = m_body.FindComponent<UILabel>("AskBtnLabel");
        m_askbtn = m_body.FindComponent<UIButton>("AskBtn");
        m_listmsg = new List<CloudMessageData>();
        m_watchTip = m_body.FindComponent<UILabel>("WatchTip");

        m_dialogContent = GetChildComponent<UILabel>("DialogContent");
        m_dialogImg = GetChildComponent<UISprite>("DialogImg");
        m_socialTrans = GetChildComponent<Transform>("HeadTrans");

        AddChildComponentMouseClick("CollectMoreStar", delegate() {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGetMoreStar>());
        });
        AddChildComponentMouseClick("CloseBtn", delegate() {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);
        });

        m_body.AddChildComponentMouseClick("AskBtn", delegate()
        {
            if (GameEnviroment.Instance.EnableGA)
            {
                UnityEngine.Analytics.AnalyticsEvent.Custom("Ads:Blocker");
            }

            // This callback runs once the video has been watched. It adds one to a watch counter
            // kept in DB under a key built from the blocker's stage, so each blocker keeps its own
            // count.
            GlobalVars.Ads.ShowVideo(delegate()
            {
                string blockStage = "BlockerStage_" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage;
                int stage = DB.GetInt(blockStage) + 1;
                DB.SetInt(blockStage, stage);

                // The blocker unlocks only when the counter equals UnLockUser exactly. For
                // example, with UnLockUser 3 and a stored count of 1, this watch makes the count 2
                // and the tip reports 1 more watch needed.
                if (stage == CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser)
                {
                    UnlockLevelAndGoToMap();
                }
                else
                {
                    m_watchTip.text = string.Format(Localization.Get("WatchUnlock"), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser - stage);
                }
            }, m_videoId);
        });

        m_body.AddChildComponentMouseClick("BuyBtn", delegate () {
            GlobalVars.ResourceSource = "Blocker";

            // An owned unlock item is used first. Coins are spent only when UseItem reports
            // failure, and the store opens when coins fall short.
            if (GameUserItemManager.Instance.UseItem(PurchasedItem.ItemPreGame_UnlockLevel, 1))
            {
                UnlockLevelAndGoToMap();
            }
            else
            {
                int cost = CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel);
                if (LocalUser.Current.Coins >= cost)
                {
                    PaymentManager.GetInstance().ConsumeCoins(cost);
                    if(GlobalVars.UseSFX)
                        AudioController.Play("Purchase");
                    // Both a purchase and a use are recorded, because the coins buy the unlock
                    // item and spend it at once.
                    TDGAItem.OnPurchase(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1, cost);
                    TDGAItem.OnUse(PurchasedItem.ItemPreGame_UnlockLevel.ToString(), 1);
                    UnlockLevelAndGoToMap();
                }
                else
                {
                    LoginState.Instance.PopUpStoreUI();
                }
            }
        });

        m_body.AddChildComponentMouseClick("UnlockBtn", delegate ()
        {
            UnlockLevelAndGoToMap();
        });

        // This is set after the handlers are registered. The ask callback reads m_videoId at click
        // time, so it still sees this value.
        m_videoId = GameEnviroment.Instance.GetAdsId(PlacementID.freeCoins);
    }

    /// <summary>
    /// Shared by the video, buy and unlock buttons.
    /// </summary>
    void UnlockLevelAndGoToMap()
    {
        if(GlobalVars.TDAccount != null)
            GlobalVars.TDAccount.SetLevel(LocalUser.Current.StageAvailableCount);

        //刷新大关的解锁
        if (MapController.Instance.IsAreaFirstStage())
        {
            // The area check runs before UnlockBlocker, so it sees the map as it was before this
            // unlock. The flag is written both to GlobalVars and to DB.
            GlobalVars.NeedPlayArearTip = 1;
            DB.SetInt("NeedPlayArearTip", GlobalVars.NeedPlayArearTip);
        }

        //进入下一个大关
        MapController.Instance.UnlockBlocker();
        MapController.Instance.RefreshPortals();

        // The upload comes after the map change, so the cloud copy includes the newly unlocked
        // blocker.
        CloudLoginManager.Instance.UploadUserData(null, null);

        LoginState.Instance.ClosePopUpWindow(true);
    }

    private string m_videoId;															
	
	public override void OnShow()
	{
		base.OnShow();
        RefreshBlocker();
	}

    /// <summary>
    /// Everything shown comes from the blocker at GlobalVars.CurBlockerIndex. The star line reads
    /// current/required, for example 42/60, and the watch tip shows UnLockUser minus the stored
    /// watch count.
    /// </summary>
    public void RefreshBlocker()
    {
        int curstarCount = LocalUser.Current.TotalStar;

        string blockStage = "BlockerStage_" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].Stage;
        int stage = DB.GetInt(blockStage);

        m_leftStar.text = string.Format(Localization.Get("UIUnlockCollectStars"), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar);
        m_goldCost.text = string.Format(Localization.Get("UIUnlockCostGold"), CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_goldcost.SetNumberRapid(CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel));
        m_starCount.text = curstarCount + "/" + CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockStar;
        m_watchTip.text = string.Format(Localization.Get("WatchUnlock"), CapsConfig.Blockers[GlobalVars.CurBlockerIndex].UnLockUser - stage);
        // The ask button is enabled only while a video for the free-coins placement can play.
        m_askbtn.isEnabled = GlobalVars.Ads.CanPlayVideo(m_videoId);
    }
    	
}
