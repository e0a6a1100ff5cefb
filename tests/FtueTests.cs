// The tutorial (FtueManager with its Ftue config, UIFTUENew on the map, UIFTUE in the first levels and
// for the guides that the map shows when a feature opens).
using Xunit;

public class FtueTests
{
	[Fact]
	public void AfterStageTwoTheMapTutorialPointsAtStageThreeAndOpensIt()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(1);
		try
		{
			DB.DeleteKey("FtueType_0");
			FtueManager.Instance.Reload();
			GlobalVars.AutoJumpStage = true;
			Assert.True(GameSession.TapMap("Stage2"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
			Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
			GlobalVars.AutoJumpStage = false;
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIFTUENew>() != null, 500));
			Assert.Equal("Well done! Tap to play the next level.", GameSession.Label<UIFTUENew>("Dialog"));
			Assert.True(GameSession.Click<UIFTUENew>("Mask"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 200));
			Assert.Null(GameSession.Window<UIFTUENew>());
			Assert.Equal(3, GlobalVars.CurStageNum);
			Assert.Equal(2, DB.GetInt("FtueType_0"));
			Assert.False(FtueManager.Instance.HasFtue());
			Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		}
		finally
		{
			GlobalVars.AutoJumpStage = false;
			GameSession.SetStageProgress(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ATutorialIsLeftOutOnceItsStageIsPassedOrItIsDone()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(1);
		DB.SetInt("FtueType_0", 2);
		FtueManager.Instance.Reload();
		GameSession.Step();
		FtueManager.Instance.LoadStageFtue(FtueType.Map);
		Assert.Null(FtueManager.Instance.CurrentFtue);

		DB.DeleteKey("FtueType_0");
		FtueManager.Instance.LoadStageFtue(FtueType.Map);
		Assert.True(FtueManager.Instance.HasFtue());
		Assert.Empty(FtueManager.Instance.CurrentFtue.GetArrivedFtue());

		GameSession.SetStageProgress(2);
		GlobalVars.CurStageNum = 2;
		FtueManager.Instance.Reload();
		GameSession.Step();
		FtueManager.Instance.LoadStageFtue(FtueType.Map);
		Assert.True(FtueManager.Instance.CurrentFtue.finished);
		Assert.False(FtueManager.Instance.HasFtue());
		GameSession.SetStageProgress(saved);
	}

	// A new player's stage 1 shows its tutorial a step a move, each closed before the board takes moves
	// again, and only until its last step.
	[Fact]
	public void StageOneShowsItsTutorialAStepAMoveUntilItsLast()
	{
		Level.ToQuietMap();
		int saved = GameSession.SetStageProgress(0);
		DB.DeleteKey("FtueType_1");
		FtueManager.Instance.Reload();
		GameSession.Step();
		Level.Enter(1, false);
		foreach (string step in new[] { "Swap two pieces", "Matched pieces count", "Every swap takes a move" })
		{
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIFTUE>() != null, 300));
			Assert.StartsWith(step, GameSession.Label<UIFTUE>("Dialog"));
			Assert.Equal(TGameFlow.EGameState_FTUE, GameLogic.Singleton.GetGameFlow());
			Assert.True(GameSession.Click<UIFTUE>("ContinueBtn"));
			Assert.Equal(TGameFlow.EGameState_Playing, GameLogic.Singleton.GetGameFlow());
			Level.Move((color, y) => 0);
		}
		Level.Settle();
		Assert.Null(GameSession.Window<UIFTUE>());
		Assert.Equal(1, DB.GetInt("FtueType_1"));
		Level.Quit();
		Level.Enter(1, false);
		Assert.Null(GameSession.Window<UIFTUE>());
		Level.Quit();
		GameSession.SetStageProgress(saved);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Winning the stage before the mission stage leads a logged-in player to the missions' guide.
	[Fact]
	public void TheMissionStageShowsTheMissionGuide()
	{
		CloudTests.LogIn();
		int saved = GameSession.SetStageProgress(CapsConfig.Instance.OpenMissionStageNum - 2);
		try
		{
			ActivityPlay.OpenStage(CapsConfig.Instance.OpenMissionStageNum - 1);
			ActivityPlay.PlayAndWin();
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
			Assert.True(ActivityPlay.WaitForPopUp<UIFTUE>(), GameInput.Describe());
			Assert.Equal("Missions are open! Tap here for today's mission and its reward.", GameSession.Label<UIFTUE>("Dialog"));
			Assert.True(GameSession.Click<UIFTUE>("ContinueBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIFTUE>() == null, 100));
		}
		finally
		{
			GameSession.SetStageProgress(saved);
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
