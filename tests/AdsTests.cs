// Rewarded video, interstitial and banner ads: the map's video pays its coins; an ad unit's display
// rule (AdsRule over its platform's SDKRule): opening stage, pop interval and daily pop count.
using System;
using UnityEngine;
using Xunit;

public class AdsTests
{
	[Fact]
	public void AVideoWatchedFromTheMapPaysItsCoins()
	{
		GameSession.EnterMap();
		int coins = LocalUser.Current.Coins;
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("VideoADBtn") != null, 100));
		Assert.True(GameInput.Click("VideoADBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UINewItem>() != null, 100));
		Assert.True(GameSession.Click<UINewItem>("OKBtn"));
		Assert.True(GameSession.StepUntil(() => LocalUser.Current.Coins == coins + GameEnviroment.Instance.AdsCoins, 300));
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
