// The lucky draw. From stage 25 the HUD opens the wheel; a spin takes a draw chance or 70 coins
// (the first coin spins stop on the slots that ActivityLuckyDrawRand lists), and its prize is taken or
// sold for its price.
using Xunit;

public class LuckyDrawTests
{
	static int s_finished;

	static void Open(int coins, int chances)
	{
		GameSession.EnterMap();
		s_finished = LocalUser.Current.FinishedStageCount;
		LocalUser.Current.FinishedStageCount = CustomConfig.OpenLuckyDrawStage;
		LocalUser.Current.LukyDrawWithGoldCount = 0;
		int had = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance);
		if (had > 0)
			GameUserItemManager.Instance.UseItem(PurchasedItem.ItemDrawChance, had);
		if (chances > 0)
			GameUserItemManager.Instance.AddItem(PurchasedItem.ItemDrawChance, chances);
		ActivityPlay.SetCoins(coins);
		HudManager.Instance.ShowMapItems();
		GameSession.TakeErrors();
		Assert.True(GameInput.Click("LuckyDrawBtn"));
		GameSession.Step(30);
		Assert.Equal("70", GameSession.Label<UIActivityDraw>("DrawCoin"));
	}

	static void Close()
	{
		LoginState.Instance.CloseAllPopUpWindow();
		LocalUser.Current.FinishedStageCount = s_finished;
		HudManager.Instance.ShowMapItems();
		GameSession.Step(30);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Spins and waits until the wheel stops on its prize.
	static void Spin()
	{
		Assert.True(GameSession.Click<UIActivityDraw>("DrawBtn"));
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("GetBtn") != null, 600), "the wheel did not stop");
	}

	[Fact]
	public void CoinSpinsStopOnTheListedSlotsAndThePrizeIsSoldOrTaken()
	{
		Open(200, 0);
		Spin();
		Assert.Equal(130, LocalUser.Current.Coins);
		Assert.Equal(1, LocalUser.Current.LukyDrawWithGoldCount);
		Assert.True(GameSession.Click<UIActivityDraw>("SellBtn"));
		Assert.Equal(135, LocalUser.Current.Coins);
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("DrawBtn") != null, 300));

		Spin();
		Assert.Equal(65, LocalUser.Current.Coins);
		Assert.True(GameSession.Click<UIActivityDraw>("GetBtn"));
		Assert.Equal(85, LocalUser.Current.Coins);
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("DrawBtn") != null, 300));
		Close();
	}

	[Fact]
	public void ADrawChanceIsSpentBeforeCoinsAndWithNeitherTheStoreOpens()
	{
		Open(100, 1);
		Spin();
		Assert.Equal(100, LocalUser.Current.Coins);
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemDrawChance));
		Assert.Equal(0, LocalUser.Current.LukyDrawWithGoldCount);
		Assert.True(GameSession.Click<UIActivityDraw>("SellBtn"));
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("DrawBtn") != null, 300));

		ActivityPlay.SetCoins(69);
		Assert.True(GameSession.Click<UIActivityDraw>("DrawBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStore>() != null, 100));
		Assert.Equal(69, LocalUser.Current.Coins);
		Close();
	}

	[Fact]
	public void TheVideoDrawWaitsUntilTheWheelHasStopped()
	{
		Open(100, 0);
		Assert.True(GameSession.Click<UIActivityDraw>("DrawBtn"));
		GameSession.Step(5);
		Assert.Null(GameInput.FindButton("WatchBtn"));
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("GetBtn") != null, 600), "the wheel did not stop");
		Assert.True(GameSession.Click<UIActivityDraw>("SellBtn"));
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("WatchBtn") != null, 300));
		Close();
	}
}
