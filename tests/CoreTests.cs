// Issues 7 and 8, the app core and the window framework in the booted game: a state change tears the
// old state down one frame later and each state is made once; the pop-up stack; delayed functions;
// windows made once with their show and hide states and callbacks; children found by path; strings by
// key.
using System;
using UnityEngine;
using Xunit;

public class CoreTests
{
	static void EnterStageOne()
	{
		Assert.True(GameSession.TapMap("Stage1"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
	}

	static void LeaveLevel()
	{
		Func<bool> playing = () => GameSession.Window<UIGameBottom>() != null && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing
			&& GameInput.FindButton("MainBtn") != null && !UIWindowManager.Singleton.IsVisible<UIStageTarget>();
		// A new player's first stage opens with its tutorial, which holds the board until it is skipped.
		Assert.True(GameSession.StepUntil(() => playing() || GameSession.Window<UIFTUE>() != null, 1000));
		if (GameSession.Window<UIFTUE>() != null)
			Assert.True(GameSession.Click<UIFTUE>("SkipBtn"));
		Assert.True(GameSession.StepUntil(playing, 1000));
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(10);
		Player.PressKey(KeyCode.Escape);
		Assert.True(GameSession.StepUntil(() => BaseApplication.BaseSingleton.mCurGameState == LoginState.Instance && GlobalVars.CurAppFlow == TAppFlow.Map, 500));
	}

	[Fact]
	public void TheOldStateIsTornDownTheFrameAfterAChangeAndEachStateIsMadeOnce()
	{
		GameSession.EnterMap();
		HeartManager.AddHeart(HeartManager.MaxHeartCount);
		LoginState login = LoginState.Instance;
		EnterStageOne();
		UIWindow stageInfo = login.GetPopUpWindow();
		Assert.IsType<UIStageInfo>(stageInfo);
		Assert.True(GameSession.StepUntil(() => BaseApplication.BaseSingleton.mCurGameState is GameState, 500));
		Assert.Equal(StateEnum.Game, BaseApplication.BaseSingleton.CurStateEnum);
		Assert.Same(stageInfo, login.GetPopUpWindow());
		Assert.True(stageInfo.Visible);
		GameSession.Step();
		Assert.Null(login.GetPopUpWindow());
		Assert.Contains(stageInfo.uiWindowState, new[] { UIWindowStateEnum.PlayingHideEffect, UIWindowStateEnum.Hide });

		GameState game = GameState.Instance;
		GameLogic logic = GameLogic.Singleton;
		LeaveLevel();
		Assert.Same(login, LoginState.Instance);
		EnterStageOne();
		LeaveLevel();
		Assert.Same(game, GameState.Instance);
		Assert.Same(logic, GameLogic.Singleton);
		Assert.Same(login, LoginState.Instance);
	}

	[Fact]
	public void PopUpWindowReplacesSubWindowsStackAndClosingBringsBackTheOneBeneath()
	{
		GameSession.EnterMap();
		State state = LoginState.Instance;
		UIWindow quit = UIWindowManager.Singleton.GetUIWindow<UIQuitConfirm>();
		UIWindow full = UIWindowManager.Singleton.GetUIWindow<UIHeartFull>();
		UIWindow hearts = UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>();

		state.PopUpWindow(quit);
		state.PopUpSubWindow(full);
		GameSession.Step(30);
		Assert.Same(full, state.GetPopUpWindow());
		Assert.Equal(1, state.SubWindowCount);
		Assert.True(quit.Visible && full.Visible);
		Assert.True(CameraEffectManager.Singleton.Blured);

		state.PopUpWindow(hearts);
		GameSession.Step(30);
		Assert.Same(hearts, state.GetPopUpWindow());
		Assert.Equal(0, state.SubWindowCount);
		Assert.False(quit.Visible || full.Visible);

		state.PopUpSubWindow(quit);
		GameSession.Step(30);
		Assert.True(state.ClosePopUpWindow());
		GameSession.Step(30);
		Assert.Same(hearts, state.GetPopUpWindow());
		Assert.False(quit.Visible);
		Assert.True(hearts.Visible);

		Assert.True(state.ClosePopUpWindow());
		GameSession.Step(30);
		Assert.Null(state.GetPopUpWindow());
		Assert.False(hearts.Visible);
		Assert.False(CameraEffectManager.Singleton.Blured);
		Assert.False(state.ClosePopUpWindow());
	}

	[Fact]
	public void DelayedFunctionsRunOnceWhenTheirTimeOrConditionHasCome()
	{
		GameSession.EnterMap();
		int timed = 0, conditional = 0;
		bool ready = false;
		Timer.AddDelayFunc(0.1f, () => timed++);
		Timer.AddDelayFunc(() => ready, () => conditional++);
		GameSession.Step(4);
		Assert.Equal(0, timed);
		GameSession.Step(2);
		Assert.Equal(1, timed);
		Assert.Equal(0, conditional);
		ready = true;
		GameSession.Step(20);
		Assert.Equal(1, timed);
		Assert.Equal(1, conditional);
	}

	[Fact]
	public void AWindowIsMadeOnceAndGoesThroughItsShowAndHideStatesWithItsCallbacks()
	{
		GameSession.EnterMap();
		UIWindow flash = UIWindowManager.Singleton.CreateWindow("UIFlash", UIWindowManager.Anchor.Center, false, true);
		Assert.Same(flash, UIWindowManager.Singleton.CreateWindow("UIFlash", UIWindowManager.Anchor.Center, false, true));
		Assert.Single(UIWindowManager.Singleton.AllWindows, w => w.prefabName == "UIFlash");
		Assert.False(flash.Visible);

		int shown = 0, hidden = 0, hideCallback = 0;
		flash.ShowWindow(() => shown++);
		Assert.True(flash.Visible);
		Assert.Equal(UIWindowStateEnum.PlayingShowEffect, flash.uiWindowState);
		GameSession.Step(30);
		Assert.Equal(UIWindowStateEnum.Show, flash.uiWindowState);
		Assert.Equal(1, shown);

		flash.SetHideWindowCallback(() => hideCallback++);
		flash.HideWindow(() => hidden++);
		Assert.Equal(UIWindowStateEnum.PlayingHideEffect, flash.uiWindowState);
		Assert.True(flash.Visible);
		GameSession.Step(30);
		Assert.Equal(UIWindowStateEnum.Hide, flash.uiWindowState);
		Assert.False(flash.Visible);
		Assert.Equal(1, hidden);
		Assert.Equal(1, hideCallback);

		flash.ShowWindow();
		flash.HideWindow(false);
		Assert.Equal(UIWindowStateEnum.Hide, flash.uiWindowState);
		Assert.False(flash.Visible);
		Assert.Equal(1, shown);
		Assert.Equal(1, hideCallback);
	}

	[Fact]
	public void ChildrenAreFoundByPathAndStringsByKey()
	{
		GameSession.EnterMap();
		UIInGameNotice notice = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
		UILabel mapContent = notice.GetChildComponent<UILabel>("NoticeMap/Content");
		Assert.Equal("NoticeMap", mapContent.transform.parent.name);
		Assert.Equal("NoticeBoard", notice.GetChildComponent<UILabel>("NoticeBoard/Content").transform.parent.name);
		Assert.Null(notice.GetChildComponent<UILabel>("NoticeMap/Missing"));
		Assert.Same(notice.GetChildComponent<UILabel>("MissionTitle"), notice.GetChildComponent<UILabel>("MissionBoard/MissionTitle"));

		Assert.Equal("This version is too old. Please update.", Localization.Get("VersionTooLow"));
		Assert.Equal("NoSuchKey", Localization.Get("NoSuchKey"));
	}
}
