// Version, notices, rating: the new-version notice that the server's version info (kept in the
// DB) brings up when the player enters the map from the login screen, once a day unless the update is
// forced; the rating that the head asks for on reaching stage 23; the toast notice on the map.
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

	// With the server's gold rating on, the head reaching stage 23 asks for a rating; agreeing opens the
	// store page and pays 100 coins.
	[Fact]
	public void RatingAtStage23OpensTheStorePageAndPays100Coins()
	{
		GameSession.EnterMap();
		ServerFlag.Instance.LoadServerFlag("OpenGoldRate,1");
		int saved = GameSession.SetStageProgress(22);
		try
		{
			LocalUser.Current.NeedMoveHeadToNextStage = 1;
			MapController.Instance.HeadMoveToStage(23);
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIMessageBox>() != null, 300));
			int coins = LocalUser.Current.Coins;
			string[] opened = GameSession.OpenedUrls(() => Assert.True(GameSession.Click<UIMessageBox>("RightBtn")));
			Assert.Equal(new[] { GameEnviroment.Instance.RateUrl }, opened);
			Assert.Equal(coins + 100, LocalUser.Current.Coins);
			Assert.Equal(1, GlobalVars.HasComment);
		}
		finally
		{
			GlobalVars.HasComment = 0;
			DB.DeleteKey("HasComment");
			ServerFlag.Instance.LoadServerFlag("");
			GameSession.SetStageProgress(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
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
