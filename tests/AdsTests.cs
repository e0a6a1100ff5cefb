// J11 rewarded video, interstitial and banner ads: with no ad service behind the adapters no video is
// offered and none pays; an ad unit's display rule (AdsRule over its platform's SDKRule): opening stage,
// pop interval and daily pop count.
using System;
using UnityEngine;
using Xunit;

public class AdsTests
{
	[Fact]
	public void WithoutAnAdServiceNoVideoIsOfferedOrPaid()
	{
		GameSession.EnterMap();
		Assert.NotNull(GameInput.FindButton("StoreBtn"));
		int coins = LocalUser.Current.Coins;
		Assert.Null(GameInput.FindButton("VideoADBtn"));

		bool paid = false;
		string freeCoins = GameEnviroment.Instance.GetAdsId(PlacementID.freeCoins);
		GlobalVars.Ads.ShowVideo(() => paid = true, freeCoins);
		GlobalVars.Ads.ShowGiftAd(() => paid = true, GameEnviroment.Instance.GetAdsId(PlacementID.giftBox));
		SdkManager.Instance.PlayVideoAd(done => paid |= done);
		SdkManager.Instance.PlayInteractionAd();
		GlobalVars.Ads.LastTime = 0;
		Assert.False(GlobalVars.Ads.ShowInsertAD(true, GameEnviroment.Instance.GetAdsId(PlacementID.levelEnd)));
		GlobalVars.Ads.ShowBanner(GameEnviroment.Instance.GetAdsId(PlacementID.banner));
		GlobalVars.Ads.HideBanner();
		Player.Pause(true);
		GameSession.Step();
		Player.Pause(false);
		GameSession.Step(100);

		Assert.False(paid);
		Assert.Equal(coins, LocalUser.Current.Coins);
		Assert.Null(GameInput.FindButton("VideoADBtn"));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void AnAdUnitShowsFromItsStageWithinItsIntervalAndDailyCount()
	{
		GameSession.EnterMap();
		RuntimePlatform platform = Player.Platform;
		int stage = GlobalVars.CurStageNum;
		TAppFlow flow = GlobalVars.CurAppFlow;
		const string key = "upltvVideotpay-video";
		// Off Android the upltv rules use their fixed values: stage 1, a 30 s interval, 9999 a day.
		Player.Platform = RuntimePlatform.IPhonePlayer;
		try
		{
			SDKRule sdk = RuleFactory.CreateSDKRule(TelviDor.AdPlatform.upltv, "", true);
			AdsRule rule = RuleFactory.CreateADSRule(sdk, TelviDor.AdPlatform.upltv, TelviDor.AdType.Video, "tpay-video", true);
			DB.DeleteKey(key + "Time");
			DB.DeleteKey(key + "PopCount");

			GlobalVars.CurStageNum = 0;
			Assert.Equal(AdsRuleState.NotArrivedStage, rule.ConditionMatch());
			GlobalVars.CurAppFlow = TAppFlow.GameMode_Challenge;
			Assert.Equal(AdsRuleState.Success, rule.ConditionMatch());
			GlobalVars.CurAppFlow = flow;
			GlobalVars.CurStageNum = 1;
			Assert.Equal(AdsRuleState.Success, rule.ConditionMatch());

			rule.SetPopTime();
			rule.ReducePopCount();
			Assert.Equal(AdsRuleState.SpaceError, rule.ConditionMatch());
			DB.SetLong(key + "Time", DateTime.Now.AddSeconds(-31).Ticks);
			Assert.Equal(AdsRuleState.Success, rule.ConditionMatch());
			Assert.Equal(1, DB.GetInt(key + "PopCount"));

			DB.SetInt(key + "PopCount", 9999);
			Assert.Equal(AdsRuleState.LimitPopCount, rule.ConditionMatch());
			DB.SetLong(key + "Time", DateTime.Now.AddDays(-1).Ticks);
			Assert.Equal(AdsRuleState.Success, rule.ConditionMatch());
			Assert.Equal(0, DB.GetInt(key + "PopCount"));
		}
		finally
		{
			Player.Platform = platform;
			GlobalVars.CurStageNum = stage;
			GlobalVars.CurAppFlow = flow;
			DB.DeleteKey(key + "Time");
			DB.DeleteKey(key + "PopCount");
		}
	}
}
