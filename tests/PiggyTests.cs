// Piggy bank: stars fill the bank; the free bank opens from the HUD for its coins and items (no
// video without an ad service); a paid tier's opening ends unpaid and keeps the bank.
using Xunit;

public class PiggyTests
{
	static void RefreshHud()
	{
		Assert.True(GameInput.Click("StoreBtn"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIStore>("CloseBtn"));
		GameSession.Step(60);
	}

	static void OpenFromHud()
	{
		Assert.True(GameInput.Click("PiggyBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPiggyInfo>() != null, 100));
		Assert.True(GameSession.Click<UIPiggyInfo>("OpenBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPiggyBreak>() != null, 100));
		Assert.True(GameSession.Click<UIPiggyBreak>("OpenBtn"));
		GameSession.Step(30);
	}

	[Fact]
	public void TheFreeBankOpensFromTheHudAndAPaidTierEndsUnpaid()
	{
		GameSession.EnterMap();
		LocalUser user = LocalUser.Current;
		int finished = user.FinishedStageCount;
		GameEnviroment.Instance.OpenPiggy = true;
		try
		{
			user.FinishedStageCount = 9;
			PiggyManager.Instance.Reload();
			PiggyManager piggy = PiggyManager.Instance;
			piggy.IsCanOpenPiggy();
			Assert.Equal(PiggyType.Free, piggy.CurrType);
			piggy.AddCoinToPiggy(30);
			RefreshHud();
			int coins = user.Coins;
			int hammers = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer);

			OpenFromHud();
			Assert.Equal(coins + 600, user.Coins);
			Assert.Equal(hammers + 1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
			Assert.Equal(0, piggy.CurrCoin);
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPiggyBreak>() == null, 200));
			LoginState.Instance.ClosePopUpWindow();
			GameSession.Step(60);

			user.FinishedStageCount = 29;
			piggy.CurrType = PiggyType.Level1;
			piggy.AddCoinToPiggy(50);
			RefreshHud();
			coins = user.Coins;
			OpenFromHud();
			Assert.Equal("因为某些原因导致购买失败，但请放心，您的金钱没有损失", GameSession.Label<UIMessageBox>("MessageLabel"));
			Assert.True(GameSession.Click<UIMessageBox>("MidBtn"));
			Assert.Equal(coins, user.Coins);
			Assert.Equal(1500, piggy.CurrCoin);
			Assert.Equal(PiggyType.Level1, piggy.CurrType);
			Assert.True(GameSession.Click<UIPiggyBreak>("CloseBtn"));
			GameSession.Step(30);
			LoginState.Instance.ClosePopUpWindow();
			GameSession.Step(60);
		}
		finally
		{
			foreach (string key in new[] { PiggyManager.KEY_PIGGY_TYPE, PiggyManager.KEY_PIGGY_COIN, PiggyManager.KEY_PIGGY_OPEN_TIME, PiggyManager.KEY_ALREADY_MIN_COIN })
				DB.DeleteKey(key);
			user.FinishedStageCount = finished;
			GameEnviroment.Instance.OpenPiggy = false;
			PiggyManager.Instance.Reload();
			LoginState.Instance.CloseAllPopUpWindow();
			HudManager.Instance.ShowMapItems();
			GameSession.Step(30);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
