// The collection event. While it runs (CollectionActivity: from Monday for 168 hours, from stage 5),
// blocks of its colours matched on the player's newest stage count toward milestones; reaching one pops
// the event window on the map and its reward is claimed there, back to a working event window. The first
// milestone's colour booster comes with minutes (CollectionReward), so it is free at every level start then.
using Xunit;

public class CollectionTests
{
	static void Begin(int count, int rewardState)
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(4);
		GameEnviroment.Instance.OpenCollection = true;
		ServerFlag.Instance.LoadServerFlag("");
		DB.SetInt(CollectionManager.Key_Collect_Count, count);
		DB.SetInt(CollectionManager.Key_Reward_State, rewardState);
		DB.SetInt(CollectionManager.Key_Last_Collect_Color, (int)TBlockColor.Purple);
		HudManager.Instance.ShowMapItems();
		GameSession.TakeErrors();
	}

	static void End()
	{
		DB.DeleteKey(ItemTimeLimitManager.Key_Limit_Start_Time + PurchasedItem.ItemPreGame_AddEatColor);
		DB.DeleteKey(ItemTimeLimitManager.Key_Item_Limit_Time + PurchasedItem.ItemPreGame_AddEatColor);
		LoginState.Instance.CloseAllPopUpWindow();
		GameEnviroment.Instance.OpenCollection = false;
		HudManager.Instance.ShowMapItems();
		GameSession.Step(30);
	}

	[Fact]
	public void BlocksOfTheEventColourOnTheNewestStageReachAMilestoneWhoseRewardIsClaimed()
	{
		Begin(45, 0);
		CollectionManager c = CollectionManager.Instance;
		Assert.True(GameInput.Click("CollectionBtn"));
		GameSession.Step(30);
		Assert.Equal("45/50", GameSession.Label<UICollectionInfo>("LabelCount"));
		Assert.True(GameSession.Click<UICollectionInfo>("ButtonGo"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.Equal(5, GlobalVars.CurStageNum);

		ActivityPlay.Play();
		GlobalVars.AutoJumpStage = true;
		ActivityPlay.Match(TBlockColor.Purple);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
		GlobalVars.AutoJumpStage = false;
		Assert.True(c.CollectCount >= 48);
		Assert.Equal(0, c.tempCount);

		int coins = LocalUser.Current.Coins;
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(ActivityPlay.WaitForPopUp<UICollectionInfo>(), "no event window");
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UICollectionReward>() != null, 300), "no reward");
		Assert.True(GameSession.Click<UICollectionReward>("ButtonClaim"));
		Assert.Equal(coins + 30, LocalUser.Current.Coins);
		Assert.True(ItemTimeLimitManager.Instance.IsItemLimitActive(PurchasedItem.ItemPreGame_AddEatColor));
		Assert.True(GameSession.StepUntil(() => c.RewardState == 1, 400));
		Assert.Equal(1, DB.GetInt(CollectionManager.Key_Reward_State));
		End();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void AClaimReturnsToTheEventWindowWithItsButtonsWorking()
	{
		Begin(50, 0);
		Assert.True(GameInput.Click("CollectionBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UICollectionReward>() != null, 300), "no reward");
		Assert.False(GameSession.Window<UICollectionInfo>().GetChildComponent<UIButton>("ButtonClose").isEnabled);
		Assert.True(GameSession.Click<UICollectionReward>("ButtonClaim"));
		// With a video ready the reward offers to double it: the player closes that offer.
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UICollectionReward>() == null || GameInput.FindButton("ButtonClaimDouble") != null, 400));
		if (GameSession.Window<UICollectionReward>() != null)
			Assert.True(GameSession.Click<UICollectionReward>("ButtonClose"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UICollectionReward>() == null, 100));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UICollectionInfo>() != null && GameSession.Window<UICollectionInfo>().GetChildComponent<UIButton>("ButtonClose").isEnabled, 100));
		Assert.True(GameSession.Click<UICollectionInfo>("ButtonClose"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UICollectionInfo>() == null, 100));
		End();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void OnlyTheEventsColoursOnTheNewestStageCountAndTheEventEndsWithItsLastMilestoneOrItsSwitch()
	{
		Begin(10, 0);
		CollectionManager c = CollectionManager.Instance;
		Assert.True(c.IsActive);
		GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
		GlobalVars.CurStageNum = 5;
		c.AddTempCollect(TBlockColor.Purple);
		c.AddTempCollect(TBlockColor.Green);
		c.AddTempCollect(TBlockColor.Blue);
		GlobalVars.CurStageNum = 3;
		c.AddTempCollect(TBlockColor.Purple);
		Assert.Equal(2, c.tempCount);
		c.ClearTempCollect();
		GlobalVars.CurAppFlow = TAppFlow.Map;

		// Progress from an earlier event (another first colour) is dropped.
		DB.SetInt(CollectionManager.Key_Last_Collect_Color, (int)TBlockColor.Red);
		c.CheckActive();
		Assert.Equal(0, c.CollectCount);

		DB.SetInt(CollectionManager.Key_Reward_State, c.rewards.Count);
		c.CheckActive();
		Assert.False(c.IsActive);
		DB.SetInt(CollectionManager.Key_Reward_State, 0);
		ServerFlag.Instance.LoadServerFlag("OpenCollection,0");
		c.CheckActive();
		Assert.False(c.IsActive);
		ServerFlag.Instance.LoadServerFlag("");
		LocalUser.Current.StageAvailableCount = 4;
		c.CheckActive();
		Assert.False(c.IsActive);
		LocalUser.Current.StageAvailableCount = 5;
		End();
	}

	[Fact]
	public void APlayerPastTheCloseLevelWithStoredProgressStillHasTheEventAfterARestart()
	{
		Begin(10, 0);
		LocalUser.Current.StageAvailableCount = CollectionManager.Instance.CloseLevel + 1;
		CollectionManager.Instance.Reload();
		Assert.True(CollectionManager.Instance.IsActive);
		Assert.Equal(10, CollectionManager.Instance.CollectCount);
		LocalUser.Current.StageAvailableCount = 5;
		CollectionManager.Instance.Reload();
		End();
	}
}
