// Coins, store & purchase: the HUD store's tabs, items bought with coins, and coin packs whose
// purchase the billing stand-in answers unpaid, so nothing is granted; a pack grants its coins once
// when the device's pay SDK reports it paid (it answers unpaid; paid is answered by the test alone).
using System.Linq;
using Xunit;

public class StoreTests
{
	static bool Click(string name)
	{
		bool clicked = GameInput.Click(name);
		GameSession.Step(30);
		return clicked;
	}

	[Fact]
	public void StoreSellsItemsForCoinsAndCoinPacksEndUnpaid()
	{
		GameSession.EnterMap();
		PaymentManager.GetInstance().AddCoins(1000, false);
		int coins = LocalUser.Current.Coins;
		float paid = PaymentManager.PurchaseInTotal;

		Assert.True(Click("StoreBtn"));
		Assert.NotNull(GameSession.Window<UIStore>());
		int[] bags = LocalUser.Current.HasBuyGiftBags.ToArray();
		foreach (string tab in new[] { "TabBtn3", "TabBtn1" })
		{
			Assert.True(Click(tab));
			Assert.True(Click(tab == "TabBtn3" ? "CoinBtn1" : "Texture"));
			Assert.Equal("因为某些原因导致购买失败，但请放心，您的金钱没有损失", GameSession.Label<UIMessageBox>("MessageLabel"));
			Assert.True(Click("MidBtn"));
			Assert.Equal(coins, LocalUser.Current.Coins);
			Assert.Equal(paid, PaymentManager.PurchaseInTotal);
			Assert.Equal(bags, LocalUser.Current.HasBuyGiftBags);
		}

		Assert.True(Click("TabBtn2"));
		Assert.True(Click("ItemBtn"));
		Assert.NotNull(GameSession.Window<UIGetItem>());
		PurchasedItem item = GlobalVars.UsingItem;
		int count = GameUserItemManager.Instance.GetItemCount(item);
		int price = CapsConfig.GameItems[(int)item].Price;
		Assert.True(Click("Buy1Btn"));
		Assert.Equal(coins - price, LocalUser.Current.Coins);
		Assert.Equal(count + 1, GameUserItemManager.Instance.GetItemCount(item));

		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() == null, 100));
		Assert.True(GameSession.Click<UIStore>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStore>() == null, 100));
		Assert.NotNull(GameInput.FindButton("StoreBtn"));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ACoinPackGrantsItsCoinsOnceWhenThePaySdkReportsItPaid()
	{
		GameSession.EnterMap();
		int coins = LocalUser.Current.Coins;
		PaymentManager.GetInstance().BuyCoins(1);
		Assert.Equal(1, DB.GetInt("PayId"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIMessageBox>("MidBtn"));
		// The device's pay SDK answered unpaid.
		Assert.Equal(-1, DB.GetInt("PayId"));
		Assert.Equal(coins, LocalUser.Current.Coins);

		PaymentManager.GetInstance().BuyCoins(1);
		// The Java side of the pay SDK answers paid, before its stand-in answers: only a test does this.
		SdkManager.Instance.OnPaySuccess();
		SdkManager.Instance.OnPaySuccess();
		GameSession.Step(30);
		Assert.Equal(coins + 100, LocalUser.Current.Coins);
		Assert.Equal("100 金币已经添加到你的游戏账户", GameSession.Label<UIMessageBox>("MessageLabel"));
		Assert.True(GameSession.Click<UIMessageBox>("MidBtn"));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
