// Level play for the event tests: opens a map stage, waits for the board, swaps blocks into lines
// through a drag on the screen, and wins through the game's own auto-pass switch (GlobalVars.AutoJumpStage).
using System;
using UnityEngine;
using Xunit;

public static class ActivityPlay
{
	public static bool Ready()
	{
		GameLogic g = GameLogic.Singleton;
		return g != null && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GameSession.Window<UIGameBottom>() != null && GameSession.Window<UIStageTarget>() == null && g.GetGameFlow() == TGameFlow.EGameState_Playing
			&& g.IsMoveAble() && g.IsNothingMoving() && g.m_blockArea.DropingBlockCount == 0 && g.m_blockArea.EatingBlockCount == 0;
	}

	// Sets the player's progress (stages 1..finished cleared) with the map tutorials already seen.
	public static void Progress(int finished)
	{
		GameSession.SetStageProgress(finished);
		FtueManager.Instance.SetFtueFinishedStage(FtueType.Map, CapsConfig.TotalStageCount);
		FtueManager.Instance.SetFtueFinishedStage(FtueType.Game, CapsConfig.TotalStageCount);
	}

	// Leaves the player exactly that many coins.
	public static void SetCoins(int coins)
	{
		if (LocalUser.Current.Coins > 0)
			PaymentManager.GetInstance().ConsumeCoins(LocalUser.Current.Coins);
		if (coins > 0)
			PaymentManager.GetInstance().AddCoins(coins, true);
	}

	// Brings the map stage with that number (opened to the player first) into view and taps it open.
	public static void OpenStage(int stage)
	{
		LocalUser.Current.StageAvailableCount = Math.Max(stage, LocalUser.Current.StageAvailableCount);
		MapController.Instance.RefreshMapStages();
		for (int i = 0; i < 3 && GameSession.Window<UIStageInfo>() == null; i++)
		{
			MapController.Instance.MoveToStage(stage);
			GameSession.Step(60);
			LoginState.Instance.CloseAllPopUpWindow();
			Assert.True(GameSession.TapMap("Stage" + stage));
			GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100);
		}
		Assert.True(GameSession.Window<UIStageInfo>() != null, "no stage info: " + GameInput.Describe());
	}

	// Steps until the map pops a window of that type, closing the pop-ups that come before it.
	public static bool WaitForPopUp<T>(int maxFrames = 600) where T : UIWindow
	{
		return GameSession.StepUntil(() =>
		{
			UIWindow top = LoginState.Instance.GetPopUpWindow();
			if (top != null && !(top is T) && top.uiWindowState == UIWindowStateEnum.Show)
				LoginState.Instance.ClosePopUpWindow();
			return GameSession.Window<T>() != null;
		}, maxFrames);
	}

	// Clicks Play on the stage info and waits until the board takes moves.
	public static void Play()
	{
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
		Assert.True(GameSession.StepUntil(Ready, 1500), "board not ready");
	}

	// Clicks Play with the auto-pass switch on, so the level is won as it starts; waits for the result board.
	public static void PlayAndWin()
	{
		GlobalVars.AutoJumpStage = true;
		try
		{
			Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500), "no result board");
		}
		finally
		{
			GlobalVars.AutoJumpStage = false;
		}
	}

	// Drags one pair of blocks into a line of three (of colour prefer where there is one) and waits for the
	// board to settle; the step count drops by one.
	public static void Match(TBlockColor prefer = TBlockColor.None)
	{
		Assert.True(GameSession.StepUntil(Ready, 500), "board not ready");
		int[] m = FindMove(prefer);
		Assert.NotNull(m);
		int steps = GameLogic.Singleton.PlayingStageData.StepLimit;
		float h = Screen.height / (float)BaseApplication.BaseSingleton.Height;
		GameInput.Swipe(GameLogic.GetXPos(m[0]) * h, Screen.height - GameLogic.GetYPos(m[0], m[1]) * h, GameLogic.GetXPos(m[2]) * h, Screen.height - GameLogic.GetYPos(m[2], m[3]) * h);
		Assert.True(GameSession.StepUntil(() => GameLogic.Singleton.PlayingStageData.StepLimit != steps, 200), "no move");
		GameSession.StepUntil(() => Ready() || GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal || GameLogic.Singleton.GetGameFlow() != TGameFlow.EGameState_Playing, 500);
	}

	static int[] FindMove(TBlockColor prefer)
	{
		GameLogic g = GameLogic.Singleton;
		Func<int, int, TBlockColor> c = (x, y) => x < 0 || y < 0 || x >= 9 || y >= 9 || g.m_blocks[x, y] == null || g.m_blocks[x, y].special != TSpecialBlock.Normal ? TBlockColor.None : g.m_blocks[x, y].color;
		int[] found = null;
		for (int y = 0; y < 9; y++)
			for (int x = 0; x < 9; x++)
				for (int d = 0; d < 2; d++)
				{
					int x2 = x + 1 - d, y2 = y + d;
					TBlockColor a = c(x, y), b = c(x2, y2);
					if (a == TBlockColor.None || b == TBlockColor.None || a == b)
						continue;
					Func<int, int, TBlockColor> s = (px, py) => px == x && py == y ? b : px == x2 && py == y2 ? a : c(px, py);
					foreach (int[] p in new[] { new[] { x, y }, new[] { x2, y2 } })
					{
						TBlockColor col = s(p[0], p[1]);
						int h = 1, v = 1;
						for (int i = p[0] - 1; s(i, p[1]) == col; i--) h++;
						for (int i = p[0] + 1; s(i, p[1]) == col; i++) h++;
						for (int j = p[1] - 1; s(p[0], j) == col; j--) v++;
						for (int j = p[1] + 1; s(p[0], j) == col; j++) v++;
						if (h >= 3 || v >= 3)
						{
							if (col == prefer)
								return new[] { x, y, x2, y2 };
							if (found == null)
								found = new[] { x, y, x2, y2 };
						}
					}
				}
		return found;
	}
}
