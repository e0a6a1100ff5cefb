// In-game items: the four buttons under the board (hammer, resort, rainbow, exchange), each bought with
// coins when there is none and then used on stage 1's board without taking a move; the start items of the
// stage information.
using System.Linq;
using Xunit;

public class ItemTests
{
	// Clicks the item's button; with none left, buys one in UIGetItem and clicks the button again.
	static void TakeItem(int button, PurchasedItem item)
	{
		int coins = LocalUser.Current.Coins;
		Assert.True(GameInput.Click("UseItem" + button + "Btn"));
		GameSession.Step(30);
		Assert.NotNull(GameSession.Window<UIGetItem>());
		Assert.True(GameSession.Click<UIGetItem>("Buy1Btn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() == null && Level.Ready()
			&& UIWindowManager.Singleton.GetUIWindow<UIGameHead>().uiWindowState == UIWindowStateEnum.Show, 200));
		Assert.Equal(coins - CapsConfig.GameItems[(int)item].Price, LocalUser.Current.Coins);
		Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(item));
		Assert.True(GameInput.Click("UseItem" + button + "Btn"));
		GameSession.Step(30);
	}

	static void EnterWithCoinsAndNoItems()
	{
		Level.Enter(1);
		foreach (PurchasedItem item in new[] { PurchasedItem.ItemInGame_Hammer, PurchasedItem.ItemInGame_Resort, PurchasedItem.ItemInGame_Rainbow, PurchasedItem.ItemInGame_Exchange })
			GameUserItemManager.Instance.UseItem(item, GameUserItemManager.Instance.GetItemCount(item));
		PaymentManager.GetInstance().AddCoins(1000, true);
	}

	[Fact]
	public void HammerBoughtWithCoinsEatsTheTappedBlock()
	{
		EnterWithCoinsAndNoItems();
		TakeItem(1, PurchasedItem.ItemInGame_Hammer);
		Assert.Equal(PurchasedItem.ItemInGame_Hammer, GlobalVars.UsingItem);
		int[,] before = Level.Colors();

		Level.Tap(5, 8);
		Level.Settle();
		int[,] after = Level.Colors();
		for (int y = 0; y < 8; y++)
			Assert.Equal(before[5, y], after[5, y + 1]);
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
		Assert.Equal(PurchasedItem.None, GlobalVars.UsingItem);
		Assert.Equal(20, GameLogic.Singleton.PlayingStageData.StepLimit);
		Level.AssertShownAsPlayed();
		Level.Quit();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ResortRainbowAndExchangeDoWhatTheirButtonsSay()
	{
		EnterWithCoinsAndNoItems();

		// The resort needs no target: it shuffles the board as soon as it is taken.
		int[,] before = Level.Colors();
		TakeItem(2, PurchasedItem.ItemInGame_Resort);
		Level.Settle();
		int[,] after = Level.Colors();
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Resort));
		Assert.NotEqual(before, after);
		Assert.Equal(before.Cast<int>().OrderBy(c => c), after.Cast<int>().OrderBy(c => c));

		// The rainbow eats every block of the tapped block's colour.
		TakeItem(3, PurchasedItem.ItemInGame_Rainbow);
		// Saved by the ids of the first commit's item bar, { 5, 4, 14, 13 }: the rainbow's count is the 14th.
		Assert.Equal(1, DB.GetIntArray("FreeItems", 0, PurchasedItem.None.ToInt())[14]);
		Assert.Equal(PurchasedItem.ItemInGame_Rainbow, GlobalVars.UsingItem);
		int purple = Level.Colors().Cast<int>().Count(c => c == (int)TBlockColor.Purple);
		int collected = GameLogic.Singleton.PlayingStageData.CollectCount[0];
		int x = Enumerable.Range(0, 81).First(i => Level.Colors()[i % 9, i / 9] == (int)TBlockColor.Purple);
		Level.Tap(x % 9, x / 9);
		Level.Settle();
		Assert.True(GameLogic.Singleton.PlayingStageData.CollectCount[0] >= System.Math.Min(GlobalVars.CurStageData.CollectCount[0], collected + purple));
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Rainbow));

		// The exchange swaps any two blocks, here the corners of the bottom row.
		TakeItem(4, PurchasedItem.ItemInGame_Exchange);
		before = Level.Colors();
		Level.Tap(0, 8);
		GameSession.Step(20);
		Level.Tap(8, 8);
		Assert.True(GameSession.StepUntil(() => GlobalVars.UsingItem == PurchasedItem.None, 200));
		Level.Settle();
		after = Level.Colors();
		Assert.Equal(before[0, 8], after[8, 8]);
		Assert.Equal(before[8, 8], after[0, 8]);
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Exchange));
		Assert.Equal(20, GameLogic.Singleton.PlayingStageData.StepLimit);
		Level.AssertShownAsPlayed();
		Level.Quit();
	}

	// Short of moves on a stage that collects colours, the tip rings the button of the rainbow it suggests.
	[Fact]
	public void TheTipForAColourStageRingsTheRainbowsButton()
	{
		Level.ToQuietMap();
		int saved = GameSession.SetStageProgress(CapsConfig.GameItems[(int)PurchasedItem.ItemInGame_Rainbow].UnLockStage);
		Level.Enter(1);
		UIWindowManager.Singleton.GetUIWindow<UIGameBottom>().ShowTip();
		UIButton rainbow = GameSession.Window<UIGameBottom>().mUIObject.GetComponentsInChildren<UIButton>().First(b => b.normalSprite == "ItemInGame_Rainbow");
		Assert.True(rainbow.GetComponentInChildren<UnityEngine.ParticleSystem>(true).gameObject.activeSelf);
		Level.Quit();
		GameSession.SetStageProgress(saved);
	}

	// The stage information's +moves slot is neither free nor chosen at first: with none in the bag, a click
	// chooses it and offers it for coins; closing the information drops the choice.
	[Fact]
	public void TheStageInformationOffersThePlusMovesItem()
	{
		Level.ToQuietMap();
		GameUserItemManager.Instance.UseItem(PurchasedItem.ItemPreGame_PlusStep, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
		Assert.True(GameSession.TapMap("Stage1"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.Contains("Item1Cost=\"+\"", GameInput.Describe());
		Assert.True(GameSession.Click<UIStageInfo>("Item1Btn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() != null, 100));
		Assert.Equal(PurchasedItem.ItemPreGame_PlusStep, GlobalVars.StartStageItem[0]);
		Assert.Equal("+3 Moves", GameSession.Label<UIGetItem>("ItemName"));
		Assert.True(GameSession.Click<UIGetItem>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() == null, 100));
		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		Assert.Equal(PurchasedItem.None, GlobalVars.StartStageItem[0]);
		Level.ToQuietMap();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Bought there, the +3 moves is spent at the level's start and flies to the moves (stage 20 has 30), for
	// that play alone.
	[Fact]
	public void ThePlusMovesBoughtOnTheStageInformationAddsThreeMoves()
	{
		Level.ToQuietMap();
		GameUserItemManager.Instance.UseItem(PurchasedItem.ItemPreGame_PlusStep, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
		PaymentManager.GetInstance().AddCoins(1000, true);
		Level.Enter(20, true, () =>
		{
			Assert.True(GameSession.Click<UIStageInfo>("Item1Btn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() != null, 100));
			Assert.True(GameSession.Click<UIGetItem>("Buy1Btn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() == null, 100));
			Assert.Equal(1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
		});
		Assert.True(GameSession.StepUntil(() => GameInput.Board().StartsWith("moves 33,"), 200), GameInput.Board());
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_PlusStep));
		Level.Quit();
		// The stage's next start, with no item, has its own 30 again.
		Level.Enter(20);
		Assert.True(GameSession.StepUntil(() => GameInput.Board().StartsWith("moves 30,"), 200), GameInput.Board());
		Level.Quit();
	}

	[Fact]
	public void BuyingWithoutEnoughCoinsOpensTheCoinStore()
	{
		EnterWithCoinsAndNoItems();
		PaymentManager.GetInstance().ConsumeCoins(LocalUser.Current.Coins);
		Assert.True(GameInput.Click("UseItem1Btn"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIGetItem>("Buy1Btn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStore>() != null, 100));
		Assert.Equal(0, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer));
		Assert.Equal(0, LocalUser.Current.Coins);

		Assert.True(GameSession.Click<UIStore>("CloseBtn"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIGetItem>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGetItem>() == null && Level.Ready(), 200));
		Assert.Equal(PurchasedItem.None, GlobalVars.UsingItem);
		Level.Quit();
	}
}
