// The player's side of a level, shared by the level tests: entering it from the map,
// dragging and tapping blocks where they are shown, waiting for the board to settle, choosing moves, and
// quitting back to the map.
using System;
using UnityEngine;
using Xunit;

public static class Level
{
	// The first open stage before Enter opened the one it was asked for; Quit closes that one again.
	static int s_openedFrom;

	// Enters the stage from its button on the map (opened if need be, with full hearts) and waits until
	// moves are taken (atInfo runs first on the stage information); returns the hearts there were before.
	public static int Enter(int stage, bool skipTutorial = true, Action atInfo = null)
	{
		ToQuietMap();
		HeartManager.AddHeart(HeartManager.MaxHeartCount);
		if (LocalUser.Current.StageAvailableCount < stage)
		{
			s_openedFrom = LocalUser.Current.StageAvailableCount;
			SetProgress(stage, LocalUser.Current.FinishedStageCount);
		}
		GameSession.TakeErrors();
		int hearts = HeartManager.HeartCount;
		Assert.True(GameSession.TapMap("Stage" + stage));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100), GameInput.Describe());
		atInfo?.Invoke();
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
		Assert.True(GameSession.StepUntil(() => GameLogic.Singleton != null && GameSession.Window<UIGameBottom>() != null && GameSession.Window<UIGameHead>() != null
			&& GameSession.Window<UIGameHead>().uiWindowState == UIWindowStateEnum.Show && Ready(), 1000));
		// The tutorial of a first stage is skipped (FtueTests follows it).
		if (skipTutorial && GameSession.Window<UIFTUE>() != null)
			Assert.True(GameSession.Click<UIFTUE>("SkipBtn"));
		return hearts;
	}

	// Sets the first stage not yet open and the stages cleared, as the map shows them.
	public static void SetProgress(int available, int finished)
	{
		LocalUser.Current.StageAvailableCount = available;
		LocalUser.Current.FinishedStageCount = finished;
		MapController.Instance.RefreshMapStages();
	}

	// The map with no window over it; closes what pops up there.
	public static void ToQuietMap()
	{
		GameSession.EnterMap();
		for (int quiet = 0, i = 0; quiet < 60 && i < 600; i++, quiet++)
		{
			if (LoginState.Instance.GetPopUpWindow() != null)
			{
				LoginState.Instance.ClosePopUpWindow();
				quiet = 0;
			}
			GameSession.Step();
		}
	}

	public static bool Ready()
	{
		GameLogic g = GameLogic.Singleton;
		return g.IsMoveAble() && g.IsNothingMoving() && g.m_blockArea.DropingBlockCount == 0 && g.m_blockArea.EatingBlockCount == 0;
	}

	public static void Settle()
	{
		GameSession.Step(40);
		Assert.True(GameSession.StepUntil(Ready, 500));
	}

	static Vector2 Screen(int x, int y)
	{
		float scale = UnityEngine.Screen.height / (float)BaseApplication.BaseSingleton.Height;
		return new Vector2(GameLogic.GetXPos(x) * scale, UnityEngine.Screen.height - GameLogic.GetYPos(x, y) * scale);
	}

	public static void Drag(int x0, int y0, int x1, int y1)
	{
		Vector2 from = Screen(x0, y0), to = Screen(x1, y1);
		GameInput.Swipe(from.x, from.y, to.x, to.y);
	}

	public static void Tap(int x, int y)
	{
		Vector2 at = Screen(x, y);
		GameInput.Touch(at.x, at.y);
	}

	// The colour of each cell's block, 0 where there is none.
	public static int[,] Colors()
	{
		var colors = new int[GameLogic.BlockCountX, GameLogic.BlockCountY];
		for (int x = 0; x < GameLogic.BlockCountX; x++)
			for (int y = 0; y < GameLogic.BlockCountY; y++)
				colors[x, y] = GameLogic.Singleton.m_blocks[x, y] == null ? 0 : (int)GameLogic.Singleton.m_blocks[x, y].color;
		return colors;
	}

	// Every cell of the board has its block, shown in the cell with the sprite of its colour.
	public static void AssertShownAsPlayed()
	{
		for (int x = 0; x < GameLogic.BlockCountX; x++)
			for (int y = 0; y < GameLogic.BlockCountY; y++)
			{
				GameBlock block = GameLogic.Singleton.m_blocks[x, y];
				Assert.Equal(GameLogic.Singleton.PlayingStageData.GridData[x, y] != 0, block != null);
				if (block == null)
					continue;
				Assert.True(block.m_blockTransform.gameObject.activeInHierarchy);
				Assert.Equal(new Vector3(GameLogic.GetXPos(x), -GameLogic.GetYPos(x, y)), block.m_blockTransform.localPosition);
				if (block.special == TSpecialBlock.Normal)
					Assert.Equal("Item" + (int)block.color, block.m_blockSprite.spriteName);
			}
	}

	// Makes moves that match, the best first by prefer(colour, lowest row of the move), until the steps run
	// out or the stage's goals are met (the stage then ends by itself).
	public static void Play(Func<TBlockColor, int, int> prefer)
	{
		while (GameLogic.Singleton.PlayingStageData.StepLimit > 0 && !GameLogic.Singleton.IsStageFinish() && GameSession.StepUntil(Ready, 300))
			Move(prefer);
	}

	// Makes the best matching move by prefer(colour, lowest row of the move).
	public static void Move(Func<TBlockColor, int, int> prefer)
	{
		int[] move = FindMove(prefer);
		Assert.NotNull(move);
		int steps = GameLogic.Singleton.PlayingStageData.StepLimit;
		Drag(move[0], move[1], move[2], move[3]);
		// A move made as the last collected blocks reach their goals is not taken: the stage is over.
		Assert.True(GameSession.StepUntil(() => GameLogic.Singleton.PlayingStageData.StepLimit < steps || GameLogic.Singleton.IsStageFinish(), 100));
		GameSession.Step(20);
	}

	static int[] FindMove(Func<TBlockColor, int, int> prefer)
	{
		int[,] colors = Colors();
		Func<int, int, int> c = (x, y) => x < 0 || y < 0 || x >= 9 || y >= 9 || colors[x, y] == 0 || GameLogic.Singleton.m_blocks[x, y].special != TSpecialBlock.Normal ? 0 : colors[x, y];
		int[] best = null;
		int bestScore = int.MinValue;
		for (int y = 0; y < 9; y++)
			for (int x = 0; x < 9; x++)
				for (int d = 0; d < 2; d++)
				{
					int x2 = x + 1 - d, y2 = y + d;
					if (c(x, y) == 0 || c(x2, y2) == 0 || c(x, y) == c(x2, y2))
						continue;
					Func<int, int, int> s = (px, py) => px == x && py == y ? c(x2, y2) : px == x2 && py == y2 ? c(x, y) : c(px, py);
					foreach (int[] p in new[] { new[] { x, y }, new[] { x2, y2 } })
					{
						int col = s(p[0], p[1]), h = 1, v = 1;
						for (int i = p[0] - 1; s(i, p[1]) == col; i--) h++;
						for (int i = p[0] + 1; s(i, p[1]) == col; i++) h++;
						for (int j = p[1] - 1; s(p[0], j) == col; j--) v++;
						for (int j = p[1] + 1; s(p[0], j) == col; j++) v++;
						if ((h >= 3 || v >= 3) && prefer((TBlockColor)col, y2) > bestScore)
						{
							bestScore = prefer((TBlockColor)col, y2);
							best = new[] { x, y, x2, y2 };
						}
					}
				}
		return best;
	}

	// Leaves the level through the menu's quit button and, when moves were made, its result board (and
	// closes again the stage that Enter opened); returns the fail reason that board was shown for.
	public static TGameFailReason Quit()
	{
		TGameFailReason reason = TGameFailReason.None;
		Settle();
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		GameSession.Step(30);
		if (GameSession.Window<UIQuitGame>() != null)
		{
			Assert.True(GameSession.Click<UIQuitGame>("QuitBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 500));
			reason = GameLogic.Singleton.GetFailReason();
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		}
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 500));
		if (s_openedFrom > 0)
		{
			SetProgress(s_openedFrom, LocalUser.Current.FinishedStageCount);
			s_openedFrom = 0;
		}
		return reason;
	}
}
