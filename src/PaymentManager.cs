/*
 * Keeps the player's coin balance and runs in-app purchases. It holds a catalog of PaymentItems,
 * each with one PaymentSubItem per PurchaseMethod, and sends purchases through a PayImplement that
 * Init creates as an IAPManager. Pay records the current item, sub-item and callback, reports a
 * charge request, saves pending-purchase keys to DB and starts the store purchase. The store
 * answers through OnPurchased, OnPurchaseFailed or OnPurchaseCanceled; OnPurchased only queues the
 * result, and Update later drains that queue, runs statistics and the buy callback, and clears the
 * current item. AddCoins and ConsumeCoins write the balance to DB and LocalUser and keep
 * per-source tallies that SubmitDataToAnalytics resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using Adsforce;
/// <summary>
/// Singleton that owns the purchase catalog and the coin balance. Products reach the PayImplement
/// only inside Init, so items added after Init are not registered by this class.
/// </summary>
public class PaymentManager
{
    /// <summary>
    /// Set by the constructor, so any new PaymentManager replaces the instance that GetInstance
    /// returns.
    /// </summary>
    private static PaymentManager m_instance = null;
    public bool InitPaymentSDKResult = false;
    /// <summary>
    /// When true, Init registers the products but does not start InitPayment; a later Reconnect
    /// starts it.
    /// </summary>
    public static bool DelayInit = false;
    private PayImplement m_payImplement = null;
    /// <summary>
    /// In-memory coin balance held as the anti-cheat library's ObscuredInt. The DB key "Coins" is
    /// the persisted copy and LocalUser.Current.Coins mirrors it after every change.
    /// </summary>
    private ObscuredInt m_coinCount = 0;
    /// <summary>
    /// UTC ticks taken when Pay starts. The same value is the order id for the charge request and
    /// for the charge-success report.
    /// </summary>
    public long CurPurchasingOrder = 0;
    /// <summary>
    /// Catalog of purchasable items. PayIndex is unique only when items are added through the
    /// overload that checks for duplicates.
    /// </summary>
    private List<PaymentItem> PaymentItems = new List<PaymentItem>();
    /// <summary>
    /// Method used whenever a caller passes PurchaseMethod.None or asks for the sub-item of the
    /// current method.
    /// </summary>
    private PurchaseMethod m_payingMethod = PurchaseMethod.None;
    public PurchaseMethod PayingMethod
    {
        get { return m_payingMethod; }
        set { m_payingMethod = value; Debug.Log("[Payment]-------------------------------------- PayingMethod = " + value); }
    }    
    public PayPriority PaymentPriority = PayPriority.Normal;
    /// <summary>
    /// Callback for the purchase in progress. Update invokes it once and nulls it; when it is null,
    /// Update looks in m_defaultCallBackMap instead.
    /// </summary>
    private Action m_buyCallback;
    /// <summary>
    /// Shared by Restore and RegisterSubscriptionCallBack, so each of them overwrites the other's
    /// callback.
    /// </summary>
    private Action m_subscriptionCallback;
    private Action m_subscriptionCancelCallback;
    /// <summary>
    /// Consulted by Update, keyed by PayIndex, only when no buy callback is pending.
    /// </summary>
    private Dictionary<int, Action> m_defaultCallBackMap = new Dictionary<int, Action>();
    /// <summary>
    /// Set by Pay and reset to null at the end of each Update pass that processes purchases.
    /// </summary>
    private PaymentItem m_currentPayingItem;
    private PaymentSubItem m_currentPayingSubItem;
    /// <summary>
    /// Maps product id to receipt. Because it is keyed by product, repeated reports for the same
    /// product before Update runs collapse into one entry, and the first receipt is kept.
    /// </summary>
    private Dictionary<string, string> m_purchaseSucceedList = new Dictionary<string, string>();

    /// <summary>
    /// Running totals saved to DB each time Update processes a purchase that has a buy callback.
    /// </summary>
    public static float PurchaseInTotal = 0;
    public static int PurchaseCount = 0;
    public static DateTime PurchaseTime = new DateTime();
    public static int PurchaseStage = 0;
    /// <summary>
    /// Coins gained and spent, summed per GlobalVars.ResourceSource. m_analyticsCounter counts the
    /// updates since the last SubmitDataToAnalytics.
    /// </summary>
    private Dictionary<string, int> m_conisGetAnalyticsData = new Dictionary<string, int>();
    private Dictionary<string, int> m_conisConsumeAnalyticsData = new Dictionary<string, int>();
    private int m_analyticsCounter = 0;
    /// <summary>
    /// Scratch list. SubmitDataToAnalytics collects keys here first, because writing through the
    /// dictionary indexer while enumerating Keys would invalidate the enumerator.
    /// </summary>
    private List<string> m_tmp = new List<string>();

    private bool m_isLockOrder;

    public PayImplement CurremtPayImplement
    {
        get { return this.m_payImplement; }
    }
    public PaymentManager()
    {
        m_instance = this;
    }

    /// <summary>
    /// Lazily creates the instance; the constructor itself stores it in m_instance.
    /// </summary>
    public static PaymentManager GetInstance()
    {
        if (m_instance == null)
        {
            new PaymentManager();
        }
        return m_instance;
    }

    /// <summary>
    /// 订阅正常续订一次
    /// </summary>
    public void RenewSubscriptions()
    {
        m_payImplement.RenewSubscriptions();
    }

    //刷新有效的内购项目
    public void RefreshAvailableProducts(Dictionary<string, int> productsMap)
    {
        bool hasModified = false;
        foreach(PaymentItem payItem in PaymentItems)
        {
            foreach(var subItem in payItem.SubItems)
            {
                int order;
                if (!productsMap.TryGetValue(subItem.Value.ProductId, out order))
                {
                    // The break right after this removal keeps the foreach from reading a
                    // dictionary it has just changed.
                    payItem.SubItems.Remove(subItem.Key);
                    hasModified = true;
                    break;
                }
                else
                {
                    payItem.SubItems[subItem.Key].Order = order;
                }
            }
            if (payItem.SubItems.Count == 0)
            {
                PaymentItems.Remove(payItem);
                hasModified = true;
                break;
            }
        }
        if(hasModified)
        {
            RefreshAvailableProducts(productsMap);
        }
    }

    public void Init()
    {
        // Loads the balance from DB before anything else, so LocalUser and the in-memory count
        // start equal.
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = m_coinCount;
        m_payImplement = new IAPManager();

        // Must come before InitPayment so the store knows the product ids it should query.
        AddProductsToPayImplement();

        if (m_payImplement != null && !DelayInit)
        {
            m_payImplement.InitPayment();
        }
    }

    /// <summary>
    /// Copies in the opposite direction from ReloadCoins: LocalUser's value becomes the in-memory
    /// balance and DB is not read.
    /// </summary>
    public void LoadCoins()
    {
        m_coinCount = LocalUser.Current.Coins;
    }

    /// <summary>
    /// Called once the store is ready. It replaces each configured PriceStr with the price string
    /// the store returns; an empty result keeps the configured text.
    /// </summary>
    public void OnInitSucceed()
    {
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach (var subItem in payItem.SubItems)
            {
                string price = m_payImplement.GetProductPrice(subItem.Value.ProductId);
                if (price != String.Empty)
                    subItem.Value.PriceStr = price;
            }
        }
    }
    private void AddProductsToPayImplement()
    {
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach (var subItem in payItem.SubItems)
            {
                // Subscription items register each sub-item's product as a subscription; all other
                // items register as one-off products.
                if (payItem.isSubscription) //is sub
                    m_payImplement.AddSubscribe(subItem.Value.ProductId);
                else
                    m_payImplement.AddProduct(subItem.Value.ProductId);                
            }
        }
    }
    /// <summary>
    /// Reuses the item that has this PayIndex (the last match in the scan wins) or creates one with
    /// CoinPackage set when coins &gt; 0. Then it adds a sub-item keyed by the resolved method.
    /// Adding a second sub-item with the same method to one index throws from Dictionary.Add. It
    /// returns the item, not the new sub-item.
    /// </summary>
    public PaymentItem AddPaymentItem(int payindex, string itemName, string productId, string priceStr, float price, int coins, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (payType == PurchaseMethod.None)
            payType = this.PayingMethod;

        PaymentItem item = null;
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
                item = PaymentItems[i];
        }

        PaymentSubItem sub = null;
        if (item == null)
        {
            PaymentItems.Add(new PaymentItem() { ItemName = itemName, PayIndex = payindex, CoinPackage = coins > 0, Price = price, });
            item = PaymentItems[PaymentItems.Count - 1];
            
        }
        sub = item.AddPaymentSubItem(productId, priceStr, price, payType, coins);
        sub.PayItem = item;
        return item;
    }

    /// <summary>
    /// Throws when the index already exists. The new item has no sub-items and no Price, and
    /// showInStore is stored as CoinPackage, which makes it count in the coin-package queries.
    /// </summary>
    public PaymentItem AddPaymentItem(int payindex, string itemName, bool showInStore = false)
    {        
        if(PaymentItems.Count(p=>p.PayIndex == payindex) > 0)
        {
            throw new Exception("duplicate payindex!");
        }
        PaymentItems.Add(new PaymentItem() { ItemName = itemName, PayIndex = payindex, CoinPackage = showInStore });
        return PaymentItems[PaymentItems.Count - 1];
    }


    /// <summary>
    /// Linear scan; returns the first item with this index, or null.
    /// </summary>
    public PaymentItem GetPaymentItemByIndex(int payindex)
    {
        for (int i = 0; i < PaymentItems.Count; i++)
        {
            if (PaymentItems[i].PayIndex == payindex)
                return PaymentItems[i];
        }
        return null;
    }
    public PaymentItem GetPaymentItemByName(string name)
    {
        for(int i = 0; i < PaymentItems.Count; i++)
        {
            if(PaymentItems[i].ItemName.Equals(name))
            {
                return PaymentItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the index is unknown or the item has no sub-item for the current
    /// PayingMethod.
    /// </summary>
    public PaymentSubItem GetPaymentSubItem(int payindex)
    {
        return PaymentItems.Where(p => p.PayIndex == payindex && p.SubItems.ContainsKey(this.PayingMethod)).Select(p => p.SubItems[this.PayingMethod]).FirstOrDefault();
    }
    public PaymentSubItem GetPaymentSubItem(int payindex, PurchaseMethod payMethod)
    {
        PaymentItem item = PaymentItems.FirstOrDefault(p => p.PayIndex == payindex);
        if (item == null)
            return null;
        if (!item.SubItems.ContainsKey(payMethod))
            return null;
        return item.SubItems[payMethod];
    }
    /// <summary>
    /// Despite the name, returns the sub-item: the first one across all items whose ProductId
    /// matches, or null.
    /// </summary>
    public PaymentSubItem GetPaymentItemProductID(string id)
    {
        foreach (PaymentItem payItem in PaymentItems)
        {
            foreach (var subItem in payItem.SubItems)
            {
                if (subItem.Value.ProductId == id)
                {
                    return subItem.Value;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// 重新连接支付系统
    /// </summary>
    public void Reconnect()
    {
        if (m_payImplement != null)
            m_payImplement.InitPayment();
    }

    /// <summary>
    /// Re-reads the persisted balance from DB and overwrites both in-memory copies.
    /// </summary>
    public void ReloadCoins()
    {
        m_coinCount = DB.GetInt("Coins");
        LocalUser.Current.Coins = m_coinCount;
    }

    /// <summary>
    /// 是否订阅，需要查询是否失效
    /// </summary>
    public bool IsSubscribe(int payindex)
    {
        var item = GetPaymentItemByIndex(payindex);
        if (item == null)
            return false;
        return m_payImplement.CheckSubscribe(item.SubItems[PayingMethod].ProductId);
    }

    /// <summary>
    /// Returns -1 when not subscribed. Otherwise it returns the stored value under
    /// "SubscriptionLeftTime_" plus the product id, or 0 when that key was never written.
    /// </summary>
    public long SubscribeLeftTime(int payindex)
    {
        if (IsSubscribe(payindex))
        {
            var item = GetPaymentItemByIndex(payindex);
            if (item == null)
                return -1;
            return DB.GetLong("SubscriptionLeftTime_" + item.SubItems[PayingMethod].ProductId,0);
        }
        return -1;
    }

    public bool IsFreeTrial(int payindex)
    {
        var item = GetPaymentItemByIndex(payindex);
        if (item == null)
            return false;
        return m_payImplement.IsFreeTrial(item.SubItems[PayingMethod].ProductId);
    }

    public void AddCoins(int count, bool bPlaySound = true)
    {
        // Counts below 1 are ignored with no sound, save or analytics.
        if (count < 1) { return; }
        if (GlobalVars.UseSFX && bPlaySound) { AudioController.Play("Purchase"); }

        // A negative balance is treated as zero before adding. For example, -5 plus 20 gives 20,
        // not 15.
        if (m_coinCount < 0)
        {
            m_coinCount = 0; ;
        }
        m_coinCount += count;
        DB.SetInt("Coins", m_coinCount);
        // Saves immediately, so a credited purchase survives a crash.
        DB.Save();
        LocalUser.Current.Coins = m_coinCount;
        // Clears the low-coin timestamp that ConsumeCoins sets once the balance goes back above
        // 100.
        if(m_coinCount > 100)
            DB.DeleteKey("LowCoinsTime");
        if (!string.IsNullOrEmpty(GlobalVars.ResourceSource))
        {
            ++m_analyticsCounter;
            if (m_conisGetAnalyticsData.ContainsKey(GlobalVars.ResourceSource))
            {
                int temp;
                // Reads the old total and stores it plus count, which amounts to += count.
                m_conisGetAnalyticsData[GlobalVars.ResourceSource] = (temp = m_conisGetAnalyticsData[GlobalVars.ResourceSource]) + count;
            }            
            else
            {
                m_conisGetAnalyticsData.Add(GlobalVars.ResourceSource, count);
            }
        }
    }

    public bool ConsumeCoins(int count)
    {
        // Non-positive amounts are refused and change nothing.
        if(count <= 0)
            return false;

        // A balance above 100,000,000 is treated as invalid, and the spend is refused whatever the
        // amount.
        if(m_coinCount > 100000000)
        {
            if(GameEnviroment.Instance.EnableGA)
                Debug.LogError("Coins Error!!!");
            return false;
        }
        // An insufficient balance returns false and leaves everything untouched. Example: a
        // balance of 120 and a spend of 30 leaves 90; that is below 100, so the current time is
        // stored as "LowCoinsTime" if the key is absent.
        if (m_coinCount >= count)
        {
            m_coinCount -= count;
            LocalUser.Current.GameStatistics.TotalCostGold += count;
            DB.SetInt("Coins", m_coinCount);
            LocalUser.Current.Coins = m_coinCount;
            if(m_coinCount < 100 && !DB.HasKey("LowCoinsTime"))
            {
                DB.SetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks);
            }
            if(FestivalManager.Instance.isFestivalMode)
            {
                FestivalManager.Instance.CoinConsumeAnalytics(count);                
            }

            if (!string.IsNullOrEmpty(GlobalVars.ResourceSource))
            {
                ++m_analyticsCounter;
                if (m_conisConsumeAnalyticsData.ContainsKey(GlobalVars.ResourceSource))
                {
                    int temp;
                    m_conisConsumeAnalyticsData[GlobalVars.ResourceSource] = (temp = m_conisConsumeAnalyticsData[GlobalVars.ResourceSource]) + count;
                }
                else
                {
                    m_conisConsumeAnalyticsData.Add(GlobalVars.ResourceSource, count);
                }
            }
            return true;
        }
        return false;
    }

    public void BuyCoins(int index, PurchaseMethod payType = PurchaseMethod.None, Action callback = null)
    {
        // HideStore == 1 only shows a store-closed message; no purchase starts and no callback
        // runs.
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show("商店关闭",true);
        }
        else
        {
            // With no callback given, a successful coin purchase credits the coins through
            // OnBuyCoinPackageSuccess.
            if(callback == null)
                callback = OnBuyCoinPackageSuccess;
            Pay(index, callback, payType);            
        }
    }


    public void BuyItem(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if(GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show("商店关闭",true);
        }
        else
            Pay(index, callback, payType);
    }


    public void BuyGiftBag(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if(GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show("商店关闭",true);
        }
        else
        {
            Pay(index, callback, payType);
        }
    }


    public void BuySubscribe(int index, Action callback = null, PurchaseMethod payType = PurchaseMethod.None)
    {
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show("商店关闭", true);
        }
        else
        {
            Pay(index, callback, payType);
        }
    }


    /// <summary>
    /// Stores the callback in the slot shared with the subscription callback, shows a 60-second
    /// wait, then asks the store to restore purchases.
    /// </summary>
    public void Restore(Action callback)
    {
        m_subscriptionCallback = callback;
        UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(60, "Wait to Restore!");
        m_payImplement.RestorePurchases();
    }

    //恢复成功--android
    public void OnRestore(string productId,string receipt = "")
    {
        Debug.Log("payment productID:"+productId);
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        if(m_subscriptionCallback != null)
        {
            m_subscriptionCallback();
        }
        m_subscriptionCallback = null;
    }

    public void RegisterSubscriptionCallBack(Action sucCallBack,Action cancelCallBack)
    {
        Debug.Log("RegisterSubscriptionCallBack");
        this.m_subscriptionCallback = sucCallBack;
        this.m_subscriptionCancelCallback = cancelCallBack;
    }

    public bool CheckBook(int index, Action callback = null)
    {
        return false;
    }
    public void RegisterDefaultCallBack(int index,Action callback)
    {
    }
    /// <summary>
    /// A failed init is retried and the call returns without buying, so the caller must call again.
    /// Pay also returns silently while init is running, and throws for an unknown index.
    /// </summary>
    public void Pay(int index, Action callback = null, PurchaseMethod payMethod = PurchaseMethod.None)
    {        
        if (m_payImplement!= null && m_payImplement.GetInitState() == PayImplementState.InitFailue)//重连
        {            
            m_payImplement.InitPayment();
            return;
        }
        else if (m_payImplement != null && m_payImplement.GetInitState() == PayImplementState.Initing) //正在初始化才退出
        {
            return;
        }
        m_currentPayingItem = GetPaymentItemByIndex(index);

        if (m_currentPayingItem == null)
        {
            throw new Exception("Payment method =" + PayingMethod.ToString() + " index=" + index + "  not found");
        }

        // None resolves to PayingMethod. If the item lacks that method, the first sub-item in
        // dictionary order is used instead; an item with no sub-items returns silently.
        if (payMethod == PurchaseMethod.None)
            payMethod = this.PayingMethod;
        if (!m_currentPayingItem.SubItems.TryGetValue(payMethod, out this.m_currentPayingSubItem)) //如果没找到path
        {
            Debug.Log("PayingMethod " + payMethod.ToString() + "  in " + m_currentPayingItem.ItemName + "  is not available!");
            if (m_currentPayingItem.SubItems.Count <= 0)
                return;
            this.m_currentPayingSubItem = m_currentPayingItem.SubItems.Values.FirstOrDefault();
            Debug.Log("Change to " + m_currentPayingSubItem.PayType.ToString());
        } 
        Debug.Log("[Payment] index = " + index + "  itemName = " + m_currentPayingItem.ItemName + "  payindex = " + m_currentPayingItem.PayIndex +"  price = "+ m_currentPayingItem.Price+"  CoinPackage = "+m_currentPayingItem.CoinPackage);

        // Overwrites any callback still pending from an earlier purchase.
        m_buyCallback = callback;


        CurPurchasingOrder = DateTime.UtcNow.Ticks;

        // Coins reported with the charge request: the sub-item's own GiveCoins, or else the sum of
        // Gold rewards of the first type-0 gift bag with the same PayIndex. Example: Gold rewards
        // of 100 and 50 give 150. A config error is logged and keeps whatever was summed so far.
        int GiveCoins = 0;

        if (m_currentPayingSubItem.GiveCoins > 0)
        {
            GiveCoins = m_currentPayingSubItem.GiveCoins;
        }
        else
        {
            try
            {
                var coinpack = CapsConfig.GiftBags.Where(p => p.type == 0 && p.PayIndex == m_currentPayingItem.PayIndex).ToList();
                if (coinpack.Count > 0)
                {
                    for (int i = 0; i < coinpack[0].Rewards.Items.Count; i++)
                    {
                        if (coinpack[0].Rewards.Items[i].Type == GameRewardType.Gold)
                        {
                            GiveCoins += coinpack[0].Rewards.Items[i].Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }                 

        // Purchases made in challenge mode are reported under the item name prefixed with
        // "Challenge_".
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            TDGAVirtualCurrency.OnChargeRequest(
                CurPurchasingOrder.ToString(),
                "Challenge_" + m_currentPayingItem.ItemName,
                m_currentPayingSubItem.Price,
                GameEnviroment.Instance.Currency,
                GiveCoins,
                m_currentPayingSubItem.PayType.ToString());                
        }
        else
        {
            TDGAVirtualCurrency.OnChargeRequest(
                CurPurchasingOrder.ToString(),
                m_currentPayingItem.ItemName,
                m_currentPayingSubItem.Price,
                GameEnviroment.Instance.Currency,
                GiveCoins,
                m_currentPayingSubItem.PayType.ToString());
        }

        if(m_payImplement.IsShowWaitUI())
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(60, Localization.Get("UIPayWait"));
        

        // Turns off the resume ad while the store overlay is up; each store result handler turns
        // it back on.
        GlobalVars.Ads.SetResumeAdOff(true);
        m_payImplement.Purchase(m_currentPayingSubItem.ProductId, m_currentPayingSubItem.PayType);
        Debug.Log("ID:" + index + "多少钱：     " + m_currentPayingItem.Price);
        // Saves the pending purchase before the SDK call; an incomplete SDK result resets all
        // three keys to -1.
        DB.SetInt("PayId",index);
        DB.SetInt("PayIsCoin", m_currentPayingItem.CoinPackage?1:0);
        DB.SetInt("PayGiveCoin",m_currentPayingSubItem.GiveCoins);
        DB.Save();
        // When the SDK reports completion, the stored buy callback is invoked directly from here.
        SdkManager.Instance.Pay(m_currentPayingItem.Price, (bool completed) =>
        {
            if (completed)
            {
                if (m_buyCallback != null)
                    m_buyCallback();
            }
            else
            {
                DB.SetInt("PayId", -1);
                DB.SetInt("PayIsCoin", -1);
                DB.SetInt("PayGiveCoin", -1);
                DB.Save();
            }
        });
    }
    /// <summary>
    /// Coin packages that have a sub-item for the current PayingMethod, returned as those
    /// sub-items.
    /// </summary>
    public List<PaymentSubItem> GetShopStoreCoinsPackage()
    {
        return PaymentItems.Where(p=>p.CoinPackage).Where(p=>p.SubItems.ContainsKey(this.PayingMethod)).Select(p => p.SubItems[this.PayingMethod]).ToList();
    }

    public List<PaymentSubItem> GetShopStoreCoinsPackage(PurchaseMethod method)
    {
        return PaymentItems.Where(p => p.CoinPackage).Where(p => p.SubItems.ContainsKey(method)).Select(p => p.SubItems[method]).ToList();
    }
    /// <summary>
    /// Largest value of GiveCoins minus (int)(Price * 10) over the method's coin packages. Example:
    /// (100 coins, 4.99) gives 100-49=51 and (600, 19.99) gives 600-199=401, so the result is 401.
    /// With no packages it returns 0.
    /// </summary>
    public int GetMaxGiveGold(PurchaseMethod method)
    {
        var packages = GetShopStoreCoinsPackage(method);
        if (packages.Count > 0)
            return (packages.Max(p => p.GiveCoins - (int)(p.Price * 10)));
        else
            return 0;
    }
    /// <summary>
    /// Counts every coin package, whatever methods it supports.
    /// </summary>
    public int GetShopStoreCoinsPackageCount()
    {        
        return PaymentItems.Where(p => p.CoinPackage).Count();
    }

    //购买成功--android && iOS
    //只有从Google Play或者Itunes返回数据才能从这里确认购买成功
    //!!! 注意所有的产品ID都不一样 所以不能检查返回的产品ID与当前正在购买的产品ID是否一直
    public void OnPurchased(string productID, string receipt = "")
    {
        Debug.Log("payment productID:" + productID);
        var payItem = GetPaymentItemProductID(productID);
        
        GlobalVars.Ads.SetResumeAdOff(false);

        if (!m_purchaseSucceedList.ContainsKey(productID))
        {
            m_purchaseSucceedList.Add(productID, receipt);
            
        }
    }

    //订阅过期--android && iOS
    public bool OnUpdateSubscriptionDate(DateTime expiredDate,DateTime cancelDate)
    {

        // The checks run in order. A cancel date whose year reaches the hard-coded threshold calls
        // the cancel callback. Otherwise an expired date with VIP days above -1 also cancels, and
        // VIP days below 0 call the success callback. Any other case returns false. Both callbacks
        // must already be registered, because they are invoked without a null check.
        Debug.Log("OnUpdateSubscriptionDate + ex=" + expiredDate.ToString() + " cancel = " + cancelDate.ToString());
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        if (cancelDate.Year >= 2017)
        {
            m_subscriptionCancelCallback();
            return true;
        }
        if (expiredDate < DateTime.Now && LocalUser.Current.GetVipDays() > -1)
        {
            m_subscriptionCancelCallback();
            return true;
        }
        if(LocalUser.Current.GetVipDays()<0)
        {
            m_subscriptionCallback();
            return true;
        }
        return false;
    }

    //购买失败--android && iOS
    public void OnPurchaseFailed(string productID, string receipt = "")
    {
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        
        GlobalVars.Ads.SetResumeAdOff(false);


        UIMessageBox.Show("因为某些原因导致购买失败，但请放心，您的金钱没有损失", true, () =>
        {
            // In normal, challenge or riddle mode, a stage lost for running out of steps with
            // StepLimit 0 shows the end UI; in any other case the game resumes.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)//步数限制状态不能弹出加步数
                {
                    GameState.Instance.PopUpGameEndUI();
                }
                else
                    GameLogic.Singleton.ResumeGame(true);
            }
            LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);//试图购买失败，现在会掉付费值
        });

        
    }
    
    //取消购买
    public void OnPurchaseCanceled()
    {
        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
        
        GlobalVars.Ads.SetResumeAdOff(false);


        UIMessageBox.Show("购买取消", true);
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            if (GameLogic.Singleton.PlayingStageData.StepLimit == 0 && GameLogic.Singleton.GetFailReason() == TGameFailReason.StepLimit)//步数限制状态不能弹出加步数
            {
                GameState.Instance.PopUpGameEndUI();
            }
            else
                GameLogic.Singleton.ResumeGame(true);
        }
        LocalUser.Current.ChangePayScore(PayScores.TryToBuy, 0);//试图购买失败，现在会掉付费值
        
    }
    public void OnBuyCoinPackageSuccess()
    {
        OnBuyCoinPackageSuccess(true);
    }
    /// <summary>
    /// Reads m_currentPayingSubItem. This works because Update invokes the buy callback before it
    /// clears the current item. AddMaxHeartCount is a target maximum, applied only when higher than
    /// the current maximum and PurchaseExtraHeart is on.
    /// </summary>
    public void OnBuyCoinPackageSuccess(bool isShowMessage)
    {        
        int totalCoin = 0;
        // Goes through AddCoins, so the purchase sound and the per-source tally apply here too.
        AddCoins(m_currentPayingSubItem.GiveCoins);        
        totalCoin += m_currentPayingSubItem.GiveCoins;
        int addHeartCount = 0;
        if (m_currentPayingSubItem.AddMaxHeartCount > 0 && GameEnviroment.Instance.PurchaseExtraHeart && HeartManager.MaxHeartCount < m_currentPayingSubItem.AddMaxHeartCount)
        {
            HeartManager.MaxHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
            addHeartCount = m_currentPayingSubItem.AddMaxHeartCount;
            DB.SetInt("MaxHeartCount", HeartManager.MaxHeartCount);
        }
        if (isShowMessage)
        {
            if (addHeartCount > 0)
            {
                UIMessageBox.Show($"你已经获得了 {totalCoin} 金币，同时最大体力上限增加到6点", false);
            }
            else
            {
                UIMessageBox.Show($"{totalCoin} 金币已经添加到你的游戏账户", false);
            }
        }
    }

    public PaymentItem GetCurrentPaymentItem()
    {
        return m_currentPayingItem;
    }
    public PaymentSubItem GetCurrentPaymentSubItem()
    {
        return m_currentPayingSubItem;
    }
    /// <summary>
    /// Must be called regularly by the owner to complete purchases. Each queued product is resolved
    /// to the current sub-item when the ids match, or else found by lookup. An exception is logged
    /// per entry so the other entries still run, and the queue and current item are then cleared.
    /// </summary>
    public void Update()
    {
        if(m_purchaseSucceedList.Count > 0)
        {
            UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
            foreach (var p in m_purchaseSucceedList)//通常只有一个
            {
                PaymentSubItem sub = null;
                
                try
                {
                    sub = ((m_currentPayingSubItem.ProductId == p.Key) ? m_currentPayingSubItem : GetPaymentItemProductID(p.Key));
                    if(sub != null)
                    {
                        if (LocalUser.Current.GameStatistics != null)
                        {
                            LocalUser.Current.GameStatistics.HasPayment = true;
                            LocalUser.Current.GameStatistics.PayGetGolds(sub.PayItem.PayIndex, sub.GiveCoins);
                            if (sub.Price > LocalUser.Current.GameStatistics.MaxPurchase)
                                LocalUser.Current.GameStatistics.MaxPurchase = sub.Price;
                        }

                        if (m_buyCallback != null)
                        {
                            // Example: a total of 8.00 plus a price of 4.99 gives 12.99. If
                            // PurchaseRemoveAds is 10, ads are marked as removed.
                            PurchaseInTotal += sub.Price;
                            DB.SetFloat("PurchaseInTotal", PurchaseInTotal);
                            DB.SetInt("PurchaseCount", ++PurchaseCount);
                            DB.SetLong("PurchaseTime", PurchaseTime.Ticks);
                            DB.SetInt("PurchaseStage", LocalUser.Current.StageAvailableCount);
                            PaymentSuccessStatistics(p.Value);
                            if (PurchaseInTotal >= GameEnviroment.Instance.PurchaseRemoveAds)
                            {
                                GlobalVars.Ads.HasBuyRemoveAds = true;
                            }
                            // Nulled right after the call so a second queued entry in the same
                            // pass cannot invoke it again.
                            m_buyCallback();
                            m_buyCallback = null;
                        }
                        else
                        {
                            Action defaultCallback = null;
                            if (m_defaultCallBackMap.TryGetValue(sub.PayItem.PayIndex, out defaultCallback))
                            {
                                defaultCallback();
                            }
                        }
                        LocalUser.Current.ChangePayScore(PayScores.Buy, (int)sub.Price);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
                
            }
            m_currentPayingItem = null;
            m_currentPayingSubItem = null;
            m_purchaseSucceedList.Clear();
        }
    }

    /// <summary>
    /// Increments the persisted payment count and reads the current item, so it must run before
    /// Update clears that item.
    /// </summary>
    private void PaymentSuccessStatistics(string receipt = "")
    {
        DB.SetInt("PaymentCount", DB.GetInt("PaymentCount",0) + 1);
        
        string i_type = m_currentPayingItem.CoinPackage ? "CoinPack" : "GiftBag";
        if (GameEnviroment.Instance.EnableGA)
        {
            if (!string.IsNullOrEmpty(receipt))
            {
                Debug.Log("receipt = " + receipt);
                // The receipt is JSON whose "Payload" field is itself JSON with "json" and
                // "signature" fields; these are passed to the Google Play reports.
                var e = Newtonsoft.Json.Linq.JObject.Parse(receipt);
                Newtonsoft.Json.Linq.JObject jobject = null;
                jobject = Newtonsoft.Json.Linq.JObject.Parse(e["Payload"].ToString());
                if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush ||
                    GameEnviroment.Instance.CurSkin == SkinName.JellyJam ||
                    GameEnviroment.Instance.CurSkin == SkinName.JewelTemple ||
                    GameEnviroment.Instance.CurSkin == SkinName.DessertCrush ||
                    GameEnviroment.Instance.CurSkin == SkinName.JewelCrush)
                {
                    string sku_type = m_currentPayingItem.isSubscription ? "subs" : "inapp";
                    AdsforceApi.googleZFReportWithProductPrice(m_currentPayingSubItem.Price.ToString(), GameEnviroment.Instance.Currency, GameEnviroment.Instance.base64Str, jobject["signature"].ToString(), jobject["json"].ToString(), null);
                }
                // Revenue is sent in minor units by truncating Price * 100, so fractional cents
                // are dropped. Subscriptions are not sent to GameAnalytics.
                if(!m_currentPayingItem.isSubscription)
                    GameAnalytics.NewBusinessEventGooglePlay(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100), i_type, m_currentPayingItem.ItemName, GlobalVars.ResourceSource, jobject["json"].ToString(), jobject["signature"].ToString());               
            }
            else if(!m_currentPayingItem.isSubscription)
            {
                GameAnalytics.NewBusinessEvent(GameEnviroment.Instance.Currency, (int)(m_currentPayingSubItem.Price * 100), i_type, m_currentPayingItem.ItemName, GlobalVars.ResourceSource);
            }            
        }
        // Closes the charge request that Pay opened, matched by the same order id.
        TDGAVirtualCurrency.OnChargeSuccess(CurPurchasingOrder.ToString());        

        Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.Purchase)
        {
            price = m_currentPayingSubItem.Price,
        });
    }

    /// <summary>
    /// Unknown indexes are skipped. The item whose sub-items have the lowest Order wins, a tie
    /// keeps the earlier index, and null means none was found.
    /// </summary>
    public PaymentItem GetMinOrderItem(PayIndex[] indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for(int i = 0; i < indexes.Length; ++i)
        {
            PaymentItem item = GetPaymentItemByIndex((int)indexes[i]);
            if(item != null)            
                items.Add(item);
        }
        PaymentItem min = null;
        foreach (PaymentItem item in items)
        {
            if (min == null)
            {
                min = item;
            }
            else
            {
                if (item.GetMinSubOrder() < min.GetMinSubOrder())
                {
                    min = item;
                }
            }
        }
        return min;
    }

    /// <summary>
    /// Same selection as the PayIndex[] overload, taking plain int indexes.
    /// </summary>
    public PaymentItem GetMinOrderItem(List<int> indexes)
    {
        List<PaymentItem> items = new List<PaymentItem>();
        for (int i = 0; i < indexes.Count; ++i)
        {
            PaymentItem item = GetPaymentItemByIndex(indexes[i]);
            if (item != null)
                items.Add(item);
        }
        PaymentItem min = null;
        foreach (PaymentItem item in items)
        {
            if (min == null)
            {
                min = item;
            }
            else
            {
                if (item.GetMinSubOrder() < min.GetMinSubOrder())
                {
                    min = item;
                }
            }
        }
        return min;
    }

    /// <summary>
    /// Does nothing unless coins were tallied since the last call. It zeroes the positive tallies
    /// but keeps their keys, then resets the counter, clears ResourceSource and resets the custom
    /// dimensions.
    /// </summary>
    public void SubmitDataToAnalytics()
    {
        if (m_analyticsCounter > 0)
        {
            foreach (string key in m_conisConsumeAnalyticsData.Keys)
            {
                if (m_conisConsumeAnalyticsData[key] > 0)
                {
                    m_tmp.Add(key);
                }
            }
            foreach (string key in m_tmp)
            {
                m_conisConsumeAnalyticsData[key] = 0; //clear submited data
            }
            m_tmp.Clear();
            foreach (string key in m_conisGetAnalyticsData.Keys)
            {
                if (m_conisGetAnalyticsData[key] > 0)
                {
                    m_tmp.Add(key);
                }
            }
            foreach (string key in m_tmp)
            {
                m_conisGetAnalyticsData[key] = 0; //clear submited data
            }
            m_tmp.Clear();
            m_analyticsCounter = 0;
            GlobalVars.ResourceSource = string.Empty;
            Match3Application.ResetCustomDimensions();
        }
    }
    /// <summary>
    /// None is a request marker that resolves to PaymentManager.PayingMethod; it is not a real
    /// store.
    /// </summary>
    public enum PurchaseMethod
    {
        None,
        Unity_IAP,
        WP_MG
    }
    public enum PaymentGiveType
    {
        Gold = 0,
        HeartLimit = 3
    };
    /// <summary>
    /// One store product for one purchase method, with its price, coin grant and back-reference to
    /// its PaymentItem.
    /// </summary>
    public class PaymentSubItem
    {
        public string ProductId { get; set; }

        public string PriceStr { get; set; }

        public float Price { get; set; }

        public PurchaseMethod PayType { get; set; }

        public int GiveCoins { get; set; }

        /// <summary>
        /// Ordering rank copied from the product map by RefreshAvailableProducts; it stays 0 until
        /// then.
        /// </summary>
        public int Order { get; set; }
        public PaymentItem PayItem;

        /// <summary>
        /// Maximum heart count to set on purchase, not an increment.
        /// </summary>
        public int AddMaxHeartCount = 0;

        public string SdkPayType { get; set; }
    }
    /// <summary>
    /// A purchasable entry identified by PayIndex, holding at most one sub-item per purchase
    /// method.
    /// </summary>
    public class PaymentItem
    {
        public PaymentItem()
        {
            this.SubItems = new Dictionary<PurchaseMethod, PaymentSubItem>();
        }
        public int PayIndex { get; set; }

        public string ItemName { get; set; }

        public Dictionary<PurchaseMethod, PaymentSubItem> SubItems { get; set; }

        public bool CoinPackage { get; set; }

        public string adjustKey { get; set; }
        public bool isSubscription { get; set; }
        public float Price {get;set;}
        /// <summary>
        /// Dictionary.Add throws when this item already has a sub-item for payType.
        /// </summary>
        public PaymentSubItem AddPaymentSubItem(string productId, string priceStr, float price, PurchaseMethod payType, int coins)
        {
            PaymentSubItem sub = new PaymentSubItem();
            sub.ProductId = productId;
            sub.PriceStr = priceStr;
            sub.Price = price;
            sub.GiveCoins = coins;
            sub.PayItem = this;
            sub.PayType = payType;
            this.SubItems.Add(payType, sub);
            return sub;
        }
        /// <summary>
        /// Throws KeyNotFoundException when the item has no sub-item for the manager's current
        /// method.
        /// </summary>
        public PaymentSubItem GetDefaultSubItem()
        {
            return this.SubItems[PaymentManager.GetInstance().PayingMethod];
        }
        /// <summary>
        /// Sub-item with the smallest Order, keeping the first one on ties, or null when there are
        /// none.
        /// </summary>
        public PaymentSubItem GetMinOrderSubItem()
        {
            PaymentSubItem min = null;
            foreach (PaymentSubItem item in SubItems.Values)
            {
                if (min == null)
                {
                    min = item;
                }
                else
                {
                    if (item.Order < min.Order)
                    {
                        min = item;
                    }
                }
            }
            return min;
        }
        /// <summary>
        /// Starts at 9999, so an item with no sub-items ranks as 9999 and any Order of 9999 or more
        /// is reported as 9999. Example: orders 12 and 5 give 5.
        /// </summary>
        public int GetMinSubOrder()
        {
            int min = 9999;
            foreach (PaymentSubItem item in SubItems.Values)
            {
                if(item.Order < min)
                {
                    min = item.Order;
                }
            }
            return min;
        }
    }
}
