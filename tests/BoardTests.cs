// J5: match-3 play (draft)
using System;
using System.Text;
using UnityEngine;
using Xunit;

public class BoardTests
{
	static string Board()
	{
		var sb = new StringBuilder();
		GameLogic g = GameLogic.Singleton;
		for (int y = 0; y < GameLogic.BlockCountY; y++)
		{
			for (int x = 0; x < GameLogic.BlockCountX; x++)
			{
				var b = g.m_blocks[x, y];
				sb.Append(b == null ? " ." : " " + (int)b.color + (b.special == TSpecialBlock.Normal ? "" : b.special.ToString().Substring(0, 1)));
			}
			sb.Append('\n');
		}
		return sb.ToString();
	}

	static string Visual()
	{
		var sb = new StringBuilder();
		GameLogic g = GameLogic.Singleton;
		for (int y = 0; y < GameLogic.BlockCountY; y++)
			for (int x = 0; x < GameLogic.BlockCountX; x++)
			{
				var b = g.m_blocks[x, y];
				if (b == null) continue;
				var p = b.m_blockTransform.localPosition;
				if (Mathf.Abs(p.x - GameLogic.GetXPos(x)) > 1 || Mathf.Abs(p.y + GameLogic.GetYPos(x, y)) > 1 || !b.m_blockTransform.gameObject.activeInHierarchy)
					sb.Append("pos " + x + "," + y + " " + p + " active " + b.m_blockTransform.gameObject.activeInHierarchy + "\n");
				sb.Append(b.m_blockSprite.spriteName + (x == 8 ? "\n" : " "));
			}
		return sb.ToString();
	}

	// A swap that makes a line of three, best first by the score that prefer gives the line's colour; false if none.
	static bool FindMove(Func<TBlockColor, int, int> prefer, out int[] move)
	{
		GameLogic g = GameLogic.Singleton;
		move = null;
		int best = int.MinValue;
		Func<int, int, TBlockColor> c = (x, y) => x < 0 || y < 0 || x >= 9 || y >= 9 || g.m_blocks[x, y] == null || g.m_blocks[x, y].special != TSpecialBlock.Normal ? TBlockColor.None : g.m_blocks[x, y].color;
		for (int y = 0; y < 9; y++)
			for (int x = 0; x < 9; x++)
				for (int d = 0; d < 2; d++)
				{
					int x2 = x + 1 - d, y2 = y + d;
					TBlockColor a = c(x, y), b = c(x2, y2);
					if (a == TBlockColor.None || b == TBlockColor.None || a == b)
						continue;
					Func<int, int, TBlockColor> s = (px, py) => px == x && py == y ? b : px == x2 && py == y2 ? a : c(px, py);
					foreach (var p in new[] { new[] { x, y }, new[] { x2, y2 } })
					{
						TBlockColor col = s(p[0], p[1]);
						int h = 1, v = 1;
						for (int i = p[0] - 1; s(i, p[1]) == col; i--) h++;
						for (int i = p[0] + 1; s(i, p[1]) == col; i++) h++;
						for (int j = p[1] - 1; s(p[0], j) == col; j--) v++;
						for (int j = p[1] + 1; s(p[0], j) == col; j++) v++;
						if ((h >= 3 || v >= 3) && prefer(col, Math.Max(y, y2)) > best)
						{
							best = prefer(col, Math.Max(y, y2));
							move = new[] { x, y, x2, y2 };
						}
					}
				}
		return move != null;
	}

	static bool Ready()
	{
		GameLogic g = GameLogic.Singleton;
		return g.IsMoveAble() && g.IsNothingMoving() && g.m_blockArea.DropingBlockCount == 0 && g.m_blockArea.EatingBlockCount == 0;
	}

	static void Drag(int x0, int y0, int x1, int y1)
	{
		float h = Screen.height / (float)BaseApplication.BaseSingleton.Height;
		GameInput.Swipe(GameLogic.GetXPos(x0) * h, Screen.height - GameLogic.GetYPos(x0, y0) * h, GameLogic.GetXPos(x1) * h, Screen.height - GameLogic.GetYPos(x1, y1) * h);
	}


	static void Enter(int stage)
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LocalUser.Current.StageAvailableCount = Math.Max(stage, LocalUser.Current.StageAvailableCount);
		MapController.Instance.RefreshMapStages();
		Assert.True(GameSession.TapMap("Stage" + stage));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing && Ready(), 1000));
	}

	static void Play(Func<TBlockColor, int, int> prefer)
	{
		int moves = 0;
		while (GameLogic.Singleton.PlayingStageData.StepLimit > 0 && moves < 40)
		{
			GameSession.Step(20);
			if (!GameSession.StepUntil(Ready, 500)) { Console.Out.WriteLine("not moveable " + GameLogic.Singleton.GetGameFlow()); break; }
			int[] m;
			bool target = false;
			if (!FindMove(prefer, out m)) { Console.Out.WriteLine("no move"); break; }
			int before = GameLogic.Singleton.PlayingStageData.StepLimit;
			Drag(m[0], m[1], m[2], m[3]);
			GameSession.StepUntil(() => GameLogic.Singleton.PlayingStageData.StepLimit != before, 100);
			moves++;
			Console.Out.WriteLine("move " + string.Join(",", m) + " steps " + GameLogic.Singleton.PlayingStageData.StepLimit + " t=" + Time.time);
		}
	}

	static void Show(int n, int frames = 50)
	{
		for (int i = 0; i < n; i++)
		{
			GameSession.Step(frames);
			Console.Out.WriteLine("t=" + Time.time + " flow " + GameLogic.Singleton.GetGameFlow() + " app " + GlobalVars.CurAppFlow + " fail " + GameLogic.Singleton.GetFailReason() + " hearts " + HeartManager.HeartCount + " avail " + LocalUser.Current.StageAvailableCount);
			Console.Out.WriteLine(GameInput.Describe());
		}
		Console.Out.WriteLine("ERRORS " + GameSession.TakeErrors());
	}

	[Fact]
	public void ExploreWin()
	{
		Enter(1);
		Play((c, y) => c == TBlockColor.Purple || c == TBlockColor.Green ? 1 : 0);
		Show(3, 200);
		Console.Out.WriteLine("next " + GameInput.Click("NextLevelBtn"));
		Show(6);
	}

	[Fact]
	public void ExploreLose()
	{
		Enter(2);
		Play((c, y) => -y);
		Show(2);
		Console.Out.WriteLine("giveup " + GameInput.Click("GiveUpBtn"));
		Show(4);
		Console.Out.WriteLine("close " + GameInput.Click("CloseBtn"));
		Show(4);
	}
}
