// The profile (change name and head, view another player, praise) and the social login through
// the Facebook stand-in, against the server stand-in.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProfileTests
{
	static CloudGameUser ServerCopy(string userId)
	{
		var user = new CloudGameUser { UserId = userId };
		Assert.NotNull(CloudTests.Wait<CloudUser>(done => user.Refresh((u, state) => done(u))));
		return user;
	}

	[Fact]
	public void NameAndHeadChangedOnTheProfileReachTheServer()
	{
		CloudTests.LogIn();
		try
		{
			Assert.True(GameInput.Click("MyInfoBtn"));
			GameSession.Step(5);
			Assert.NotNull(GameSession.Window<UIUserInfo>());
			Assert.True(GameSession.Click<UIUserInfo>("EditNameBtn"));
			UIChangeName change = GameSession.Window<UIChangeName>();
			Assert.NotNull(change);

			Assert.True(GameInput.Type("NameTxt", ""));
			Assert.False(GameSession.Click<UIChangeName>("OKBtn"));
			Assert.True(GameInput.Type("NameTxt", "Tester"));
			Transform heads = change.GetChildComponent<Transform>("Heads");
			Assert.Equal(6, heads.childCount);
			Assert.True(UICamera.Click(heads.GetChild(2).gameObject));
			Assert.True(GameSession.Click<UIChangeName>("OKBtn"));
			Assert.Null(GameSession.Window<UIChangeName>());
			Assert.Equal("Tester", GameSession.Label<UIUserInfo>("NameText"));
			Assert.Equal("3", LocalUser.Current.LocalHead);

			CloudGameUser saved = null;
			Assert.True(CloudTests.WaitUntil(() => (saved = ServerCopy(CloudLoginManager.Instance.CurrentUser.UserId)).HeadUrl == "3"));
			Assert.Equal("Tester", saved.DisplayName);
			Assert.Equal(KiiUserType.Registered, saved.UserType);
			Assert.True(GameSession.Click<UIUserInfo>("CancelBtn"));
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void AnotherPlayersProfileCanBePraisedOnce()
	{
		CloudTests.LogIn();
		try
		{
			CloudGameUser other = CloudTests.OtherPlayer("praised-player");
			other.AvailabeStage = 12;
			other["ChallengeReputation"] = 30;
			Assert.True(CloudTests.Wait<bool>(done => other.Save(() => done(true), () => done(false))));

			UIUserInfo info = UIWindowManager.Singleton.GetUIWindow<UIUserInfo>();
			info.ShowDetailsByUserId(other.UserId);
			Assert.True(CloudTests.WaitUntil(() => GameSession.Label<UIUserInfo>("LevelTxt") == "12"));
			Assert.Equal("30", GameSession.Label<UIUserInfo>("ReputationTxt"));
			Assert.False(info.GetChildComponent<UIButton>("EditNameBtn").gameObject.activeSelf);

			Assert.True(GameSession.Click<UIUserInfo>("SentimentBtn"));
			var query = new CloudQuery(CloudClause.And(CloudClause.Equals("UserId", other.UserId), CloudClause.Equals("DataType", (int)UserDataType.SpeechData)));
			Func<int> praise = () => CloudTests.Wait<System.Collections.Generic.List<CloudObject>>(done => new CloudBucket("UserShareData").Query(query, (list, state) => done(list))).Sum(p => p.Get<int>("Value1"));
			Assert.True(CloudTests.WaitUntil(() => praise() == 1));
			Assert.False(LocalUser.Current.CanSentiment(other.UserId));

			// Shown again, the praise button stays away.
			GameSession.Step(150);
			Assert.True(GameSession.Click<UIUserInfo>("CancelBtn"));
			info.ShowDetailsByUserId(other.UserId);
			Assert.True(CloudTests.WaitUntil(() => !info.GetChildComponent<UIButton>("SentimentBtn").gameObject.activeSelf));
			Assert.True(GameSession.Click<UIUserInfo>("CancelBtn"));

			// The player's own profile, shown after another's, can be renamed again.
			info.ShowDetailsByUserId();
			GameSession.Step(5);
			Assert.True(info.GetChildComponent<UIButton>("EditNameBtn").gameObject.activeSelf);
			Assert.True(GameSession.Click<UIUserInfo>("CancelBtn"));
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Logs in with the Facebook stand-in's account from the change-name window and waits for the end.
	static void FacebookLogin(SocialLoginState end)
	{
		UIWindowManager.Singleton.GetUIWindow<UIChangeName>().ShowChangeNameUI("", null);
		GameSession.Step(2);
		Assert.True(GameSession.Click<UIChangeName>("SocialLoginBtn"));
		Assert.True(CloudTests.WaitUntil(() => SocialLoginManager.Instance.CurrentLoginState == end));
	}

	// A start past stage 1 shows the login screen, whose Facebook button signs in and then opens the map.
	[Fact]
	public void FacebookLoginFromTheLoginScreenTakesTheProgressToTheAccountAndOpensTheMap()
	{
		CloudTests.LogIn();
		int finished = GameSession.SetStageProgress(1);
		try
		{
			// As a start leaves it when its loading ends on the login screen.
			GlobalVars.InitFinished = false;
			GlobalVars.CurAppFlow = TAppFlow.LoginScreen;
			UIWindowManager.Singleton.GetUIWindow<UILogin>().ShowWindow();
			// As a start leaves it after a level won and closed before the map: the head moves on to stage 2.
			LocalUser.Current.NeedMoveHeadToNextStage = 1;
			Facebook.Unity.FB.Account = new Facebook.Unity.FB.User { Id = "fb-1001", Name = "Fiona" };
			Assert.True(GameSession.Click<UILogin>("FacebookBtn"));
			Assert.True(CloudTests.WaitUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && GameSession.Window<UILogin>() == null));
			Assert.Equal("fb-1001", CloudLoginManager.Instance.Account);
			Assert.True(CloudTests.WaitUntil(() => ServerCopy(CloudLoginManager.Instance.CurrentUser.UserId).AvailabeStage == 2));
			// The sync and the head's move each ask for the player's record among the recommended friends: one is made.
			CloudTests.Settle();
			Assert.Equal(2, Assert.Single(FriendTests.Find("FriendNomination", CloudClause.Equals("UserId", CloudLoginManager.Instance.CurrentUser.UserId))).Get<int>("AvailabeStage"));
		}
		finally
		{
			Facebook.Unity.FB.Account = null;
			GameSession.SetStageProgress(finished);
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void FacebookLoginMovesThePlayerToTheSocialAccountAndItsProgress()
	{
		CloudTests.LogIn();
		int finished = GameSession.SetStageProgress(7);
		string deviceUser = CloudLoginManager.Instance.CurrentUser.UserId;
		try
		{
			// No Facebook account on the device: the dialog is cancelled and the login fails.
			Facebook.Unity.FB.Account = null;
			FacebookLogin(SocialLoginState.Failed);
			Assert.False(SocialLoginManager.Instance.HasLogined());
			Assert.Equal(deviceUser, CloudLoginManager.Instance.CurrentUser.UserId);
			Assert.True(GameSession.Click<UISocialLoginConnect>("OKBtn"));

			Facebook.Unity.FB.Account = new Facebook.Unity.FB.User { Id = "fb-1001", Name = "Fiona" };
			FacebookLogin(SocialLoginState.Success);
			Assert.True(SocialLoginManager.Instance.HasLogined());
			Assert.Equal("fb-1001", CloudLoginManager.Instance.Account);
			Assert.NotEqual(deviceUser, CloudLoginManager.Instance.CurrentUser.UserId);
			Assert.Equal(KiiLoginState.LoginSuccess, CloudLoginManager.Instance.CurrLoginState);
			Assert.Equal("Fiona", LocalUser.Current.DisplayName);
			Assert.Equal("fb-1001", DB.GetString("CloudAccount"));
			Assert.Null(GameSession.Window<UIChangeName>());
			Assert.True(CloudTests.WaitUntil(() => ServerCopy(CloudLoginManager.Instance.CurrentUser.UserId).AvailabeStage == 8));

			// Another device, with a new account and no progress: the same Facebook account brings the
			// progress back.
			CloudLoginManager.Instance.LogOut();
			GameSession.SetStageProgress(0);
			CloudLoginManager.Instance.RetryAutoLogin();
			Assert.True(CloudTests.WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess));
			Assert.NotEqual("fb-1001", CloudLoginManager.Instance.Account);
			FacebookLogin(SocialLoginState.Success);
			Assert.Equal("fb-1001", CloudLoginManager.Instance.Account);
			Assert.Equal(8, LocalUser.Current.StageAvailableCount);
			Assert.Equal(7, LocalUser.Current.FinishedStageCount);
			Assert.Equal(21, LocalUser.Current.StageStars.Sum());
			Func<UIWindow> download = () => GameInput.VisibleWindows().FirstOrDefault(w => w.prefabName == "UIDownloadProgress");
			Assert.True(GameSession.StepUntil(() => download() != null, 300));
			Assert.Equal(string.Format(Localization.Get("LoginSuccessProgressDownloaded"), 8), download().GetChildComponent<UILabel>("MessageLabel").text);
			Assert.True(UICamera.Click(download().GetChildComponent<Transform>("OKBtn").gameObject));
			Assert.True(GameSession.StepUntil(() => download() == null && !GlobalVars.IsLoading, 300));
		}
		finally
		{
			Facebook.Unity.FB.Account = null;
			GameSession.SetStageProgress(finished);
			CloudTests.LogOut();
		}
		Assert.False(SocialLoginManager.Instance.HasLogined());
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
