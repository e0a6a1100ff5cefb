// The booted game that the job tests share: the app can be made once per process, so the whole run
// boots it once (as the host does) and the tests drive it with frames, clicks and taps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("TestsByName", "Game.Tests")]
[assembly: TestCaseOrderer("TestsByName", "Game.Tests")]

// The tests share one booted game, so each run takes them in one order: classes, then their tests, by name.
public class TestsByName : ITestCollectionOrderer, ITestCaseOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
	{
		return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
	}

	public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cases) where T : ITestCase
	{
		return cases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
	}
}

public static class GameSession
{
	static bool s_booted;
	static StubServer.GameServer s_server;
	static readonly StringWriter s_errors = new StringWriter();

	// The loopback port that the game's CloudInitializing.Url points at; nothing listens there until
	// StartServer, so the game boots offline.
	public static int ServerPort { get; private set; }

	// Boots the game once, with a fresh PlayerPrefs folder, and steps until its loading has finished.
	public static void Boot()
	{
		if (s_booted)
			return;
		s_booted = true;
		Console.SetError(s_errors);
		Player.DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Player.Reset();
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		GameScene.Boot(new[] { "CloudInitializing.Url=http://127.0.0.1:" + ServerPort });
		Assert.True(StepUntil(() => Match3Application.Singleton != null && Match3Application.Singleton.LoadingFinished, 3000), "loading did not finish");
	}

	// Starts the server stand-in at ServerPort; the game's next requests reach it.
	public static void StartServer()
	{
		if (s_server == null)
			s_server = StubServer.GameServer.Start(ServerPort);
	}

	// Stops the server stand-in and drops its data; the game's next requests fail as offline ones do.
	public static void StopServer()
	{
		if (s_server != null)
			s_server.Stop();
		s_server = null;
	}

	// Boots if need be and brings the game to the map with its HUD and no window or menu open over it:
	// passes the comic of a new player, leaves a level that a failed test stopped in and closes pop-ups.
	public static void EnterMap()
	{
		Boot();
		if (Window<UIComic>() != null)
			Assert.True(Click<UIComic>("SkipBtn"));
		if (GameLogic.Singleton != null && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
		{
			GameState.Instance.CloseAllPopUpWindow();
			GlobalVars.GotoMap();
		}
		Assert.True(StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && MapController.Instance != null && !GlobalVars.IsLoading, 500), "no map");
		LoginState.Instance.CloseAllPopUpWindow();
		if (HudManager.Instance.IsMainMuneShowingExtend)
			HudManager.Instance.HideAllExtendBtn();
		HudManager.Instance.ShowMapItems();
		Step(60);
	}

	// What the game and the engine stand-in wrote to stderr (errors, and exceptions that scripts threw and
	// the frame loop caught) since the last call.
	public static string TakeErrors()
	{
		string text = s_errors.ToString();
		s_errors.GetStringBuilder().Clear();
		return text;
	}

	// The addresses that Application.OpenURL was given (its stand-in prints them) while the action ran;
	// an empty address is left out.
	public static string[] OpenedUrls(Action action)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return Regex.Matches(output.ToString(), @"\[Application\] OpenURL (\S+)").Select(m => m.Groups[1].Value).ToArray();
	}

	public static void Step(int frames = 1)
	{
		Player.Run(frames);
	}

	// Steps until the condition holds, at most maxFrames frames; false if it never did.
	public static bool StepUntil(Func<bool> condition, int maxFrames = 500)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition())
				return true;
			Player.Step();
		}
		return condition();
	}

	// The visible window of that type, or null.
	public static T Window<T>() where T : UIWindow
	{
		return GameInput.VisibleWindows().OfType<T>().FirstOrDefault();
	}

	// Clicks the named button of the visible window of that type, once the window's show effect is over as
	// a player's tap would, and runs a frame; false if there is no such window or button, or it can't be
	// clicked.
	public static bool Click<T>(string button) where T : UIWindow
	{
		StepUntil(() => Window<T>() == null || Window<T>().uiWindowState != UIWindowStateEnum.PlayingShowEffect, 100);
		T window = Window<T>();
		Transform t = window == null ? null : window.mUIObject.GetComponentsInChildren<Transform>().FirstOrDefault(c => c.name == button);
		bool clicked = t != null && UICamera.Click(t.gameObject);
		Step();
		return clicked;
	}

	// Taps the 3-D map object of that name (e.g. Stage1) where the map camera shows it, once the map takes
	// taps (no move under way, no window blurring it), and runs the frames the touch takes.
	public static bool TapMap(string name)
	{
		StepUntil(() => MapController.Instance == null || MapController.Instance.HeadMoveFlow == MapController.MoveFlow.None && !CameraEffectManager.Singleton.Blured, 300);
		bool found = GameInput.TapMapObject(name);
		Step(3);
		return found;
	}

	public static string Label<T>(string name) where T : UIWindow
	{
		T window = Window<T>();
		UILabel label = window == null ? null : window.GetChildComponent<UILabel>(name);
		return label == null ? null : label.text;
	}

	// Sets the player's stage progress as the developer control does (stages 1..finished cleared with 3 stars,
	// the next one open), shows that stage on the map and returns the finished count it replaced. Lowered
	// progress rebuilds the map area, whose stages only ever open in the game.
	public static int SetStageProgress(int finished)
	{
		LocalUser u = LocalUser.Current;
		int old = u.FinishedStageCount;
		u.FinishedStageCount = finished;
		u.StageAvailableCount = finished + 1;
		for (int i = 0; i < CapsConfig.TotalStageCount; i++)
		{
			u.StageStars[i] = i < finished ? 3 : 0;
			u.StageScores[i] = i < finished ? 99999 : 0;
		}
		u.TotalStar = u.StageStars.Sum() + u.RiddleStars.Sum();
		u.StageFTUEFinished = finished;
		u.NeedMoveHeadToNextStage = 0;
		DB.SetIntArray("StageStars", u.StageStars);
		DB.SetIntArray("StageScores", u.StageScores);
		DB.SetInt("StageAvailableCount", u.StageAvailableCount);
		DB.SetInt("FinishedStageCount", u.FinishedStageCount);
		DB.SetInt("NeedMoveHeadToNextStage", 0);
		GlobalVars.CurStageNum = u.StageAvailableCount;
		MapController map = MapController.Instance;
		if (map != null)
		{
			if (map.GetMapAreaIndex(u.StageAvailableCount) != map.CurrentMapIndex || finished < old)
				map.ChangeMapArea(map.GetMapAreaIndex(u.StageAvailableCount), true);
			map.RefreshMapStages();
			map.MoveToStage(u.StageAvailableCount);
			Step(60);
		}
		return old;
	}
}
