// Settings, back key and quit: the HUD menu's music and sound switches; the back key closes the
// top window, then asks to quit the app and quits it; in a level it leaves through the pause menu.
using UnityEngine;
using Xunit;

public class SettingsTests
{
	static void Back()
	{
		Player.PressKey(KeyCode.Escape);
		GameSession.Step(20);
	}

	static bool Click(string name)
	{
		bool clicked = GameInput.Click(name);
		GameSession.Step(20);
		return clicked;
	}

	[Fact]
	public void TheMenuSwitchesMusicAndSoundAndTheDbKeepsTheChoice()
	{
		GameSession.EnterMap();
		bool music = GlobalVars.UseMusic, sound = GlobalVars.UseSFX;
		Assert.True(Click("MainBtn"));
		Assert.True(Click("SettingBtn"));

		Assert.True(Click("MusicBtn"));
		Assert.Equal(!music, GlobalVars.UseMusic);
		Assert.Equal(music ? 0 : 1, DB.GetInt("Music"));
		Assert.Equal(!music, SingletonMonoBehaviour<AudioController>.Instance.musicEnabled);
		Assert.Equal(music ? "OptionMusic_Close" : "OptionMusic", HudManager.Instance.GetChildComponent<UIButton>("MusicBtn").normalSprite);
		Assert.True(Click("SoundBtn"));
		Assert.Equal(!sound, GlobalVars.UseSFX);
		Assert.Equal(sound ? 0 : 1, DB.GetInt("SFX"));

		Assert.True(Click("MusicBtn"));
		Assert.True(Click("SoundBtn"));
		Assert.Equal(music, GlobalVars.UseMusic);
		Assert.Equal(sound, GlobalVars.UseSFX);
		Assert.Equal(music ? 1 : 0, DB.GetInt("Music"));

		Back();
		Assert.False(HudManager.Instance.IsMainMuneShowingExtend);
		Assert.Null(LoginState.Instance.GetPopUpWindow());
	}

	[Fact]
	public void OnTheMapTheBackKeyClosesTheTopWindowAndThenAsksToQuit()
	{
		GameSession.EnterMap();
		Assert.True(Click("AddHeartBtn"));
		Assert.NotNull(GameSession.Window<UINoMoreHearts>());
		Assert.True(Click("GotoStoreBtn"));
		Assert.NotNull(GameSession.Window<UIStore>());

		Back();
		Assert.Null(GameSession.Window<UIStore>());
		Assert.NotNull(GameSession.Window<UINoMoreHearts>());
		Back();
		Assert.Null(LoginState.Instance.GetPopUpWindow());
		Back();
		Assert.NotNull(GameSession.Window<UIQuitConfirm>());
		Assert.True(Click("CancelBtn"));
		Assert.Null(GameSession.Window<UIQuitConfirm>());

		// Confirmed, the phone's SDK plug-in quits the app.
		Back();
		Assert.True(Click("ConfirmBtn"));
		Assert.True(Player.QuitRequested);
		Back();
		Assert.Null(GameSession.Window<UIQuitConfirm>());
		Assert.Equal(TAppFlow.Map, GlobalVars.CurAppFlow);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void InALevelTheBackKeyLeavesThroughThePauseMenu()
	{
		GameSession.EnterMap();
		HeartManager.AddHeart(HeartManager.MaxHeartCount);
		Assert.True(GameSession.TapMap("Stage1"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameBottom>() != null && GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_Playing, 1000));

		Back();
		Assert.Equal(TAppFlow.GameMode_Normal, GlobalVars.CurAppFlow);
		Assert.True(Click("MainBtn"));
		Assert.True(HudManager.Instance.IsMainMuneShowingExtend);
		Back();
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && GameObject.Find("Map3D").activeInHierarchy, 500));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
