// The winning streak. While it runs (WinningStreakConfig: from stage 3, 48 hours from each listed
// weekday's start, DB Win_Key_Last_Active), each newest stage won in a row raises the streak level; the
// next newest stage starts with that level's bonus blocks, and quitting it after a move breaks the streak.
using System;
using Xunit;

public class WinningStreakTests
{
	static int Specials()
	{
		int n = 0;
		foreach (GameBlock b in GameLogic.Singleton.m_blocks)
			if (b != null && b.special != TSpecialBlock.Normal)
				n++;
		return n;
	}

	[Fact]
	public void WinsInARowRaiseTheStreakWhoseBonusBlocksAreLostByQuitting()
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(3);
		GameEnviroment.Instance.OpenWinningStreak = true;
		DB.SetString("Win_Key_Last_Active", Convert.ToString(GlobalVars.TimeNow.Date));
		WinningStreak.Instance.Reload();
		WinningStreak.Instance.CurrentLevel = 0;
		HudManager.Instance.ShowMapItems();
		GameSession.TakeErrors();
		Assert.True(WinningStreak.Instance.IsActive);
		Assert.True(GameInput.Click("WinningBtn"));
		GameSession.Step(30);
		Assert.NotNull(GameSession.Window<UIWinningStreak>());
		LoginState.Instance.CloseAllPopUpWindow();

		ActivityPlay.OpenStage(4);
		ActivityPlay.PlayAndWin();
		Assert.Equal(1, WinningStreak.Instance.CurrentLevel);
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(ActivityPlay.WaitForPopUp<UIWinningStreak>(), "no streak window");
		LoginState.Instance.CloseAllPopUpWindow();

		// Level 1 puts one line bomb on the next new stage; quitting it after a move loses the streak.
		ActivityPlay.OpenStage(5);
		ActivityPlay.Play();
		Assert.Equal(1, Specials());
		ActivityPlay.Match();
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Click<UIWinningBreak>("ButtonQuit"), 100));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 300));
		Assert.Equal(0, WinningStreak.Instance.CurrentLevel);
		Assert.Equal(0, DB.GetInt("Win_Key_Current_Level"));
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 300));
		LoginState.Instance.CloseAllPopUpWindow();
		GameEnviroment.Instance.OpenWinningStreak = false;
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void AnOldStageGetsNoBonusAndLeavingANewOneUnplayedKeepsTheStreak()
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(4);
		GameEnviroment.Instance.OpenWinningStreak = true;
		DB.SetString("Win_Key_Last_Active", Convert.ToString(GlobalVars.TimeNow.Date));
		WinningStreak.Instance.Reload();
		HudManager.Instance.ShowMapItems();
		Assert.True(WinningStreak.Instance.IsActive);
		WinningStreak.Instance.CurrentLevel = 2;

		ActivityPlay.OpenStage(3);
		ActivityPlay.Play();
		Assert.Equal(0, Specials());
		Assert.Equal(2, WinningStreak.Instance.CurrentLevel);
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 300));

		ActivityPlay.OpenStage(5);
		ActivityPlay.Play();
		Assert.Equal(2, Specials());
		Assert.Equal(0, WinningStreak.Instance.CurrentLevel);
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 300));
		Assert.Equal(2, WinningStreak.Instance.CurrentLevel);

		// Past its 48 hours the streak is over.
		DB.SetString("Win_Key_Last_Active", Convert.ToString(GlobalVars.TimeNow.Date.AddDays(-3)));
		WinningStreak.Instance.Reload();
		Assert.Equal(0, WinningStreak.Instance.CurrentLevel);
		LoginState.Instance.CloseAllPopUpWindow();
		GameEnviroment.Instance.OpenWinningStreak = false;
	}
}
