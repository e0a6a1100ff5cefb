// J22: winning streak.
using System;
using Xunit;
using Xunit.Abstractions;

public class WinningStreakTests
{
	readonly ITestOutputHelper m_out;
	public WinningStreakTests(ITestOutputHelper o) { m_out = o; }
	void Dump(string what) { m_out.WriteLine("== " + what + " flow " + GlobalVars.CurAppFlow); m_out.WriteLine(GameInput.Describe()); m_out.WriteLine(GameSession.TakeErrors()); }

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		GameEnviroment.Instance.OpenWinningStreak = true;
		LocalUser.Current.StageAvailableCount = 4;
		LocalUser.Current.FinishedStageCount = 3;
		DB.SetString("Win_Key_Last_Active", Convert.ToString(GlobalVars.TimeNow.Date));
		HudManager.Instance.ShowMapItems();
		GameSession.Step(5);
		m_out.WriteLine("active " + WinningStreak.Instance.IsActive + " level " + WinningStreak.Instance.CurrentLevel);
		Assert.True(GameInput.Click("WinningBtn"));
		GameSession.Step(60);
		Dump("info");
		LoginState.Instance.CloseAllPopUpWindow();
		GameSession.Step(30);
		ActivityPlay.OpenStage(4);
		ActivityPlay.PlayAndWin();
		Dump("won");
		m_out.WriteLine("level " + WinningStreak.Instance.CurrentLevel + " temp " + WinningStreak.Instance.TempLevel);
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		GameSession.Step(300);
		Dump("map");
		m_out.WriteLine("level " + WinningStreak.Instance.CurrentLevel + " temp " + WinningStreak.Instance.TempLevel);
		LoginState.Instance.CloseAllPopUpWindow();
		GameSession.Step(30);
		ActivityPlay.OpenStage(5);
		ActivityPlay.Play();
		int specials = 0;
		foreach (var b in GameLogic.Singleton.m_blocks) if (b != null && b.special != TSpecialBlock.Normal) specials++;
		m_out.WriteLine("stopftue " + GameLogic.Singleton.m_bStopFTUE + " specials " + specials + " level " + WinningStreak.Instance.CurrentLevel + " temp " + WinningStreak.Instance.TempLevel);
		ActivityPlay.Match();
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		GameSession.Step(60);
		Dump("quit");
		Assert.True(GameSession.Click<UIWinningBreak>("ButtonQuit"));
		GameSession.Step(200);
		Dump("quitted");
		m_out.WriteLine("level " + WinningStreak.Instance.CurrentLevel + " temp " + WinningStreak.Instance.TempLevel);
	}
}
