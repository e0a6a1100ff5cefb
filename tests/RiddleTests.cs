// Riddles — three sub-levels that open a chest, the chest's countdown, opening it at once with gold,
// its rewards; the unlock pop-up that leads to the riddle.
using System;
using Xunit;

public class RiddleTests
{
	[Fact]
	public void ThreeClearedSubLevelsOpenTheFirstChestWhoseRewardsArePaid()
	{
		GameSession.EnterMap();
		GameEnviroment.Instance.EnableRiddleStage = true;
		int saved = LocalUser.Current.FinishedStageCount;
		try
		{
			GameSession.SetStageProgress(10);
			DB.SetIntArray("RiddleProgress", new int[RiddleManager.MAX_LEVEL]);
			DB.SetIntArray("RiddleStars", new int[RiddleManager.MAX_LEVEL * RiddleManager.LEVEL_NUM]);
			DB.SetIntArray("RiddleRewardProgress", new int[RiddleManager.MAX_LEVEL]);
			DB.SetIntArray("RiddleIsOpening", new int[RiddleManager.MAX_LEVEL]);
			RiddleManager.Singleton.Reload();
			HudManager.Instance.ShowMapItems();
			Assert.True(GameInput.Click("RiddleBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRiddleRetry>() != null, 100));
			Assert.True(GameSession.Click<UIRiddleRetry>("PlayBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRiddle>() != null, 100));
			Assert.Equal(1, RiddleManager.Singleton.CurStageNum);
			Assert.Equal(RiddleManager.LevelState.LOCKED, RiddleManager.Singleton.GetLevelState(1));

			GlobalVars.AutoJumpStage = true;
			try
			{
				for (int sub = 1; sub <= 3; sub++)
				{
					Assert.True(GameSession.Click<UIRiddle>("Stage" + sub + "Btn"));
					Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
					Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
					Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
					Assert.Equal("谜题" + sub, GameSession.Label<UIRetry>("LevelBoardText"));
					Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
					Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRiddle>() != null && GameSession.Window<UIRetry>() == null, 300));
				}
			}
			finally
			{
				GlobalVars.AutoJumpStage = false;
			}
			Assert.Equal(3, LocalUser.Current.RiddleProgress[0]);
			Assert.Equal(RiddleManager.LevelState.CAN_OPEN, RiddleManager.Singleton.GetLevelState(1));

			PaymentManager.GetInstance().AddCoins(100, false);
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.Click<UIRiddle>("OpenBoxBtn"));
			Assert.Equal(RiddleManager.LevelState.OPENING, RiddleManager.Singleton.GetLevelState(1));
			Assert.Equal("1:00:00", GameSession.Label<UIRiddle>("OpenBoxTimeTxt"));
			Assert.True(GameSession.Click<UIRiddle>("ReduceTimeBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRiddleReduceTime>() != null, 100));
			Assert.Equal("4", GameSession.Label<UIRiddleReduceTime>("UnlockGoldTxt"));
			Assert.True(GameSession.Click<UIRiddleReduceTime>("OpenImmediateBtn"));
			Assert.Equal(coins - 4, LocalUser.Current.Coins);
			Assert.Equal(RiddleManager.LevelState.CAN_GET, RiddleManager.Singleton.GetLevelState(1));
			GameSession.Step(30);
			Assert.True(GameSession.Click<UIRiddle>("GetRewardBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIUnlockItem>() != null, 100));
			Assert.True(GameSession.Click<UIUnlockItem>("OKBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIUnlockItem>() == null, 200));
			Assert.Equal(coins - 4 + 20, LocalUser.Current.Coins);
			Assert.Equal(1, LocalUser.Current.RiddleRewardProgress[0]);
			Assert.Equal("39/20", GameSession.Label<UIRiddle>("ProgressTxt"));

			Assert.True(GameSession.Click<UIRiddle>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map, 100));
		}
		finally
		{
			GlobalVars.AutoJumpStage = false;
			GameEnviroment.Instance.EnableRiddleStage = false;
			GameSession.SetStageProgress(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void TheUnlockPopUpOpensTheRiddleThatTheFinishedStageUnlocked()
	{
		GameSession.EnterMap();
		GameEnviroment.Instance.EnableRiddleStage = true;
		int saved = GameSession.SetStageProgress(25);
		try
		{
			LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIUnlockRiddle>());
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIUnlockRiddle>() != null, 100));
			Assert.True(GameSession.Click<UIUnlockRiddle>("OKBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRiddle>() != null, 100));
			Assert.Equal(2, RiddleManager.Singleton.CurStageNum);
			Assert.True(GameSession.Click<UIRiddle>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map, 100));
		}
		finally
		{
			GlobalVars.AutoJumpStage = false;
			GameEnviroment.Instance.EnableRiddleStage = false;
			GameSession.SetStageProgress(saved);
		}
	}

	// The map's riddle entries: the area's n-th riddle of BoxStage, tapped on the map.
	[Fact]
	public void TheMapsRiddleEntryOpensItsRiddle()
	{
		GameSession.EnterMap();
		GameEnviroment.Instance.EnableRiddleStage = true;
		int saved = GameSession.SetStageProgress(25);
		try
		{
			MapController.Instance.ChangeMapArea(0, true);
			Assert.True(GameSession.TapMap("Riddle2"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRiddle>() != null, 100));
			Assert.Equal(2, RiddleManager.Singleton.CurStageNum);
			Assert.True(GameSession.Click<UIRiddle>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && GameSession.Window<UIRiddle>() == null, 100));
		}
		finally
		{
			GameEnviroment.Instance.EnableRiddleStage = false;
			GameSession.SetStageProgress(saved);
		}
	}

	[Fact]
	public void AChestGoesFromLockedToOpenedByStarsAndTime()
	{
		GameSession.EnterMap();
		LocalUser u = LocalUser.Current;
		int[] stars = (int[])u.RiddleStars.Clone(), reward = (int[])u.RiddleRewardProgress.Clone(), opening = (int[])u.RiddleIsOpening.Clone(), countDown = (int[])u.RiddleOpenCountDown.Clone();
		RiddleManager riddles = RiddleManager.Singleton;
		int saved = GameSession.SetStageProgress(9);
		try
		{
			Assert.Equal(RiddleManager.LevelState.NOT_ARRIVED, riddles.GetLevelState(1));
			GameSession.SetStageProgress(10);
			Array.Clear(u.RiddleStars, 0, u.RiddleStars.Length);
			Array.Clear(u.RiddleRewardProgress, 0, u.RiddleRewardProgress.Length);
			Array.Clear(u.RiddleIsOpening, 0, u.RiddleIsOpening.Length);
			Assert.Equal(RiddleManager.LevelState.LOCKED, riddles.GetLevelState(1));
			u.RiddleStars[0] = 3;
			u.RiddleStars[1] = 3;
			u.RiddleStars[2] = 1;
			u.TotalStar = 7;
			Assert.Equal(RiddleManager.LevelState.CAN_NOT_OPEN, riddles.GetLevelState(1));
			u.TotalStar = 37;
			Assert.Equal(RiddleManager.LevelState.CAN_OPEN, riddles.GetLevelState(1));

			u.RiddleRewardProgress[0] = 1;
			u.RiddleIsOpening[0] = 1;
			u.RiddleOpenCountDown[0] = (int)(GlobalVars.ServerTime - DateTime.Parse("1970-1-1")).TotalSeconds - 3600;
			Assert.Equal(RiddleManager.LevelState.OPENING, riddles.GetLevelState(1));
			Assert.InRange(riddles.GetCountDownLeftTime(1), 7199, 7200);
			u.RiddleOpenCountDown[0] -= 7200;
			Assert.Equal(RiddleManager.LevelState.CAN_GET, riddles.GetLevelState(1));
			u.RiddleRewardProgress[0] = 3;
			Assert.Equal(RiddleManager.LevelState.EMPTY, riddles.GetLevelState(1));

			var box = riddles.GetBoxRewards(1, 2);
			Assert.Equal(new[] { GameRewardType.Gold, GameRewardType.Item }, box.ConvertAll(r => r.Type));
			Assert.Equal(PurchasedItem.ItemInGame_Hammer, box[1].ItemId);
			Assert.Empty(riddles.GetBoxRewards(1, 4));
		}
		finally
		{
			u.RiddleStars = stars;
			u.RiddleRewardProgress = reward;
			u.RiddleIsOpening = opening;
			u.RiddleOpenCountDown = countDown;
			GameSession.SetStageProgress(saved);
		}
	}
}
