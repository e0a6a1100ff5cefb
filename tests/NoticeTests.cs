// J32 version, notices, rating: the new-version notice that the server's version info (kept in the
// DB) brings up when the player enters the map from the login screen, once a day unless the update is
// forced; the toast notice on the map.
using UnityEngine;
using Xunit;

public class NoticeTests
{
	static void EnterFromLoginScreen()
	{
		UIWindowManager.Singleton.GetUIWindow<UILogin>().ShowWindow();
		Assert.True(GameSession.Click<UILogin>("StartBtn"));
		GameSession.Step(60);
	}

	[Fact]
	public void ANewerVersionIsOfferedOnceADayAndAForcedOneEveryTime()
	{
		GameSession.EnterMap();
		DB.SetString("NewVersion", "2");
		DB.SetString("NewVersionUrl", "http://127.0.0.1/download");
		DB.SetString("NewVersionContents", ZipHelper.GZipCompressString("Faster levels"));
		DB.SetInt("ForceUpdate", 0);
		DB.DeleteKey("LastShowNewVersionDay");
		try
		{
			EnterFromLoginScreen();
			Assert.NotNull(GameSession.Window<UINewVersion>());
			Assert.Equal("Faster levels", GameSession.Label<UINewVersion>("MessageLabel"));
			Assert.Equal("Your version 1, new version 2", GameSession.Label<UINewVersion>("VersionLabel"));
			Assert.True(GameSession.Click<UINewVersion>("CancelBtn"));
			GameSession.Step(20);
			Assert.Null(LoginState.Instance.GetPopUpWindow());

			EnterFromLoginScreen();
			Assert.Null(LoginState.Instance.GetPopUpWindow());

			DB.SetInt("ForceUpdate", 1);
			EnterFromLoginScreen();
			Assert.NotNull(GameSession.Window<UINewVersion>());
			Assert.Equal("This version is too old. Please update.", GameSession.Label<UINewVersion>("MessageLabel"));
			Assert.False(GameSession.Window<UINewVersion>().GetChildComponent<UIButton>("CancelBtn").gameObject.activeSelf);
			Player.PressKey(KeyCode.Escape);
			GameSession.Step(20);
			Assert.NotNull(GameSession.Window<UINewVersion>());
			Assert.DoesNotContain("Exception", GameSession.TakeErrors());
		}
		finally
		{
			while (LoginState.Instance.ClosePopUpWindow(true, false))
				GameSession.Step();
			DB.DeleteKey("NewVersion");
			DB.DeleteKey("ForceUpdate");
			GlobalVars.HasNewVersion = false;
		}
	}

	[Fact]
	public void ATapOnAStageRewardShowsItsToastForAMoment()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(0);
		Assert.True(GameSession.TapMap("StageRewardBoard"));
		GameSession.Step(5);
		Assert.NotNull(GameSession.Window<UIInGameNotice>());
		Assert.StartsWith("第 ", GameSession.Window<UIInGameNotice>().GetChildComponent<UILabel>("NoticeMap/Content").text);
		Assert.Null(LoginState.Instance.GetPopUpWindow());
		GameSession.Step(60);
		Assert.NotNull(GameSession.Window<UIInGameNotice>());
		GameSession.Step(30);
		Assert.Null(GameSession.Window<UIInGameNotice>());
		GameSession.SetStageProgress(saved);
	}
}
