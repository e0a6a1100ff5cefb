// J31: the tutorial (FtueManager with its Ftue config, UIFTUENew on the map).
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
}
