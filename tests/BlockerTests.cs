// Map gates: the blocker at the end of a map area opens with enough stars, or with coins when stars
// are short (a video counts one of the views that open it too); the next stage then opens.
using System.Linq;
using Xunit;

public class BlockerTests
{
	// The player has cleared stage 20 with that many stars a stage and waits at the blocker behind it.
	static void WaitAtBlocker(int stars)
	{
		GameSession.SetStageProgress(20);
		LocalUser u = LocalUser.Current;
		for (int i = 0; i < 20; i++)
			u.StageStars[i] = stars;
		u.TotalStar = u.StageStars.Sum();
		u.StageAvailableCount = 20;
		DB.SetIntArray("StageStars", u.StageStars);
		DB.SetInt("StageAvailableCount", 20);
		MapController.Instance.ChangeMapArea(0, true);
		GameSession.Step(30);
	}

	[Fact]
	public void TheBlockerOpensWithStarsOrWithCoins()
	{
		GameSession.EnterMap();
		int finished = LocalUser.Current.FinishedStageCount;
		try
		{
			WaitAtBlocker(3);
			Assert.True(GameSession.TapMap("Blocker1"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIBlockComplete>() != null, 100));
			Assert.True(GameSession.Click<UIBlockComplete>("ConfirmBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIBlockComplete>() == null, 100));
			Assert.Equal(21, LocalUser.Current.StageAvailableCount);
			// The head walks to the portal and on into the next area.
			Assert.True(GameSession.StepUntil(() => MapController.Instance.CurrentMapIndex == 1 && MapController.Instance.HeadMoveFlow == MapController.MoveFlow.None, 1000));

			WaitAtBlocker(1);
			PaymentManager.GetInstance().AddCoins(1000, false);
			int price = CapsConfig.GetItemPrice(PurchasedItem.ItemPreGame_UnlockLevel);
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.TapMap("Blocker1"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIBlocker>() != null, 100));
			Assert.Equal("20/40", GameSession.Label<UIBlocker>("StarCountLabel"));
			// A watched video counts a view of the three that open it.
			Assert.True(GameSession.Click<UIBlocker>("AskBtn"));
			Assert.True(GameSession.StepUntil(() => DB.GetInt("BlockerStage_20") == 1, 100));
			Assert.Equal(string.Format(Localization.Get("WatchUnlock"), 2), GameSession.Label<UIBlocker>("WatchTip"));
			Assert.True(GameSession.Click<UIBlocker>("BuyBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIBlocker>() == null, 100));
			Assert.Equal(coins - price, LocalUser.Current.Coins);
			Assert.Equal(21, LocalUser.Current.StageAvailableCount);
			Assert.True(GameSession.StepUntil(() => MapController.Instance.CurrentMapIndex == 1 && MapController.Instance.HeadMoveFlow == MapController.MoveFlow.None, 1000));
		}
		finally
		{
			DB.DeleteKey("BlockerStage_20");
			GameSession.SetStageProgress(finished);
			MapController.Instance.ChangeMapArea(MapController.Instance.GetMapAreaIndex(finished + 1), true);
			GameSession.Step(60);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
