/*
 * The server's gift-bag offers (CloudGiftBag rows of the "GiftBag" bucket, loaded by Init after
 * login). An offer may pop at a position while its row is on, it is aimed at the player (stage, coin
 * and purchase ranges, consecutive failures, weekday, special date), it has not been bought and its
 * window is open: the window starts at its first pop and lasts Duration hours (0 = no end). Pops
 * made by the game (not by the player's tap) are limited by PopMaxcount and spaced UIPopSpace
 * seconds apart. A paid offer (PayIndex >= 0) is bought through PaymentManager and grants its
 * rewards only when the purchase succeeds; an ad offer (PayIndex -1) grants them after Sale gift-ad
 * views, one view per CD seconds, its window shown again with each view's count. Per-offer state is
 * kept in DB. The map's HUD shows the offers as they arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using UnityEngine;

public class GiftBagManager
{
    public enum PopPos
    {
        None,
        Login
    }

    public static GiftBagManager Instance { get; private set; }

    public List<CloudGiftBag> GiftBags { get; private set; }

    private CloudGiftBag m_current;
    private HashSet<string> m_loadingImgs = new HashSet<string>();

    public GiftBagManager()
    {
        Instance = this;
        GiftBags = new List<CloudGiftBag>();
    }

    public bool Active
    {
        get { return GameEnviroment.Instance.OpenGift; }
    }

    /// <summary>
    /// Ad views already made for the offer on show.
    /// </summary>
    public int WatchCount
    {
        get { return m_current == null ? 0 : DB.GetInt(Key(m_current, "Watch"), 0); }
    }

    /// <summary>
    /// Time left before the offer on show allows its next ad view.
    /// </summary>
    public TimeSpan AdsCDTime
    {
        get
        {
            if (m_current == null)
                return TimeSpan.Zero;
            TimeSpan left = m_current.watchAdsTime.AddSeconds(m_current.CD) - GlobalVars.TimeNow;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }

    public void Init()
    {
        new CloudBucket("GiftBag").Query<CloudGiftBag>(new CloudQuery(), (list, objs, state) =>
        {
            if (list == null)
                return;
            foreach (var bag in list)
            {
                bag.activeTime = new DateTime(DB.GetLong(Key(bag, "ActiveTime"), 0));
                bag.watchAdsTime = new DateTime(DB.GetLong(Key(bag, "AdsTime"), 0));
                bag.popCount = DB.GetInt(Key(bag, "PopCount"), 0);
            }
            GiftBags = list.OrderBy(p => p.Order).ToList();
            m_current = null;
            StartCacheImg();
            if (GlobalVars.CurAppFlow == TAppFlow.Map && LoginState.Instance.GetPopUpWindow() == null && !FestivalManager.Instance.isFestivalMode)
            {
                HudManager.Instance.ShowMapItems();
            }
        });
    }

    /// <summary>
    /// Lets go of the offer on show once its window has closed, so it can no longer be bought.
    /// </summary>
    public void Update()
    {
        if (m_current != null && IsExpired(m_current))
        {
            m_current = null;
        }
    }

    public void StartCacheImg()
    {
        foreach (var bag in GiftBags)
        {
            if (bag.img != null || string.IsNullOrEmpty(bag.ImgUrl) || m_loadingImgs.Contains(bag.ImgUrl))
                continue;
            var target = bag;
            m_loadingImgs.Add(target.ImgUrl);
            HTTPManager.SendRequest(target.ImgUrl, (req, resp) =>
            {
                m_loadingImgs.Remove(target.ImgUrl);
                if (resp == null || !resp.IsSuccess)
                    return;
                var img = new Texture2D(2, 2);
                if (img.LoadImage(resp.Data))
                    target.img = img;
            });
        }
    }

    public bool CheckCanPop(PopPos pos)
    {
        return Active && Find(pos) != null;
    }

    /// <summary>
    /// The offer to show at pos; BuyGiftBag, WatchCount and AdsCDTime then refer to it.
    /// </summary>
    public CloudGiftBag GetCurrent(PopPos pos)
    {
        var bag = Find(pos);
        if (bag != null)
            m_current = bag;
        return bag;
    }

    public TimeSpan GetLeftActiveTime(PopPos pos)
    {
        var bag = Find(pos);
        if (bag == null || bag.Duration <= 0 || bag.activeTime == DateTime.MinValue)
            return TimeSpan.Zero;
        TimeSpan left = bag.activeTime.AddHours(bag.Duration) - GlobalVars.TimeNow;
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }

    /// <summary>
    /// Readies the offer for pos and calls onPop to show it. byPlayer is set when the player asked
    /// for it (the HUD button); other pops obey the offer's pop count and spacing.
    /// </summary>
    public void PopGift(PopPos pos, Action onPop, bool byPlayer)
    {
        var bag = Find(pos);
        if (bag == null)
            return;
        if (!byPlayer)
        {
            if (bag.PopMaxcount > 0 && bag.popCount >= bag.PopMaxcount)
                return;
            DateTime lastPop = new DateTime(DB.GetLong(Key(bag, "PopTime"), 0));
            if (bag.UIPopSpace > 0 && (GlobalVars.TimeNow - lastPop).TotalSeconds < bag.UIPopSpace)
                return;
            bag.popCount++;
            DB.SetInt(Key(bag, "PopCount"), bag.popCount);
            DB.SetLong(Key(bag, "PopTime"), GlobalVars.TimeNow.Ticks);
        }
        if (bag.activeTime == DateTime.MinValue)
        {
            bag.activeTime = GlobalVars.TimeNow;
            DB.SetLong(Key(bag, "ActiveTime"), bag.activeTime.Ticks);
        }
        m_current = bag;
        if (onPop != null)
            onPop();
    }

    public void BuyGiftBag()
    {
        var bag = m_current;
        if (bag == null || IsBought(bag) || IsExpired(bag))
            return;
        if (bag.PayIndex >= 0)
        {
            PaymentManager.GetInstance().BuyGiftBag(bag.PayIndex, () => GrantRewards(bag));
            return;
        }
        if (!IsGiftPackAdsReady())
            return;
        GlobalVars.Ads.ShowGiftAd(() =>
        {
            bag.watchAdsTime = GlobalVars.TimeNow;
            DB.SetLong(Key(bag, "AdsTime"), bag.watchAdsTime.Ticks);
            int watched = DB.GetInt(Key(bag, "Watch"), 0) + 1;
            DB.SetInt(Key(bag, "Watch"), watched);
            UIWindow popUp = BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow();
            if (popUp is UIGift)
                popUp.ShowWindow();
            if (watched >= (int)bag.Sale)
                GrantRewards(bag);
        }, GiftAdId());
    }

    public bool IsGiftPackAdsReady()
    {
        return AdsCDTime == TimeSpan.Zero && GlobalVars.Ads.IsGiftAdAvailable(GiftAdId());
    }

    private string GiftAdId()
    {
        return GameEnviroment.Instance.GetAdsId(PlacementID.giftBox);
    }

    private CloudGiftBag Find(PopPos pos)
    {
        CloudGiftBag waiting = null;
        foreach (var bag in GiftBags)
        {
            if (!CanShow(bag, pos))
                continue;
            if (bag.activeTime != DateTime.MinValue)
                return bag;
            if (waiting == null)
                waiting = bag;
        }
        return waiting;
    }

    private bool CanShow(CloudGiftBag bag, PopPos pos)
    {
        if (!bag.Active || bag.PopPosition != (int)pos || IsBought(bag) || IsExpired(bag))
            return false;
        if (bag.EditorTest && !GlobalVars.DeveloperMode)
            return false;
        if (bag.PayIndex >= 0 && PaymentManager.GetInstance().GetPaymentItemByIndex(bag.PayIndex) == null)
            return false;
        if (!InRange(LocalUser.Current.StageAvailableCount, bag.StageFrom, bag.StageTo)
            || !InRange(LocalUser.Current.Coins, bag.GoldFrom, bag.GoldTo)
            || !InRange(PaymentManager.PurchaseInTotal, bag.PayFrom, bag.PayTo))
            return false;
        if (bag.FailCount > 0 && DB.GetInt("ContinuousFailCount", 0) < bag.FailCount)
            return false;
        DateTime now = GlobalVars.TimeNow;
        // Week counts Monday as 1 and Sunday as 7; 0 means every day.
        if (bag.Week > 0 && bag.Week != ((int)now.DayOfWeek + 6) % 7 + 1)
            return false;
        if (bag.SpecialDate.Year > 1 && bag.SpecialDate.Date != now.Date)
            return false;
        return true;
    }

    private static bool InRange(float value, float from, float to)
    {
        return (from <= 0 || value >= from) && (to <= 0 || value <= to);
    }

    private static bool IsExpired(CloudGiftBag bag)
    {
        return bag.Duration > 0 && bag.activeTime != DateTime.MinValue
            && GlobalVars.TimeNow >= bag.activeTime.AddHours(bag.Duration);
    }

    private static bool IsBought(CloudGiftBag bag)
    {
        int[] bought = LocalUser.Current.HasBuyNewGiftBags;
        return bought != null && bag.Id >= 0 && bag.Id < bought.Length && bought[bag.Id] > 0;
    }

    private static string Key(CloudGiftBag bag, string name)
    {
        return "GiftBag" + bag.Id + "_" + name;
    }

    private void GrantRewards(CloudGiftBag bag)
    {
        GlobalVars.ResourceSource = "GiftPack";
        if (bag.Rewards != null)
        {
            foreach (var v in bag.Rewards.Items)
            {
                if (v.Type == GameRewardType.Gold)
                {
                    PaymentManager.GetInstance().AddCoins(v.Value);
                    UINewItem.AppendGold(v.Value);
                }
                else if (v.Type == GameRewardType.PetPoint)
                {
                    PetManager.Singleton.AddPetPoint(v.Value);
                }
                else if (v.Type == GameRewardType.Item)
                {
                    GameUserItemManager.Instance.AddItem(v.ItemId, v.Value, v.TimeLimit);
                    UINewItem.AppendItem(v.ItemId, v.Value);
                }
            }
        }
        int[] bought = LocalUser.Current.HasBuyNewGiftBags;
        if (bought != null && bag.Id >= 0 && bag.Id < bought.Length)
        {
            bought[bag.Id]++;
            DB.SetIntArray("HasBuyNewGiftBags", bought);
        }
        DB.DeleteKey(Key(bag, "Watch"));
        if (m_current == bag)
            m_current = null;
        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            CloudLoginManager.Instance.UploadUserData();
        if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() is UIGift)
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        UINewItem.ShowItems(null);
    }
}
