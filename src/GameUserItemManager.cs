/*
 * Keeps the player's item inventory in four pools: normal counts indexed by item id, time-limited
 * entries with an end time, and free-box and pet items that live only in memory. The constructor
 * sets the static Instance and loads the normal and timed pools from DB. AddItem, UseItem,
 * RefreshItem and LoadItemFromServer change counts and call Save to write them back. GetItem, and
 * therefore UseItem, draws from the free-box pool first, then pet, then timed, then normal. Update
 * periodically drops expired timed entries and raises OnItemTimeOut, while per-source gain and use
 * totals build up until SubmitDataToAnalytics zeroes them.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameUserItemManager : BaseManager
{
    /// <summary>
    /// Counts the AddItem and UseItem calls recorded under a resource source since the last
    /// SubmitDataToAnalytics. A nonzero value is the only condition for that method to do any work.
    /// </summary>
    private int m_analyticsCounter;

    public static GameUserItemManager Instance;

    private float lastUpdateTime;

    /// <summary>
    /// The outer key is GlobalVars.ResourceSource at the time of the call and the inner key is the
    /// item. SubmitDataToAnalytics sets totals back to zero rather than removing them.
    /// </summary>
    private Dictionary<string, Dictionary<PurchasedItem, int>> m_itemsConsumeAnalyticsData = new Dictionary<string, Dictionary<PurchasedItem, int>>(); // 记录物品消耗量
    private Dictionary<string, Dictionary<PurchasedItem, int>> m_itemsGetAnalyticsData = new Dictionary<string, Dictionary<PurchasedItem, int>>(); // 记录物品获得量

    /// <summary>
    /// Holds one entry per PurchasedItem value below None, and the list index equals the item id.
    /// GetItem, AddItem, RefreshItem and GetItemCountByItemType rely on this when they index the
    /// list directly.
    /// </summary>
    private readonly List<GameUserItem> m_normalItems = new List<GameUserItem>();

    /// <summary>
    /// Can hold several entries for the same item, each with its own end time. Entries whose Count
    /// has dropped to 0 stay in memory but are not saved.
    /// </summary>
    private readonly List<GameUserItem> m_timerItems = new List<GameUserItem>();

    /// <summary>
    /// The free-box and pet pools are never written by Save. They empty only through their Clear
    /// methods or when the manager is rebuilt.
    /// </summary>
    private readonly List<GameUserItem> m_temporaryFreeboxItem = new List<GameUserItem>();

    private readonly List<GameUserItem> m_temporaryPetItem = new List<GameUserItem>();

    /// <summary>
    /// Scratch map used by SubmitDataToAnalytics to collect keys first, so the totals dictionaries
    /// are not changed while their keys are being enumerated.
    /// </summary>
    private Dictionary<string, List<PurchasedItem>> m_tmp = new Dictionary<string, List<PurchasedItem>>();



    /// <summary>
    /// Receives the list of expired timed entries before they are removed. That list is cleared
    /// right after the call, so handlers must copy it if they need to keep it.
    /// </summary>
    public event Action<List<GameUserItem>> OnItemTimeOut;

    /// <summary>
    /// Because Instance is assigned before loading, Reload and ReLoad replace the singleton just by
    /// constructing a new object. The old instance's temporary items and analytics totals are lost.
    /// </summary>
    public GameUserItemManager()
    {
        Instance = this;
        ReloadItemData();
    }

    public override void Reload()
    {
        Instance = null;
        new GameUserItemManager();
    }

    /// <summary>
    /// Any value without a case, None included, yields an empty string.
    /// </summary>
    public static string GetItemString(PurchasedItem item)
    {
        string s = string.Empty;
        switch (item)
        {
            case PurchasedItem.ItemPreGame_AddBomb:
                s = "ItemPreGameBomb";
                break;
            case PurchasedItem.ItemPreGame_AddEatColor:
                s = "ItemPreGameRainBow";
                break;
            case PurchasedItem.ItemPreGame_PlusStep:
                s = "ItemPreGameStep";
                break;
            case PurchasedItem.ItemInGame_Exchange:
                s = "ItemInGameExchange";
                break;
            case PurchasedItem.ItemInGame_Hammer:
                s = "ItemInGameHammer";
                break;
            case PurchasedItem.ItemInGame_Resort:
                s = "ItemInGameResort";
                break;
            case PurchasedItem.ItemInGame_BuyStep:
                s = "ItemInGameBuyStep";
                break;
            case PurchasedItem.Item_AddOneHeart:
                s = "ItmeOneHeart";
                break;
            case PurchasedItem.Item_Hearts:
                s = "ItmeFullHeart";
                break;
            case PurchasedItem.ItemDrawChance:
                s = "ItemDrawChance";
                break;
            case PurchasedItem.Item_InfiniteHeart:
                s = "ItemInfiniteHeart";
                break;
            case PurchasedItem.Item_Challenge:
                s = "ItemChallenge";
                break;
            case PurchasedItem.ItemInGame_Rainbow:
                s = "ItemInGameRainbow";
                break;
        }
        return s;
    }

    public static void ReLoad()
    {
        Instance = null;
        new GameUserItemManager();
    }

    /// <summary>
    /// Clears the normal and timed pools but not the temporary ones. The normal pool is rebuilt
    /// from the "FreeItems" int array, which defaults to all zeros when the key is missing. Timed
    /// entries come from "TimerItems", a '$'-separated list of "id|count|endtime" strings, so an
    /// entry like "3|2|…" becomes item 3 with count 2.
    /// </summary>
    public void ReloadItemData()
    {
        m_timerItems.Clear();
        m_normalItems.Clear();
        int[] itemcount = new int[PurchasedItem.None.ToInt()];
        if (DB.HasKey("FreeItems"))
        {
            itemcount = DB.GetIntArray("FreeItems", 0, PurchasedItem.None.ToInt());
        }

        // Writing the array back makes sure the key exists before its string form is copied into
        // LocalUser.Current.FreeItems at the end.
        DB.SetIntArray("FreeItems", itemcount);

        for (int item = 0; item < itemcount.Length; item++)
        {
            m_normalItems.Add(new GameUserItem
            {
                Count = itemcount[item],
                Type = UserItemType.Normal,
                Item = (PurchasedItem)item
            });
        }
        var t = new List<string>();
        if (DB.HasKey("TimerItems"))
        {
            t= DB.GetStringArray("TimerItems", '$').ToList();
            foreach (var timetems in t)
            {
                var tt = timetems.Split('|');
                m_timerItems.Add(new GameUserItem
                {
                    Item = (PurchasedItem)tt[0].ToInt(),
                    Count = tt[1].ToInt(),
                    EndTime = tt[2].ToDate(),
                    Type = UserItemType.Time
                });
            }
        }

        LocalUser.Current.FreeItems = DB.GetString("FreeItems");
    }

    /// <summary>
    /// The item id is taken from the array index. The timed and temporary pools are left untouched,
    /// and Save then stores the new counts.
    /// </summary>
    public void LoadItemFromServer(int[] items)
    {
        m_normalItems.Clear();
        for (int i = 0; i < items.Length; i++)
        {
            m_normalItems.Add(new GameUserItem
            {
                Count = items[i],
                Type = UserItemType.Normal,
                Item = (PurchasedItem)i
            });
        }
        Save();
    }

    /// <summary>
    /// Returns the first free-box or pet entry with Count above 0, then the timed entry closest to
    /// expiry. Otherwise it returns the normal entry even when its Count is 0, and null only when
    /// the id falls outside the normal list.
    /// </summary>
    public GameUserItem GetItem(PurchasedItem item)
    {
        GameUserItem myitem = null;
        if (m_temporaryFreeboxItem.Count > 0)
        {
            myitem = m_temporaryFreeboxItem.FirstOrDefault(p => p.Item == item && p.Count > 0);
            if (myitem != null)
            {
                return myitem;
            }
        }

        if (m_temporaryPetItem.Count>0)
        {
            myitem = m_temporaryPetItem.FirstOrDefault(p => p.Item == item && p.Count > 0);
            if (myitem !=null)
            {
                return myitem;
            }
        }

        if (m_timerItems.Count > 0)
        {
            myitem = GetTimeItem(item);
            if (myitem!=null)
            {
                return myitem;
            }
        }
        int id = (int) item;
        if (0 <= id && id < m_normalItems.Count)
            return m_normalItems[id];
        return null;
    }

    /// <summary>
    /// Among entries with Count above 0, keeps the one with the least time left, so the
    /// soonest-expiring entry is spent first. For example, with hammers at 2h and 5h left, the 2h
    /// entry is chosen. Ties keep the earlier entry because the comparison is strict.
    /// </summary>
    public GameUserItem GetTimeItem(PurchasedItem item)
    {
        GameUserItem result = null;
        for (int i = 0; i < m_timerItems.Count; i++)
        {
            GameUserItem info = m_timerItems[i];
            if (info.Item == item && info.Count > 0)
            {
                if (result == null)
                {
                    result = info;
                }
                else if (result.LeftTime > info.LeftTime)
                {
                    result = info;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Adds to an existing entry for the item even if its Count is 0, so this pool holds at most
    /// one entry per item. AddTemporaryPetItem below works the same way on the pet pool.
    /// </summary>
    public void AddTemporaryFreeBoxItem(PurchasedItem item, int count = 1)
    {
        var tmp=m_temporaryFreeboxItem.FirstOrDefault(p => p.Item == item);
        if (tmp!=null)
        {
            tmp.Count += count;
        }
        else
        {
            m_temporaryFreeboxItem.Add(new GameUserItem
            {
                Count = count,
                Item = item,
                Type = UserItemType.FreeBox
            });
        }
    }

    public void AddTemporaryPetItem(PurchasedItem item, int count = 1)
    {
        var tmp = m_temporaryPetItem.FirstOrDefault(p => p.Item == item);
        if (tmp != null)
        {
            tmp.Count += count;
        }
        else
        {
            m_temporaryPetItem.Add(new GameUserItem
            {
                Count = count,
                Item = item,
                Type = UserItemType.PetItem
            });
        }
    }

    /// <summary>
    /// Counts come out in item-id order, the same layout LoadItemFromServer accepts.
    /// </summary>
    public int[] GetNormalItems()
    {
        return m_normalItems.Select(p => p.Count).ToArray();
    }

    public void ClearTemporaryFreeBoxItem()
    {
        m_temporaryFreeboxItem.Clear();
    }

    public void ClearTemporaryPetItem()
    {
        m_temporaryPetItem.Clear();
    }

    /// <summary>
    /// Infinite hearts and timed rainbow pre-game items bypass the inventory and return before
    /// analytics and Save. Otherwise a positive timelimit, measured in hours, adds a new timed
    /// entry, and zero adds count to the normal entry.
    /// </summary>
    public void AddItem(PurchasedItem item, int count = 1, int timelimit = 0)
    {
        switch (item)
        {
            case PurchasedItem.Item_InfiniteHeart:
                // For example, count 2 with timelimit 3 passes 6 to StartFreeHeart1.
                int heartTime = timelimit * count;
                HeartManager.StartFreeHeart1(heartTime);
                return;
            case PurchasedItem.ItemPreGame_AddEatColor:
                if (timelimit > 0)
                {
                    ItemTimeLimitManager.Instance.SetItemTimeLimit(item, timelimit);
                    return;
                }
                break;
        }

        Debug.Log("AddItem Item = " + item.ToString() + " count = " + count + " timelimit=" + timelimit);
        if (timelimit > 0)
        {
            // Each timed grant adds its own entry rather than merging, so two grants of the same
            // item keep separate end times.
            m_timerItems.Add(new GameUserItem
           {
               Count = count,
               EndTime = GlobalVars.TimeUtcNow.AddHours(timelimit),
               Item = item,
               Type = UserItemType.Time
           });
        }
        else
        {
            var tmp = m_normalItems[(int)item];
            tmp.Count += count;
        }

        // Recording happens only while ResourceSource is non-empty, and it stays set until
        // SubmitDataToAnalytics clears it.
        if (string.IsNullOrEmpty(GlobalVars.ResourceSource)==false) // 添加记录行为
        {
            m_analyticsCounter++;
            if (m_itemsGetAnalyticsData.ContainsKey(GlobalVars.ResourceSource) == true) // 已经有用于记录行为的项目-item字典
            {
                if (m_itemsGetAnalyticsData[GlobalVars.ResourceSource].ContainsKey(item) == true) // 已经有道具数据
                {
                    m_itemsGetAnalyticsData[GlobalVars.ResourceSource][item] += count;
                }
                else
                {
                    m_itemsGetAnalyticsData[GlobalVars.ResourceSource].Add(item, count); // 添加新道具
                }
            }
            else
            {
                m_itemsGetAnalyticsData.Add(GlobalVars.ResourceSource, new Dictionary<PurchasedItem, int> { { item, count } }); // 添加道具渠道的字典
            }
        }

        Save();
    }

    private int GetItemCount(PurchasedItem item, List<GameUserItem> list)
    {
        int result = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Item == item)
            {
                result += list[i].Count;
            }
        }
        return result;
    }

    /// <summary>
    /// Normal and timed counts are always included. Free-box and pet counts are added only in the
    /// three game-mode flows, so outside a level they are left out.
    /// </summary>
    public int GetItemCount(PurchasedItem item)
    {
        int result = GetItemCount(item, m_normalItems);
        result += GetItemCount(item, m_timerItems);
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal ||
            GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
             GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            result += GetItemCount(item, m_temporaryFreeboxItem);
            result += GetItemCount(item, m_temporaryPetItem);
        }
        return result;
    }

    /// <summary>
    /// For the Time, FreeBox and PetItem types this returns only the first matching entry, not a
    /// sum over several timed entries. It returns 0 when no entry matches.
    /// </summary>
    public int GetItemCountByItemType(PurchasedItem item, UserItemType type)
    {
        switch (type)
        {
            case UserItemType.Normal:
                return m_normalItems[(int)item].Count;
            case UserItemType.Time:
                var tmp = m_timerItems.FirstOrDefault(p => p.Item == item);
                if (tmp!=null)
                {
                    return tmp.Count;
                }
                break;
            case UserItemType.FreeBox:
                var tmp1 = m_temporaryFreeboxItem.FirstOrDefault(p => p.Item == item);
                if (tmp1 != null)
                {
                    return tmp1.Count;
                }
                break;
            case UserItemType.PetItem:
                var tmp2 = m_temporaryPetItem.FirstOrDefault(p => p.Item == item);
                if (tmp2 != null)
                {
                    return tmp2.Count;
                }
                break;
        }
        return 0;
    }

    public int GetItemCountByItemType(UserItemType type)
    {
        switch (type)
        {
            case UserItemType.Normal:
                return m_normalItems.Sum(p => p.Count);
            case UserItemType.Time:
                return m_timerItems.Sum(p => p.Count);
            case UserItemType.FreeBox:
                return m_temporaryFreeboxItem.Sum(p => p.Count);
            case UserItemType.PetItem:
                return m_temporaryPetItem.Sum(p => p.Count);
        }
        return 0;
    }

    /// <summary>
    /// Sets the normal count outright instead of adding to it, then saves. No analytics are
    /// recorded.
    /// </summary>
    public void RefreshItem(PurchasedItem item, int count = 1)
    {
        var tmp = m_normalItems[(int) item];
        tmp.Count = count;
        Save();
    }

    /// <summary>
    /// Timed entries come first, grouped by each store item's BagOrder and sorted by time left
    /// within an item, and expired entries are skipped. Then come normal items with a positive
    /// count that are store items or have a positive BagOrder, ordered by BagOrder.
    /// </summary>
    public List<GameUserItem> GetBagItems()
    {
        var result = new List<GameUserItem>();
        foreach (var item in CapsConfig.GameItems.Where(p => p.IsStore).OrderBy(p=>p.BagOrder))
        {
            result.AddRange(m_timerItems.Where(
                p => p.Item == item.Item && p.LeftTime > TimeSpan.Zero &&p.Count>0).OrderBy(p=>p.LeftTime));
        }

        var tmp = m_normalItems.Where(p => (p.ItemData.IsStore || p.ItemData.BagOrder>0) && p.Count > 0).OrderBy(p=>p.ItemData.BagOrder).ToList();
        result.AddRange(tmp);
        return result;
    }

    /// <summary>
    /// Spends from the single entry GetItem picks and never splits a request across pools. For
    /// example, with 1 free-box hammer and 5 normal hammers, asking for 2 selects the free-box
    /// entry and returns false.
    /// </summary>
    public bool UseItem(PurchasedItem item, int count = 1)
    {
        if (item == PurchasedItem.None)
        {
            return false;
        }
        GameUserItem tmp = GetItem(item);
        if (tmp == null)
        {
            return false;
        }
        if (tmp.Count >= count)
        {
            tmp.Count -= count;

            // Timed and normal items drive mission progress, usage statistics, analytics and Save.
            // Pet items reset the pet's collected power instead. Free-box items are only
            // decremented and are not saved.
            if (tmp.Type == UserItemType.Time || tmp.Type == UserItemType.Normal)
            {
                // Mission progress always advances by 1 per call, while UsedItems grows by count.
                MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.UseItem, 1, (int)item);
                Match3Application.Singleton.SubmitUseItemData(item.ToString());
                LocalUser.Current.GameStatistics.UsedItems[(int)item] += count; // 记录使用的道具数量
                if (string.IsNullOrEmpty(GlobalVars.ResourceSource)==false) // 添加记录行为
                {
                    m_analyticsCounter++;
                    if (m_itemsConsumeAnalyticsData.ContainsKey(GlobalVars.ResourceSource) == true) // 已经有用于记录行为的项目-item字典
                    {
                        if (m_itemsConsumeAnalyticsData[GlobalVars.ResourceSource].ContainsKey(item) == true) // 已经有道具数据
                        {
                            m_itemsConsumeAnalyticsData[GlobalVars.ResourceSource][item] += count;
                        }
                        else
                        {
                            m_itemsConsumeAnalyticsData[GlobalVars.ResourceSource].Add(item, count); // 添加新道具
                        }
                    }
                    else
                    {
                        m_itemsConsumeAnalyticsData.Add(GlobalVars.ResourceSource, new Dictionary<PurchasedItem, int> {{item, count}}); // 添加道具渠道的字典
                    }
                }
                Save();
            }
            else if (tmp.Type == UserItemType.PetItem)
            {
                PetObj pet = PetManager.Singleton.GetPetByItem(item);
                pet.collectPower = 0;
                MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.UsePetSkill, 1, (int)pet.petData.id);
            }

            if(FestivalManager.Instance.isFestivalMode)
            {
                // Festival analytics are reported once per unit used.
                for (int i = 0; i < count; i++)
                {
                    FestivalManager.Instance.ItemConsumeAnalytics();
                }
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Gathers every positive total per source and then zeroes it in a second pass, first for use
    /// totals and then for gain totals; keys are kept. Resetting ResourceSource afterwards stops
    /// further recording until a new source is set.
    /// </summary>
    public void SubmitDataToAnalytics()
    {
        if (m_analyticsCounter > 0)
        {
            foreach (string source in m_itemsConsumeAnalyticsData.Keys) { // 统计非0数值
                foreach (PurchasedItem item in m_itemsConsumeAnalyticsData[source].Keys) {
                    if (m_itemsConsumeAnalyticsData[source][item] > 0) {
                        if(m_tmp.ContainsKey(source))
                        {
                            m_tmp[source].Add(item);
                        }    
                        else
                        {
                            m_tmp.Add(source, new List<PurchasedItem>() { item });
                        }
                    }
                }
            }
            
            foreach (var source in m_tmp.Keys)
            {
                foreach (var item in m_tmp[source])
                {
                    m_itemsConsumeAnalyticsData[source][item] = 0;
                }
            }
            m_tmp.Clear();

            foreach (string source in m_itemsGetAnalyticsData.Keys) { // 统计非0数值
                foreach (PurchasedItem item in m_itemsGetAnalyticsData[source].Keys) {
                    if (m_itemsGetAnalyticsData[source][item] > 0) {
                        if (m_tmp.ContainsKey(source))
                        {
                            m_tmp[source].Add(item);
                        }
                        else
                        {
                            m_tmp.Add(source, new List<PurchasedItem>() { item });
                        }
                    }
                }
            }

            foreach (var source in m_tmp.Keys)
            {
                foreach (var item in m_tmp[source])
                {
                    m_itemsGetAnalyticsData[source][item] = 0;
                }
            }
            m_tmp.Clear();

            m_analyticsCounter = 0;
            GlobalVars.ResourceSource = string.Empty;
        }
    }

    /// <summary>
    /// Writes only normal counts and timed entries with Count above 0; temporary pools are not
    /// saved. EndTime goes in through its default string form, which ReloadItemData reads back with
    /// ToDate. When no timed entries remain the key is deleted, so ReloadItemData skips it.
    /// </summary>
    public void Save()
    {
        int[] normal = new int[PurchasedItem.None.ToInt()];
        var time = new List<string>();

        foreach (var item in m_normalItems)
        {
            if (item.Type == UserItemType.Normal)
            {
                normal[item.Item.ToInt()] = item.Count;
            }
        }


        foreach (var item in m_timerItems)
        {
            if (item.Count > 0)
            {
                time.Add(item.Item.ToInt() + "|" + item.Count + "|" + item.EndTime);
            }
        }
        DB.SetIntArray("FreeItems", normal);
        if (time.Count > 0)
        {
            DB.SetStringArray("TimerItems", '$', time.ToArray());
        }
        else
        {
            DB.DeleteKey("TimerItems");
        }
        DB.Save();
    }



    public void Update()
    {
        // Runs at most once per 60 seconds of Timer.GetSysTimeSinceStartUp. Because lastUpdateTime
        // starts at 0, calls in the first 60 seconds return early.
        if (Timer.GetSysTimeSinceStartUp() - lastUpdateTime<= 60 )
        {
            return;
        }
        lastUpdateTime = Timer.GetSysTimeSinceStartUp();
        bool change = false;
		for (int i = 0; i < m_timerItems.Count; i++) 
		{
			GameUserItem info = m_timerItems [i];
			// LeftTime is also zero for entries that never got an end time, so the MinValue check
			// keeps those from being treated as expired.
			if (info.EndTime != DateTime.MinValue && info.LeftTime == TimeSpan.Zero) 
			{
				change = true;
				m_removeitems.Add (info);
			}
		}
		// Handlers are notified before removal, and the change is then saved so expired entries do
		// not come back on reload.
		if (change) 
		{
            if (OnItemTimeOut != null)
            {
                OnItemTimeOut(m_removeitems);
            }
            foreach (var remove in m_removeitems)
            {
                m_timerItems.Remove(remove);
            }
            m_removeitems.Clear();
			Save ();
		}
    }
    /// <summary>
    /// Reused buffer for expired entries, passed to OnItemTimeOut and cleared after each removal
    /// pass.
    /// </summary>
    private List<GameUserItem> m_removeitems = new List<GameUserItem>();
    /// <summary>
    /// One inventory entry. Its Type records which pool it belongs to, and that decides how UseItem
    /// and Save treat it.
    /// </summary>
    public class GameUserItem
    {
        public PurchasedItem Item { get; set; }

        public int Count { get; set; }

        public UserItemType Type { get; set; }

        /// <summary>
        /// Clamped at zero and always zero for non-Time entries. For example, an EndTime 90 minutes
        /// ahead gives 1:30.
        /// </summary>
        public TimeSpan LeftTime
        {
            get
            {
                if (Type==UserItemType.Time)
                {
                    var now = EndTime - GlobalVars.TimeUtcNow;
                    if (now > TimeSpan.Zero)
                    {
                        return now;
                    }
                    return TimeSpan.Zero;
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Indexes CapsConfig.GameItems by the item's numeric value.
        /// </summary>
        public GameItem ItemData { get { return CapsConfig.GameItems[(int)Item]; } }

        public DateTime EndTime { get; set; }
    }


    /// <summary>
    /// Only Normal and Time entries are persisted by Save; PetItem and FreeBox entries exist only
    /// in memory.
    /// </summary>
    public enum UserItemType
    {
        Normal,
        Time,
        PetItem,
        FreeBox,
    }

}
