// Analytics in the background. A level's events reach the analytics stand-ins without faults, its
// statistics (StatisticsData) are saved to DB GameStatistics when the app pauses and read back as the
// game loads them at start.
using Xunit;

public class AnalyticsTests
{
	[Fact]
	public void APlayedLevelsStatisticsAreSavedOnPauseAndReadBack()
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(2);
		StatisticsData stats = LocalUser.Current.GameStatistics;
		int moves = stats.TotalMoveSteps;
		int plays = stats.PlayCount;
		GameSession.TakeErrors();

		ActivityPlay.OpenStage(3);
		ActivityPlay.Play();
		ActivityPlay.Match();
		GlobalVars.AutoJumpStage = true;
		ActivityPlay.Match();
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
		GlobalVars.AutoJumpStage = false;
		int wins = stats.GetStageStatistics().WinCount;
		Assert.True(wins >= 1);
		Assert.Equal(moves + 2, stats.TotalMoveSteps);
		Assert.Equal(plays + 1, stats.PlayCount);

		UnityEngine.Player.Pause(true);
		UnityEngine.Player.Pause(false);
		LocalUser.Current.InitStatisticsData(DB.GetString("GameStatistics"));
		Assert.NotSame(stats, LocalUser.Current.GameStatistics);
		Assert.Equal(wins, LocalUser.Current.GameStatistics.GetStageStatistics().WinCount);
		Assert.Equal(moves + 2, LocalUser.Current.GameStatistics.TotalMoveSteps);

		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 300));
		GameSession.Step(300);
		LoginState.Instance.CloseAllPopUpWindow();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
