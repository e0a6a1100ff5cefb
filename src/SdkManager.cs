/*
 * Bridges the game to a native Android class: requests go out as static Java calls on the class
 * named in InitAD, and results come back through the public On* methods, which invoke and then
 * clear the callbacks stored by PlayVideoAd and Pay. InitUM parses the launch string into
 * GameDatas and starts analytics. OnPayResetByHuaWei restores a purchase recorded in DB, granting
 * coins or a gift bag's rewards and then wiping the record.
 */
using UnityEngine;
using System;

public class SdkManager : MonoBehaviour
{
	[HideInInspector]
	private static SdkManager _instance = null;

	private SdkManager()
	{
		
	}

	/// <summary>
	/// Created lazily on first access on a new persistent GameObject, so it survives scene loads.
	/// </summary>
	public static SdkManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject();
				go.name = "SdkManager";
				_instance = go.AddComponent<SdkManager>();
				DontDestroyOnLoad(go);
			}

			return _instance;
		}
	}

	private AndroidJavaClass _AJC;

	private void Awake()
	{
		_instance = gameObject.GetComponent<SdkManager>();
		DontDestroyOnLoad(gameObject);
	}
	
	private event Action<bool> AdPlayResult;
	private event Action<bool> PayResult;

	public void InitUM(string arg)
	{
		// Expects at least five '@'-separated fields in the order key, channel, ad flag, log
		// channel, version; fewer throws IndexOutOfRangeException.
		string[] args = arg.Split('@');
		string key = args[0];
		string channelId = args[1];
		string hasad = args[2];
		string channelidForLog = args[3];
		string version = args[4];
	
		GameDatas.ChannelStr = channelId;
		GameDatas.ChannelId = channelidForLog;
		GameDatas.version = version;
		GameDatas.UseAd = hasad;
		
		Umeng.Analytics.StartWithAppKeyAndChannelId(key, channelId);
	}

	public void InitAD(string Path)
	{
		// Every later bridge call goes through this class, so InitAD needs to run first; before it
		// _AJC is null.
		_AJC = new AndroidJavaClass(Path);
	}
	
	public void PlayBannerAd()
	{
		_AJC.CallStatic("PlayBannerAd");
	}
	
	public void RemoveBannerAd()
	{
		_AJC.CallStatic("RemoveBannerAd");
	}
	
	public void PlayInteractionAd()
	{
		_AJC.CallStatic("PlayInteractionAd");
	}
	
	public void PlayVideoAd(Action<bool> playResult)
	{
		// Callbacks accumulate until a result arrives; every pending one then gets the same
		// outcome and the event is cleared, so each fires at most once.
		AdPlayResult += playResult;
		_AJC.CallStatic("PlayVideoAd");
	}

	public void OnRewardADSuccess()
	{
		if (AdPlayResult != null)
		{
			AdPlayResult(true);
			AdPlayResult = null;
		}
	}

	public void OnRewardADFailed()
	{
		if (AdPlayResult != null)
		{
			AdPlayResult(false);
			AdPlayResult = null;
		}
	}
	
	public void Pay(float price,Action<bool> playResult)
	{
		PayResult += playResult;
		_AJC.CallStatic("Pay", price);
	}

	public void OnPaySuccess()
	{
		if (PayResult != null)
		{
			PayResult(true);
			PayResult = null;
		}
	}

	public void OnPayFailed()
	{
		if (PayResult != null)
		{
			PayResult(false);
			PayResult = null;
		}
	}
	public void CheckPayByHuaWei()
	{
	
		Debug.Log("调用华为查询");
		_AJC.CallStatic("checkPay");
	}

	public void OnPayResetByHuaWei()
	{
	
		// PayId of -1 means nothing pending; PayIsCoin 1 marks a coin pack worth PayGiveCoin, any
		// other value a gift bag matched by PayIndex.
		int id = DB.GetInt("PayId",-1);
		int isCoin = DB.GetInt("PayIsCoin");
		int coin = DB.GetInt("PayGiveCoin");
		
		Debug.Log("payId："+id+"---payIsCoin:"+isCoin+"---payGiveCoin:"+coin);
		
		if (id != -1)
		{
			if (isCoin==1)
			{
				int award = 0;
				award += coin;
				int currentCoins = DB.GetInt("Coins");
				currentCoins += award;
				DB.SetInt("Coins",currentCoins);
				DB.Save();
				LocalUser.Current.Coins = currentCoins;
				
		        // Above 100 coins the low-coin timer key is removed.
		        if (currentCoins > 100)
		        {
		            DB.DeleteKey("LowCoinsTime");
		        }
				
				UIMessageBox.Show(string.Concat(new object[]
				{
					award,
					" 金币已经添加到你的游戏账户"
				}), false, null, "通知");
			}
			else
			{
				foreach (GiftBag giftBag in CapsConfig.GiftBags)
				{
					if(giftBag.PayIndex == id)
					{
						Debug.Log("giftBag.name:"+giftBag.Name);
						GlobalVars.ResourceSource = "OldGiftPack";
						foreach (GameRewards.RewardValue rewardValue in giftBag.Rewards.Items)
						{
							if (rewardValue.Type == GameRewardType.Gold)
							{
								PaymentManager.GetInstance().AddCoins(rewardValue.Value, true);
								UINewItem.AppendGold(rewardValue.Value);
							}
			
							if (rewardValue.Type == GameRewardType.PetPoint)
							{
								PetManager.Singleton.AddPetPoint(rewardValue.Value);
							}
			
							if (rewardValue.Type == GameRewardType.Item)
							{
								GameUserItemManager.Instance.AddItem(rewardValue.ItemId, rewardValue.Value, rewardValue.TimeLimit);
								UINewItem.AppendItem(rewardValue.ItemId, rewardValue.Value, 0);
							}
						}
						
						LocalUser.Current.HasBuyGiftBags[giftBag.Id]++;
			            // Gift bag 12 also sets the remove-ads flag and hides the banner.
			            if (giftBag.Id == 12)
			            {
			                GlobalVars.Ads.HasBuyRemoveAds = true;
			                GlobalVars.Ads.HideBanner();
			            }
			            DB.SetIntArray("HasBuyGiftBags", LocalUser.Current.HasBuyGiftBags);
			            CloudLoginManager.Instance.UploadUserData(null, null);
			            UINewItem.ShowItems(null, false);
			            
			            if (GlobalVars.UseSFX)
						{
							AudioController.Play("Purchase");
						}
						// Type 1 bags clear the timed-bag countdown both in the HUD and in DB.
						if (giftBag.type == 1)
			            {
			                ((CookyHudManager)HudManager.Instance).m_giftCountDownTime =
			                    DateTime.MinValue;
			                DB.DeleteKey("TimeBag");
			            }
					}
				}
				
		        
			}
		}
		
		// The record is cleared whether or not anything was granted, so a restore is applied once.
		DB.SetInt("PayId",-1); 
		DB.SetInt("PayIsCoin",-1);
		DB.SetInt("PayGiveCoin",-1);        
		DB.Save();
	}
		
	public void Exit()
	{
		Debug.Log("退出");
		_AJC.CallStatic("Exit");
	}
	 	
}
