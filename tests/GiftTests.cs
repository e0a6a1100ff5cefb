// Gift bags / offers / starter pack: the server's offer reaches the HUD after login and its purchase
// ends unpaid; the rules of when an offer may pop (GiftBagManager); the newbie gift guide's box opens
// under the stage info after every four stages.
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Xunit;

public class GiftTests
{
	static CloudGiftBag Offer(int id)
	{
		return new CloudGiftBag { Id = id, GiftName = "Offer" + id, Active = true, Order = id, PayIndex = 7, Price = 0.99f, OriginalPrice = 2.99f, Sale = 0.33f,
			Duration = 24, PopPosition = (int)GiftBagManager.PopPos.Login, Rewards = CapsConfig.TranslateStrToRewards("Gold:150") };
	}

	static void Forget(params CloudGiftBag[] bags)
	{
		foreach (CloudGiftBag bag in bags)
		{
			foreach (string key in new[] { "ActiveTime", "AdsTime", "PopCount", "PopTime", "Watch" })
				DB.DeleteKey("GiftBag" + bag.Id + "_" + key);
			LocalUser.Current.HasBuyNewGiftBags[bag.Id] = 0;
		}
		DB.SetIntArray("HasBuyNewGiftBags", LocalUser.Current.HasBuyNewGiftBags);
		GiftBagManager.Instance.GiftBags.Clear();
	}

	[Fact]
	public void TheServersOfferShowsOnTheHudAndEndsUnpaid()
	{
		CloudTests.LogIn();
		CloudGiftBag offer = Offer(1);
		try
		{
			CloudObject row = new CloudBucket("GiftBag").CreateNewObj();
			foreach (var field in JObject.FromObject(offer))
				row[field.Key] = field.Value;
			bool saved = false;
			row.Save((o, state) => saved = state.ResponseSuccess);
			Assert.True(GameSession.StepUntil(() => saved, 3000));
			// What the next login's sync does: load the offers, which the map's HUD shows as they arrive.
			Assert.Null(GameInput.FindButton("GiftBagBtn"));
			GiftBagManager.Instance.Init();
			Assert.True(GameSession.StepUntil(() => GameInput.FindButton("GiftBagBtn") != null, 3000));
			int coins = LocalUser.Current.Coins;

			Assert.True(GameInput.Click("GiftBagBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGift>() != null, 100));
			Assert.Equal("Offer1", GameSession.Label<UIGift>("TitleTxt"));
			GameSession.Step(100);
			Assert.NotEmpty(HudManager.Instance.GetChildComponent<UILabel>("GiftBagCountDown").text);
			Assert.True(GameSession.Click<UIGift>("ConfirmBtn"));
			GameSession.Step(30);
			Assert.Equal("因为某些原因导致购买失败，但请放心，您的金钱没有损失", GameSession.Label<UIMessageBox>("MessageLabel"));
			Assert.True(GameSession.Click<UIMessageBox>("MidBtn"));
			Assert.Equal(coins, LocalUser.Current.Coins);
			Assert.True(GiftBagManager.Instance.CheckCanPop(GiftBagManager.PopPos.Login));
			// The offer window is shown again under the closed message and opens its box anew.
			Assert.True(GameSession.StepUntil(() => GameSession.Click<UIGift>("CancelBtn"), 300));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGift>() == null, 100));
		}
		finally
		{
			Forget(offer);
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// An ad pack (PayIndex -1) shows its Ads board: the rewards laid out for their count and the views made. Each view
	// shows an ad and the new count with the close button back; the next waits out the CD, the last pays once.
	[Fact]
	public void AnAdPackShowsItsRewardsAndPaysAtItsLastView()
	{
		GameSession.EnterMap();
		CloudGiftBag pack = Offer(3);
		pack.PayIndex = -1;
		pack.Sale = 2;
		pack.CD = 60;
		pack.Rewards = CapsConfig.TranslateStrToRewards("Gold:150,ItemInGame_Hammer:2");
		Forget(pack);
		Action pop = () => GiftBagManager.Instance.PopGift(GiftBagManager.PopPos.Login, () =>
		{
			UIGift.popPos = GiftBagManager.PopPos.Login;
			LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGift>());
		}, true);
		try
		{
			GiftBagManager.Instance.GiftBags.Add(pack);
			GameSession.TakeErrors();
			pop();
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGift>() != null, 100));
			string shown = GameInput.Describe();
			Assert.Contains("TitleTxt=\"Offer3\"", shown);
			Assert.Contains("WatchMsg=\"Watch 2 times to get\"", shown);
			Assert.Contains("Num=\"x150\", Num=\"x2\", ProgressTxt=\"0/2\"", shown);
			Transform item2 = UIWindowManager.Singleton.GetUIWindow<UIGift>().GetChildComponent<Transform>("Ads/Rewards/Item2");
			Assert.Equal(new Vector3(55, 60, 0), item2.localPosition);
			Assert.DoesNotContain("UIGroupTransform", GameSession.TakeErrors());
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.Click<UIGift>("WatchVideoBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Label<UIGift>("ProgressTxt") == "1/2", 200));
			Assert.Null(GameInput.FindButton("WatchVideoBtn"));
			Assert.True(GameInput.Click("CancelBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGift>() == null, 100));
			Assert.Equal(coins, LocalUser.Current.Coins);

			pack.watchAdsTime = DateTime.Now.AddSeconds(-pack.CD);
			Assert.True(GameSession.StepUntil(() => GiftBagManager.Instance.IsGiftPackAdsReady(), 100));
			pop();
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGift>() != null, 100));
			Assert.True(GameSession.Click<UIGift>("WatchVideoBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UINewItem>() != null, 200));
			Assert.Null(GameSession.Window<UIGift>());
			Assert.Equal("2/2", UIWindowManager.Singleton.GetUIWindow<UIGift>().GetChildComponent<UILabel>("ProgressTxt").text);
			Assert.False(GiftBagManager.Instance.CheckCanPop(GiftBagManager.PopPos.Login));
			Assert.True(GameSession.Click<UINewItem>("OKBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UINewItem>() == null, 200));
			Assert.True(GameSession.StepUntil(() => LocalUser.Current.Coins == coins + 150, 300));
		}
		finally
		{
			Forget(pack);
		}
	}

	[Fact]
	public void AnOfferPopsOnlyWhenAimedAtThePlayerAndWithinItsLimits()
	{
		GameSession.EnterMap();
		GiftBagManager gifts = GiftBagManager.Instance;
		CloudGiftBag first = Offer(1), second = Offer(2);
		Forget(first, second);
		try
		{
			gifts.GiftBags.Add(first);
			Func<bool> canPop = () => gifts.CheckCanPop(GiftBagManager.PopPos.Login);
			Assert.True(canPop());
			Assert.False(gifts.CheckCanPop(GiftBagManager.PopPos.None));

			var unaimed = new Action<CloudGiftBag>[]
			{
				b => b.Active = false,
				b => b.StageFrom = LocalUser.Current.StageAvailableCount + 1,
				b => b.GoldFrom = LocalUser.Current.Coins + 1,
				b => b.PayFrom = PaymentManager.PurchaseInTotal + 1,
				b => b.FailCount = DB.GetInt("ContinuousFailCount", 0) + 1,
				b => b.Week = (int)DateTime.Now.AddDays(1).DayOfWeek == 0 ? 7 : (int)DateTime.Now.AddDays(1).DayOfWeek,
				b => b.SpecialDate = DateTime.Now.AddDays(1),
				b => b.EditorTest = true,
				b => b.PayIndex = 999,
			};
			foreach (var aim in unaimed)
			{
				CloudGiftBag bag = Offer(1);
				aim(bag);
				gifts.GiftBags[0] = bag;
				Assert.False(canPop());
			}
			gifts.GiftBags[0] = first;
			first.Week = (int)DateTime.Now.DayOfWeek == 0 ? 7 : (int)DateTime.Now.DayOfWeek;
			first.SpecialDate = DateTime.Now;
			Assert.True(canPop());

			// Pops made by the game keep to the offer's count and spacing; the player's own tap does not.
			first.PopMaxcount = 2;
			first.UIPopSpace = 3600;
			int pops = 0;
			gifts.PopGift(GiftBagManager.PopPos.Login, () => pops++, false);
			gifts.PopGift(GiftBagManager.PopPos.Login, () => pops++, false);
			Assert.Equal(1, pops);
			DB.SetLong("GiftBag1_PopTime", DateTime.Now.AddHours(-2).Ticks);
			gifts.PopGift(GiftBagManager.PopPos.Login, () => pops++, false);
			DB.SetLong("GiftBag1_PopTime", DateTime.Now.AddHours(-2).Ticks);
			gifts.PopGift(GiftBagManager.PopPos.Login, () => pops++, false);
			gifts.PopGift(GiftBagManager.PopPos.Login, () => pops++, true);
			Assert.Equal(3, pops);

			// Its first pop opens its window of Duration hours; an open offer goes before a waiting one.
			second.Order = 0;
			gifts.GiftBags.Insert(0, second);
			Assert.Same(first, gifts.GetCurrent(GiftBagManager.PopPos.Login));
			Assert.InRange(gifts.GetLeftActiveTime(GiftBagManager.PopPos.Login).TotalHours, 23.9, 24);
			first.activeTime = DateTime.Now.AddHours(-24);
			Assert.Same(second, gifts.GetCurrent(GiftBagManager.PopPos.Login));
			second.Duration = 0;
			gifts.PopGift(GiftBagManager.PopPos.Login, null, true);
			Assert.Equal(TimeSpan.Zero, gifts.GetLeftActiveTime(GiftBagManager.PopPos.Login));
			Assert.True(canPop());
		}
		finally
		{
			Forget(first, second);
		}
	}

	[Fact]
	public void TheGiftGuideBoxOpensAfterFourStages()
	{
		GameSession.EnterMap();
		GameEnviroment.Instance.OpenGiftGuide = true;
		int finished = GameSession.SetStageProgress(4);
		try
		{
			// What the result window records when the fourth stage of the guide is won.
			DB.SetInt("GetGiftGuidReward", 1);
			DB.DeleteKey("JumpGiftGuide");
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.TapMap("Stage5"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGiftGuide>() != null && GameInput.FindButton("BackroundBox") != null, 200));
			Assert.True(GameSession.Click<UIGiftGuide>("BackroundBox"));
			GameSession.Step(30);
			Assert.Equal("25", GameSession.Label<UIGiftGuide>("Num1"));
			Assert.True(GameSession.Click<UIGiftGuide>("BtOK"));
			// Then it offers a video, which the player closes.
			Assert.True(GameSession.StepUntil(() => GameInput.FindButton("BtVideo") != null, 200));
			Assert.True(GameSession.Click<UIGiftGuide>("BtClose"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGiftGuide>() == null, 200));
			Assert.Equal(coins + 25, LocalUser.Current.Coins);
			Assert.Equal(8, DB.GetInt("GiftGuidStage"));
			Assert.False(UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>().NeedGetReward());
			Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() == null, 100));
		}
		finally
		{
			GameEnviroment.Instance.OpenGiftGuide = false;
			foreach (string key in new[] { "GiftGuidStage", "GetGiftGuidReward", "GiftGuidProgress" })
				DB.DeleteKey(key);
			GameSession.SetStageProgress(finished);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
