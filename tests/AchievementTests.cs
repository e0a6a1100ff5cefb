// Achievements — counters reached on the map become rewards collected tier by tier in UIArchivement;
// pieces matched on the board count for their colour; saved and server progress merge by the rules of
// ArchivementManager.
using Xunit;

public class AchievementTests
{
	[Fact]
	public void TenClearedStagesGiveTheFirstStagesRewardAndOpenTheNextTier()
	{
		CloudTests.LogIn();
		int saved = GameSession.SetStageProgress(10);
		try
		{
			DB.DeleteKey("ArchivementData");
			ArchivementManager.isInitFinished = false;
			ArchivementManager.Instance.Reload();
			Assert.True(GameSession.StepUntil(() => ArchivementManager.isInitFinished, 100));
			// No colour matched yet.
			for (int i = 0; i < LocalUser.Current.GameStatistics.TotalEatSomeBlocks.Count; i++)
				LocalUser.Current.GameStatistics.TotalEatSomeBlocks[i] = 0;
			ArchivementManager.Instance.RefreshArchivement();
			Assert.Equal(2, ArchivementManager.Instance.CanGetRewardAchivementCount);

			// An item that has flown into the bag leaves the menu's buttons working.
			bool flown = false;
			HudManager.Instance.PlayFlyItem(PurchasedItem.ItemInGame_Hammer, HudManager.Instance.GetHudTransform("StoreBtn"), 1, () => flown = true);
			Assert.True(GameSession.StepUntil(() => flown, 600));
			Assert.True(GameInput.Click("MainBtn"));
			GameSession.Step(20);
			Assert.True(GameInput.Click("AchivementBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIArchivement>() != null, 100));
			Assert.Equal("2", GameSession.Label<UIArchivement>("Count"));
			Assert.Equal("[000000][34ab1e]10[-]/10[-]", GameSession.Label<UIArchivement>("TargetCount"));
			Assert.Equal("Clear 10 levels", GameSession.Label<UIArchivement>("CollectInfo"));
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.Click<UIArchivement>("GetRewardBtn"));
			GameSession.Step(5);
			Assert.Equal(coins + 50, LocalUser.Current.Coins);
			ArchivementData stages = ArchivementManager.Instance.GetArchivementById(0);
			Assert.Equal(1, stages.currentProgress);
			Assert.Equal(ArchivementState.Collecting, stages.state);
			Assert.StartsWith("0,1,10,0/1,0,", DB.GetString("ArchivementData"));
			Assert.Equal("1", GameSession.Label<UIArchivement>("Count"));
			Assert.Contains("[000000]10/50[-]", GameInput.Describe());
			Assert.True(GameSession.Click<UIArchivement>("CancelBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIArchivement>() == null, 100));
		}
		finally
		{
			GameSession.SetStageProgress(saved);
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Each purple piece matched on the board counts once, as it does for stage 1's purple goal: in the
	// statistics behind "Match 100 purple pieces" and for the purple mission.
	[Fact]
	public void MatchedPurplePiecesCountOnceForTheirAchievementAndMission()
	{
		int savedMission = LocalUser.Current.CurMission;
		Level.Enter(1);
		DB.SetInt("CurMission", 1);
		DB.SetInt("CurMissionProgress", 0);
		MissionManager.Instance.Reload();
		int eaten = LocalUser.Current.GameStatistics.TotalEatSomeBlocks[0];

		Level.Move((color, y) => color == TBlockColor.Purple ? 1 : 0);
		Level.Settle();
		int collected = GameLogic.Singleton.PlayingStageData.CollectCount[0];
		Assert.InRange(collected, 3, 11);
		Assert.Equal(eaten + collected, LocalUser.Current.GameStatistics.TotalEatSomeBlocks[0]);
		Assert.Equal(collected, MissionManager.Instance.GetCurMissionProgress());
		Level.Quit();
		DB.SetInt("CurMission", savedMission);
		MissionManager.Instance.Reload();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void SavedAndServerProgressMergeTierByTier()
	{
		GameSession.EnterMap();
		string saved = DB.GetString("ArchivementData");
		try
		{
			DB.SetString("ArchivementData", "0,1,20,0/1,0,30,1/2,7,5,0/3,1,0,2");
			ArchivementManager.isInitFinished = false;
			ArchivementManager.Instance.Reload();
			Assert.True(GameSession.StepUntil(() => ArchivementManager.isInitFinished, 100));
			ArchivementManager m = ArchivementManager.Instance;
			Assert.Equal(new[] { 2, 2 }, new[] { m.GetArchivementById((ArchivementIDEnum)2).currentProgress, (int)m.GetArchivementById((ArchivementIDEnum)2).state });
			Assert.Equal(ArchivementState.Collecting, m.GetArchivementById((ArchivementIDEnum)3).state);

			m.LoadServerData("0,0,40,1/1,0,10,0/3,2,600,1/4,0,150,1/99,1,1,1");
			Assert.Equal(1, m.GetArchivementById(0).currentProgress);
			Assert.Equal(ArchivementState.Collecting, m.GetArchivementById(0).state);
			Assert.Equal(ArchivementState.CanGetReward, m.GetArchivementById((ArchivementIDEnum)1).state);
			Assert.Equal(2, m.GetArchivementById((ArchivementIDEnum)3).currentProgress);
			Assert.Equal(ArchivementState.CanGetReward, m.GetArchivementById((ArchivementIDEnum)3).state);
			Assert.Equal(ArchivementState.CanGetReward, m.GetArchivementById((ArchivementIDEnum)4).state);
			Assert.StartsWith("0,1,20,0/1,0,30,1/2,2,5,2/3,2,0,1/4,0,0,1/", DB.GetString("ArchivementData"));
		}
		finally
		{
			DB.SetString("ArchivementData", saved);
			ArchivementManager.isInitFinished = false;
			ArchivementManager.Instance.Reload();
			GameSession.StepUntil(() => ArchivementManager.isInitFinished, 100);
		}
	}
}
