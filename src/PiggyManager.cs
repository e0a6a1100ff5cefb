/*
 * Keeps the piggy bank's tier, coins and full-time in memory, and every setter writes straight to
 * DB, so the stored state follows each assignment. IsCanOpenPiggy rebuilds that state from DB and
 * stage progress, and resets coins when a full bank's time limit has run out. AddCoinToPiggy fills
 * the bank from stage stars, and OpenFreePiggy and OpenPiggy grant or record an opening and then
 * return to an empty Free tier. ClearPiggy empties the bank without changing the tier. Every
 * per-tier value is looked up in PiggyConfig by CurrType, so a tier missing from that map makes
 * those lookups throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class PiggyManager : BaseManager
{
	public const string KEY_PIGGY_TYPE = "KEY_PIGGY_TYPE";

	public const string KEY_PIGGY_COIN = "KEY_PIGGY_COIN";

	public const string KEY_PIGGY_OPEN_TIME = "KEY_PIGGY_OPEN_TIME";

	public const string KEY_ALREADY_MIN_COIN = "KEY_ALREADY_MIN_COIN";

	public const string KEY_PIGGY_DAILY_PUSH = "KEY_PIGGY_DAILY_PUSH";

	public const string KEY_PIGGY_RESET_TIMES = "KEY_PIGGY_RESET_TIMES";

	public static PiggyManager Instance;

	public const string KEY_ServerFlag = "OpenPiggy";

	/// <summary>
	/// IsCanOpenPiggy sets this when it finds the time limit expired; while it is true GetCountDown
	/// returns zero, and nothing in this class sets it back to false.
	/// </summary>
	public bool IsClearCountDown;

	private int currCoin;

	private PiggyType currType;

	private DateTime openTime;

	private bool isPiggyOpen;

	private bool alreadyMinCoin;

	public Dictionary<PiggyType, PiggyData> PiggyConfig;

	private int piggyResetTimes;

	public int CurrCoin
	{
		get
		{
			return currCoin;
		}
		set
		{
			currCoin = value;
			DB.SetInt("KEY_PIGGY_COIN", currCoin);
		}
	}

	public PiggyType CurrType
	{
		get
		{
			return currType;
		}
		set
		{
			currType = value;
			DB.SetInt("KEY_PIGGY_TYPE", (int)currType);
		}
	}

	public DateTime OpenTime
	{
		get
		{
			return openTime;
		}
		set
		{
			openTime = value;
			DB.SetString("KEY_PIGGY_OPEN_TIME", Convert.ToString(openTime));
		}
	}

	public bool IsPiggyOpen
	{
		get
		{
			// Any server flag value other than 1 hides the bank, whatever the field holds.
			if (ServerFlag.Instance.GetIntFlag("OpenPiggy", 1) != 1)
			{
				return false;
			}
			return isPiggyOpen;
		}
		set
		{
			isPiggyOpen = value;
		}
	}

	public int FinishLevelTimes { get; set; }

	public bool AlreadyMinCoin
	{
		get
		{
			return alreadyMinCoin;
		}
		set
		{
			alreadyMinCoin = value;
			int value2 = 0;
			if (value)
			{
				value2 = 1;
			}
			DB.SetInt("KEY_ALREADY_MIN_COIN", value2);
		}
	}

	public bool ThisLevelCanOpen { get; set; }

	public bool IsCoinAdd { get; set; }

	public int PiggyResetTimes
	{
		get
		{
			return piggyResetTimes;
		}
		set
		{
			piggyResetTimes = value;
			DB.SetInt("KEY_PIGGY_RESET_TIMES", value);
		}
	}

	public bool PushOnLogin { get; set; }

	public bool PushOnFull { get; set; }

	/// <summary>
	/// Registers this object as the singleton and loads its state; a second construction while
	/// Instance is set throws.
	/// </summary>
	public PiggyManager()
	{
		if (Instance == null)
		{
			Instance = this;
			Init();
			return;
		}
		throw new Exception("重复的单例!");
	}

	public override void Reload()
	{
		// Instance must be cleared first or the constructor would throw; the new object assigns
		// itself to Instance, so discarding the reference loses nothing.
		Instance = null;
		new PiggyManager();
	}

	private void Init()
	{
		// With the feature off, the config is never loaded and PiggyConfig stays null;
		// IsCanOpenPiggy and GetOpenState test the same flag before using it.
		if (!GameEnviroment.Instance.OpenPiggy)
		{
			IsPiggyOpen = false;
			return;
		}
		LoadPiggyData();
		AlreadyMinCoin = DB.GetInt("KEY_ALREADY_MIN_COIN", 0) > 0;
		PiggyConfig = CapsConfig.Instance.PiggyConfigMap;
		FinishLevelTimes = 0;
		PiggyResetTimes = DB.GetInt("KEY_PIGGY_RESET_TIMES", 0);
	}

	/// <summary>
	/// Rebuilds tier, coins and visibility from DB against player progress. A tier counts as
	/// reached once FinishedStageCount is at least openLevel - 1, so openLevel 10 needs 9 finished
	/// stages.
	/// </summary>
	public void IsCanOpenPiggy()
	{
		if (!GameEnviroment.Instance.OpenPiggy)
		{
			IsPiggyOpen = false;
		}
		else if (LocalUser.Current.FinishedStageCount < PiggyConfig[PiggyType.Free].openLevel - 1)
		{
			CurrType = PiggyType.Null;
			CurrCoin = 0;
			DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
			IsPiggyOpen = false;
		}
		else
		{
			// A stored Finish keeps the bank hidden with no coins, and a stored Null starts an
			// empty Free bank and shows it.
			CurrType = (PiggyType)DB.GetInt("KEY_PIGGY_TYPE", 0);
			if (CurrType == PiggyType.Finish)
			{
				CurrCoin = 0;
				DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
				IsPiggyOpen = false;
			}
			else if (CurrType == PiggyType.Null)
			{
				CurrType = PiggyType.Free;
				CurrCoin = 0;
				DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
				IsPiggyOpen = true;
			}
			else if (LocalUser.Current.FinishedStageCount >= PiggyConfig[CurrType].openLevel - 1)
			{
				CurrCoin = DB.GetInt("KEY_PIGGY_COIN", 0);
				if (IsPiggyFull())
				{
					// The full-time is read back; if none is stored, the bank has just been found
					// full, so the countdown starts now.
					OpenTime = Convert.ToDateTime(DB.GetString("KEY_PIGGY_OPEN_TIME", Convert.ToString(DateTime.MinValue)));
					if (OpenTime == DateTime.MinValue)
					{
						OpenTime = GlobalVars.TimeUtcNow;
					}
					else if ((new TimeSpan(PiggyConfig[CurrType].timeLimit, 0, 0, 0) - (GlobalVars.TimeUtcNow - OpenTime)).TotalDays <= 0.0)
					{
						// The limit is in days: with timeLimit 3 and OpenTime 3 days 2 hours ago,
						// the remainder is -2 hours, so the coins are wiped and a new period
						// starts from now.
						IsClearCountDown = true;
						CurrCoin = 0;
						OpenTime = GlobalVars.TimeUtcNow;
					}
				}
				else
				{
					DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
				}
				IsPiggyOpen = true;
			}
			else
			{
				CurrCoin = 0;
				DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
				IsPiggyOpen = false;
			}
		}
	}

	public void LoadPiggyData()
	{
		CapsConfig.Instance.LoadPiggyConfig();
	}

	/// <summary>
	/// Converts stage stars to coins at the tier rate and caps the total at maxCoin. With rate 10
	/// and maxCoin 500, 480 coins plus 3 stars gives 510, which is stored as 500, and the full
	/// events fire. They fire on every call that reaches the cap.
	/// </summary>
	public void AddCoinToPiggy(int stars)
	{
		CurrCoin += stars * PiggyConfig[CurrType].stars;
		if (CurrCoin >= PiggyConfig[CurrType].maxCoin)
		{
			CurrCoin = PiggyConfig[CurrType].maxCoin;
			AnalyticsEvent.Custom("Piggy:Full_stock");
			switch (CurrType)
			{
			case PiggyType.Free:
				AnalyticsEvent.Custom("Piggy:full_level0");
				break;
			case PiggyType.Level1:
				AnalyticsEvent.Custom("Piggy:full_level1");
				break;
			case PiggyType.Level2:
				AnalyticsEvent.Custom("Piggy:full_level2");
				break;
			case PiggyType.Level3:
				AnalyticsEvent.Custom("Piggy:full_level3");
				break;
			}
		}
		IsCoinAdd = true;
	}

	public int GetStarsToCoin(int stars)
	{
		return stars * PiggyConfig[CurrType].stars;
	}

	/// <summary>
	/// Grants the full or not-full item reward and then the coins. This order is required because
	/// OpenPiggy, called last, zeroes CurrCoin and resets the tier that both grants read.
	/// </summary>
	public void OpenFreePiggy()
	{
		GlobalVars.ResourceSource = "Piggy";
		if (IsPiggyFull())
		{
			foreach (KeyValuePair<PurchasedItem, int> item in PiggyConfig[CurrType].fullReward)
			{
				GameUserItemManager.Instance.AddItem(item.Key, item.Value, 0);
			}
		}
		else
		{
			foreach (KeyValuePair<PurchasedItem, int> item2 in PiggyConfig[CurrType].unFullReward)
			{
				GameUserItemManager.Instance.AddItem(item2.Key, item2.Value, 0);
			}
		}
		PaymentManager.GetInstance().AddCoins(CurrCoin, true);
		OpenPiggy();
	}

	/// <summary>
	/// Logs the opening, then resets to an empty Free bank and reruns IsCanOpenPiggy. That rerun
	/// reads back the Free tier just written to DB and shows the bank once Free's openLevel is
	/// reached.
	/// </summary>
	public void OpenPiggy()
	{
		AnalyticsEvent.Custom("Piggy:Open_piggy");
		// Paid tiers also log the purchase source; both push flags can log together, and when
		// neither is set the window event is logged.
		if (CurrType != PiggyType.Free)
		{
			if (PushOnFull || PushOnLogin)
			{
				if (PushOnLogin)
				{
					AnalyticsEvent.Custom("Piggy:Login_purchase");
				}
				if (PushOnFull)
				{
					AnalyticsEvent.Custom("Piggy:mainscreen_purchase");
				}
			}
			else
			{
				AnalyticsEvent.Custom("Piggy:window_purchase");
			}
		}
		// The full and not-full branches log different events only for the Free tier; paid tiers
		// log the same events either way.
		if (IsPiggyFull())
		{
			switch (CurrType)
			{
			case PiggyType.Free:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level0");
				AnalyticsEvent.Custom("Piggy:Full_open_level0");
				break;
			case PiggyType.Level1:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level1");
				AnalyticsEvent.Custom("Piggy:purchase:5.99");
				AnalyticsEvent.Custom("Piggy:purchase_level1:5.99");
				break;
			case PiggyType.Level2:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level2");
				AnalyticsEvent.Custom("Piggy:purchase:14.99");
				AnalyticsEvent.Custom("Piggy:purchase_level2:14.99");
				break;
			case PiggyType.Level3:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level3");
				AnalyticsEvent.Custom("Piggy:purchase:49.99");
				AnalyticsEvent.Custom("Piggy:purchase_level3:49.99");
				break;
			}
		}
		else
		{
			switch (CurrType)
			{
			case PiggyType.Free:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level0");
				AnalyticsEvent.Custom("Piggy:Not_full_open_level0");
				break;
			case PiggyType.Level1:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level1");
				AnalyticsEvent.Custom("Piggy:purchase:5.99");
				AnalyticsEvent.Custom("Piggy:purchase_level1:5.99");
				break;
			case PiggyType.Level2:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level2");
				AnalyticsEvent.Custom("Piggy:purchase:14.99");
				AnalyticsEvent.Custom("Piggy:purchase_level2:14.99");
				break;
			case PiggyType.Level3:
				AnalyticsEvent.Custom("Piggy:Open_piggy_level3");
				AnalyticsEvent.Custom("Piggy:purchase:49.99");
				AnalyticsEvent.Custom("Piggy:purchase_level3:49.99");
				break;
			}
		}
		CurrCoin = 0;
		DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
		CurrType = PiggyType.Free;
		AlreadyMinCoin = false;
		PiggyResetTimes = 0;
		PushOnFull = false;
		PushOnLogin = false;
		IsCanOpenPiggy();
	}

	/// <summary>
	/// Empties the bank and counts the reset, but keeps CurrType, unlike OpenPiggy, which returns
	/// to Free.
	/// </summary>
	public void ClearPiggy()
	{
		PiggyResetTimes++;
		CurrCoin = 0;
		DB.DeleteKey("KEY_PIGGY_OPEN_TIME");
		FinishLevelTimes = 0;
		AlreadyMinCoin = false;
	}

	public string GetCoinText()
	{
		if (CurrCoin < PiggyConfig[CurrType].maxCoin)
		{
			return CurrCoin.ToString();
		}
		return "已满";
	}

	/// <summary>
	/// Fill fraction for the UI, so 250 of 500 gives 0.5; if maxCoin is 0, the float division gives
	/// infinity or NaN instead of throwing.
	/// </summary>
	public float GetCoinSlider()
	{
		return (float)CurrCoin / (float)PiggyConfig[CurrType].maxCoin;
	}

	public float GetCanOpenSlider()
	{
		return (float)PiggyConfig[CurrType].minOpenCoin / (float)PiggyConfig[CurrType].maxCoin;
	}

	public int GetMaxCoin()
	{
		return PiggyConfig[CurrType].maxCoin;
	}

	public int GetMinOpenCoin()
	{
		return PiggyConfig[CurrType].minOpenCoin;
	}

	public float GetPiggyPrice()
	{
		return PiggyConfig[CurrType].price;
	}

	public bool IsCanOpen()
	{
		return CurrCoin >= PiggyConfig[CurrType].minOpenCoin;
	}

	public bool IsPiggyFull()
	{
		return CurrCoin >= PiggyConfig[CurrType].maxCoin;
	}

	/// <summary>
	/// Returns the time left before a full bank resets. With timeLimit 3 and 1 day 6 hours since
	/// OpenTime, it returns 1 day 18 hours. A bank that is not full, an expired limit or a set
	/// IsClearCountDown all return zero.
	/// </summary>
	public TimeSpan GetCountDown()
	{
		if (!IsPiggyFull() || IsClearCountDown)
		{
			return TimeSpan.Zero;
		}
		TimeSpan timeSpan = new TimeSpan(PiggyConfig[CurrType].timeLimit, 0, 0, 0) - (GlobalVars.TimeUtcNow - Instance.OpenTime);
		if (timeSpan.CompareTo(TimeSpan.Zero) <= 0)
		{
			return TimeSpan.Zero;
		}
		return timeSpan;
	}

	public Dictionary<PurchasedItem, int> GetRewardItem()
	{
		if (IsPiggyFull())
		{
			return PiggyConfig[CurrType].fullReward;
		}
		return PiggyConfig[CurrType].unFullReward;
	}

	public Dictionary<PurchasedItem, int> GetCanOpenRewardItem()
	{
		return PiggyConfig[CurrType].unFullReward;
	}

	public int GetRewardsCount()
	{
		return PiggyConfig[CurrType].fullReward.Count;
	}

	/// <summary>
	/// Returns true only for paid tiers, on the stage just before the tier's openLevel, and only
	/// when no open time is stored; openLevel 20 with level 19 gives true. The range test relies on
	/// PiggyType order, with Free and Max as the bounds.
	/// </summary>
	public bool GetOpenState(int level)
	{
		if (!GameEnviroment.Instance.OpenPiggy)
		{
			return false;
		}
		if (CurrType <= PiggyType.Free || CurrType >= PiggyType.Max)
		{
			return false;
		}
		ThisLevelCanOpen = false;
		if (level == PiggyConfig[CurrType].openLevel - 1)
		{
			OpenTime = Convert.ToDateTime(DB.GetString("KEY_PIGGY_OPEN_TIME", Convert.ToString(DateTime.MinValue)));
			if (OpenTime == DateTime.MinValue)
			{
				ThisLevelCanOpen = true;
			}
		}
		return ThisLevelCanOpen;
	}

	/// <summary>
	/// Builds the opening reward list: a gold entry of CurrCoin first, then one item entry per pair
	/// from the full or not-full table.
	/// </summary>
	public GameRewards GetPiggyRewards()
	{
		GameRewards gameRewards = new GameRewards();
		List<GameRewards.RewardValue> items = gameRewards.Items;
		GameRewards.RewardValue item = new GameRewards.RewardValue
		{
			Type = GameRewardType.Gold,
			Value = CurrCoin
		};
		items.Add(item);
		if (IsPiggyFull())
		{
			{
				foreach (KeyValuePair<PurchasedItem, int> item2 in PiggyConfig[CurrType].fullReward)
				{
					List<GameRewards.RewardValue> items2 = gameRewards.Items;
					item = new GameRewards.RewardValue
					{
						Type = GameRewardType.Item,
						ItemId = item2.Key,
						Value = item2.Value
					};
					items2.Add(item);
				}
				return gameRewards;
			}
		}
		foreach (KeyValuePair<PurchasedItem, int> item3 in PiggyConfig[CurrType].unFullReward)
		{
			List<GameRewards.RewardValue> items3 = gameRewards.Items;
			item = new GameRewards.RewardValue
			{
				Type = GameRewardType.Item,
				ItemId = item3.Key,
				Value = item3.Value
			};
			items3.Add(item);
		}
		return gameRewards;
	}

	/// <summary>
	/// Queues the push window and sets PushOnLogin, which OpenPiggy reads for its analytics and
	/// then clears.
	/// </summary>
	public void PushPiggyMessage()
	{
		MapPopManager.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIPiggyPush>(), 5);
		PushOnLogin = true;
	}
}
