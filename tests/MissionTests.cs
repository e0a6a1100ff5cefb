// Missions — the current mission shown from the HUD, its reward collected and the next one begun;
// progress counted only for the mission's own case and values.
using Xunit;

public class MissionTests
{
	static void SetMission(int id, int progress)
	{
		DB.SetInt("CurMission", id);
		DB.SetInt("CurMissionProgress", progress);
		MissionManager.Instance.Reload();
	}

	[Fact]
	public void AFinishedMissionPaysItsRewardAndTheNextOneBegins()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(5);
		try
		{
			SetMission(0, 0);
			Assert.True(GameInput.Click("MissionBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIMission>() != null, 100));
			Assert.Equal("5/3", GameSession.Label<UIMission>("ProgressLabel"));
			Assert.Equal("x20", GameSession.Label<UIMission>("CountLabel"));
			Assert.Equal("领取奖励", GameSession.Label<UIMission>("OKBtnLabel"));
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.Click<UIMission>("OKBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UINewItem>() != null, 100));
			Assert.True(GameSession.Click<UINewItem>("OKBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UINewItem>() == null, 200));
			Assert.Equal(coins + 20, LocalUser.Current.Coins);
			Assert.Equal(1, MissionManager.Instance.GetCurMissionID());
			Assert.Equal(1, DB.GetInt("CurMission"));
			Assert.Equal(0, MissionManager.Instance.GetCurMissionProgress());
		}
		finally
		{
			GameSession.SetStageProgress(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ProgressCountsOnlyTheMissionsOwnCaseAndValues()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(5);
		int savedMission = LocalUser.Current.CurMission;
		try
		{
			SetMission(1, 0);
			MissionManager m = MissionManager.Instance;
			Assert.False(m.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 20, (int)TBlockColor.Green));
			Assert.False(m.InvokeMissionCumulative(MissionManager.MissionCase.UseItem, 20, (int)TBlockColor.Purple));
			Assert.False(m.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 20, (int)TBlockColor.Purple));
			Assert.Equal(20, m.GetCurMissionProgress());
			SetMission(1, 20);
			m = MissionManager.Instance;
			Assert.True(m.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 10, (int)TBlockColor.Purple));
			Assert.False(m.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, 10, (int)TBlockColor.Purple));
			Assert.Equal(30, m.GetCurMissionProgress());

			Assert.True(m.StartNewMission());
			Assert.Equal(2, m.GetCurMissionID());
			Assert.Equal(3, m.GetCurMissionProgress());
			Assert.Equal(MissionManager.MissionJumpTo.Stage, m.GetCurMissionJumpTo(out int stage));
			Assert.Equal(5, stage);
			Assert.True(m.StartNewMission());
			Assert.Equal(LocalUser.Current.TotalStar, m.GetCurMissionProgress());
			Assert.Equal(MissionManager.MissionJumpTo.None, m.GetCurMissionJumpTo(out stage));
		}
		finally
		{
			GameSession.SetStageProgress(saved);
			SetMission(savedMission, 0);
		}
	}
}
