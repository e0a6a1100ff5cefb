// Developer controls: in a build with OpenDevModeOnMobile the map's HUD shows the developers' panel,
// which adds coins, jumps to a stage with its stars and makes levels pass by themselves.
using Xunit;

public class DevelopTests
{
	// Opens the panel from the HUD, types the values (field, value, ...) and clicks the button.
	static void Panel(string button, params string[] values)
	{
		Assert.True(GameInput.Click("DevelopBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIDevelopControl>() != null, 100));
		for (int i = 0; i < values.Length; i += 2)
			GameSession.Window<UIDevelopControl>().GetChildComponent<UIInput>(values[i]).value = values[i + 1];
		Assert.True(GameSession.Click<UIDevelopControl>(button));
		if (GameSession.Window<UIDevelopControl>() != null)
			Assert.True(GameSession.Click<UIDevelopControl>("CancelBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIDevelopControl>() == null && !GlobalVars.IsLoading, 200));
	}

	[Fact]
	public void PanelAddsCoinsJumpsToAStageAndPassesLevels()
	{
		Level.ToQuietMap();
		int stage = LocalUser.Current.StageAvailableCount;
		Assert.Null(GameInput.FindButton("DevelopBtn"));
		GameEnviroment.Instance.OpenDevModeOnMobile = true;
		HudManager.Instance.ShowMapItems();
		try
		{
			int coins = LocalUser.Current.Coins;
			Panel("OKBtn2", "GoldTxt", "500");
			Assert.Equal(coins + 500, LocalUser.Current.Coins);

			Panel("OKBtn4", "StageTxt1", "4", "StarNum", "2");
			Assert.Equal(3, LocalUser.Current.FinishedStageCount);
			Assert.Equal(4, LocalUser.Current.StageAvailableCount);
			Assert.Equal(new[] { 2, 2, 2, 0 }, LocalUser.Current.StageStars[0..4]);

			Panel("OpenAutoJumpBtn");
			Assert.True(GlobalVars.AutoJumpStage);
			Level.ToQuietMap();
			Assert.True(GameSession.TapMap("Stage4"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100), GameInput.Describe());
			Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
			Assert.Equal(TGameFailReason.None, GameLogic.Singleton.GetFailReason());
			Assert.Equal(5, LocalUser.Current.StageAvailableCount);
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
			Level.ToQuietMap();
			Panel("OpenAutoJumpBtn");
			Assert.False(GlobalVars.AutoJumpStage);
		}
		finally
		{
			Level.ToQuietMap();
			Panel("OKBtn4", "StageTxt1", stage.ToString(), "StarNum", "1");
			GameEnviroment.Instance.OpenDevModeOnMobile = false;
			GlobalVars.AutoJumpStage = false;
			HudManager.Instance.ShowMapItems();
		}
		Assert.Equal(stage, LocalUser.Current.StageAvailableCount);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
