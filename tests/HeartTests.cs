// Hearts / lives: out of hearts a tap on a stage offers refills instead of the stage; hearts come
// back one an interval; an endless-heart time spares them until it ends.
using System;
using Xunit;

public class HeartTests
{
	static void SetHearts(int count, DateTime lastHeartTime)
	{
		HeartManager.HeartCount = count;
		DB.SetInt("HeartCount", count);
		HeartManager.GetHeartTime = lastHeartTime;
	}

	[Fact]
	public void WithNoHeartsAStageOffersRefillsAndABoughtHeartLetsThePlayerPlay()
	{
		GameSession.EnterMap();
		SetHearts(0, GlobalVars.TimeUtcNow);
		int owned = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart);
		if (owned > 0)
			GameUserItemManager.Instance.UseItem(PurchasedItem.Item_AddOneHeart, owned);
		PaymentManager.GetInstance().AddCoins(1000, false);
		int coins = LocalUser.Current.Coins;

		Assert.True(GameSession.TapMap("Stage1"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UINoMoreHearts>() != null, 100));
		Assert.Null(GameSession.Window<UIStageInfo>());
		int interval = HeartManager.GetHeartInterval();
		Assert.Equal(string.Format("00:{0:D2}:{1:D2}", interval / 60, interval % 60), GameSession.Label<UINoMoreHearts>("CountLabel"));

		Assert.True(GameSession.Click<UINoMoreHearts>("Heart1Btn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() != null, 100));
		Assert.True(GameSession.Click<UIGetItem>("Buy1Btn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() == null, 100));
		Assert.Equal(coins - 15, LocalUser.Current.Coins);
		Assert.True(GameSession.Click<UINoMoreHearts>("Heart1Btn"));
		Assert.Equal(1, HeartManager.HeartCount);
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_AddOneHeart));

		Assert.True(GameSession.Click<UINoMoreHearts>("PlayGameBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.Null(GameSession.Window<UINoMoreHearts>());
		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		SetHearts(HeartManager.MaxHeartCount, GlobalVars.TimeUtcNow);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void HeartsComeBackOneAnIntervalWhileTheMapIsShown()
	{
		GameSession.EnterMap();
		int interval = HeartManager.GetHeartInterval();
		SetHearts(0, GlobalVars.TimeUtcNow.AddSeconds(-2 * interval - 30));

		GameSession.Step(60);
		Assert.Equal(2, HeartManager.HeartCount);
		Assert.Equal("2/" + HeartManager.MaxHeartCount, HudManager.Instance.GetChildComponent<UILabel>("HeartNum").text);
		Assert.StartsWith(string.Format("{0:D2}:", (interval - 30) / 60), HudManager.Instance.GetChildComponent<UILabel>("HeartTime").text);

		SetHearts(HeartManager.MaxHeartCount - 1, GlobalVars.TimeUtcNow.AddSeconds(-5 * interval));
		GameSession.Step(60);
		Assert.Equal(HeartManager.MaxHeartCount, HeartManager.HeartCount);
		Assert.True(HudManager.Instance.GetChildComponent<UnityEngine.Transform>("MaxHeart").gameObject.activeSelf);
	}

	[Fact]
	public void AnEndlessHeartTimeSparesHeartsUntilItEnds()
	{
		GameSession.EnterMap();
		SetHearts(10, GlobalVars.TimeUtcNow);
		DB.DeleteKey("FreeHeartEndTime");
		GameUserItemManager.Instance.AddItem(PurchasedItem.Item_InfiniteHeart, 1, 1);
		GameSession.Step(60);
		Assert.Equal(HeartManager.MaxHeartCount, HeartManager.HeartCount);
		Assert.Equal("HeartLimit", HudManager.Instance.Heart.spriteName);
		Assert.StartsWith("00:59:", HudManager.Instance.GetChildComponent<UILabel>("HeartTime").text);
		HeartManager.EnterStage();
		Assert.Equal(HeartManager.MaxHeartCount, HeartManager.HeartCount);

		HeartManager.freeHeartEndTime = GlobalVars.TimeUtcNow.AddSeconds(-1);
		HeartManager.EnterStage();
		Assert.Equal(HeartManager.MaxHeartCount - 5, HeartManager.HeartCount);
		Assert.False(DB.HasKey("FreeHeartEndTime"));
		GameSession.Step(60);
		Assert.Equal("IconHeart", HudManager.Instance.Heart.spriteName);
		SetHearts(HeartManager.MaxHeartCount, GlobalVars.TimeUtcNow);
	}
}
