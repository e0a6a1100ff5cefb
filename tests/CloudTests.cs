// The cloud account (device account, token and account login, the retry when the server comes
// back), the merge of LocalUser's [CloudSyncFlag] fields with the profile, the backup of a profile an
// older version saved and the rollback to a backup, and bucket queries with CloudClause, against the
// server stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

public class CloudTests
{
	// Brings the game online through its own retry, with the server stand-in running, on the map with its
	// HUD.
	internal static void LogIn()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		GameSession.StartServer();
		CloudLoginManager.Instance.RetryAutoLogin();
		Assert.True(WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess), "no login");
		CloseLoginPopUps();
	}

	// Logs in with that saved account of the server stand-in (password "secret") at the game's retry.
	static void LogInAs(string account)
	{
		DB.SetString("CloudAccount", account);
		DB.SetString("CloudPassword", "secret");
		CloudInitializing.Instance.Token = null;
		CloudLoginManager.Instance.RetryAutoLogin();
		Assert.True(WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess));
	}

	// Closes, as a player would, the windows that a login pops up on the map (festival pushes, notices,
	// rewards), one after the other.
	internal static void CloseLoginPopUps()
	{
		Settle();
		for (int i = 0; i < 20 && (LoginState.Instance.GetPopUpWindow() != null || MapPopManager.HasMapPopWindow()); i++)
		{
			LoginState.Instance.ClosePopUpWindow(true, false);
			GameSession.Step(30);
		}
	}

	// Steps until the condition holds, giving the server's answers real time to arrive; false after 10 s.
	internal static bool WaitUntil(Func<bool> condition)
	{
		var watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.Elapsed.TotalSeconds > 10)
				return false;
			GameSession.Step();
			Thread.Sleep(2);
		}
		return true;
	}

	// Runs frames for a moment, so that the requests under way get their answers.
	internal static void Settle()
	{
		var watch = Stopwatch.StartNew();
		WaitUntil(() => watch.ElapsedMilliseconds > 300);
	}

	// Leaves the game offline again, as other tests expect, with a fresh server for the next login.
	internal static void LogOut()
	{
		Settle();
		CloudLoginManager.Instance.LogOut();
		GameSession.StopServer();
		while (LoginState.Instance.ClosePopUpWindow(true, false))
			GameSession.Step();
		GameSession.Step(30);
	}

	// Sends a request and steps until its callback has run.
	internal static T Wait<T>(Action<Action<T>> send)
	{
		T result = default(T);
		bool done = false;
		send(r => { result = r; done = true; });
		Assert.True(WaitUntil(() => done), "no answer");
		return result;
	}

	// Another player's account, registered and logged in on the server stand-in; the game's own token is
	// kept, since a login makes its token the one that every request sends.
	internal static CloudGameUser OtherPlayer(string account)
	{
		string token = CloudInitializing.Instance.Token;
		var user = new CloudGameUser { Account = account, Passward = "secret", DisplayName = account };
		Assert.True(Wait<CloudRequestState>(done => user.Register((code, state) => done(state))).ResponseSuccess);
		Assert.NotNull(Wait<CloudUser>(done => user.Login((u, state) => done(u))));
		CloudInitializing.Instance.Token = token;
		return user;
	}

	[Fact]
	public void LoginStateFollowsTheServerAndTheSavedAccount()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LogOut();
		var states = new List<KiiLoginState>();
		Action<KiiLoginState> record = states.Add;
		CloudLoginManager.Instance.OnLoginStateChange += record;
		try
		{
			// Offline the retry fails and UICloudConnect offers the reconnect button.
			UIWindowManager.Singleton.GetUIWindow<UICloudConnect>().ShowWifiState();
			CloudLoginManager.Instance.RetryAutoLogin();
			Assert.True(WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginFailed));
			GameSession.StartServer();
			Assert.True(GameSession.Click<UICloudConnect>("ConnectFailedBtn"));
			Assert.True(WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess));
			Assert.Equal(new[] { KiiLoginState.Logining, KiiLoginState.LoginFailed, KiiLoginState.Logining, KiiLoginState.LoginSuccess }, states);
			string account = DB.GetString("CloudAccount"), password = DB.GetString("CloudPassword");
			string userId = CloudLoginManager.Instance.CurrentUser.UserId;
			Assert.False(string.IsNullOrEmpty(userId));
			Assert.Equal(CloudInitializing.Instance.Token, DB.GetString("kiitoken"));
			Assert.Equal(DB.GetString("UserShortId"), CloudLoginManager.Instance.CurrentUser.NumberId.ToString());
			// The login saves the profile twice, but its public data record is made once.
			Settle();
			Assert.Equal(1, Wait<int>(done => new CloudBucket("UserShareData").Count(new CloudQuery(CloudClause.Equals("UserId", userId)), (count, state) => done(count))));

			// A later start with a token the server no longer knows logs in with the saved account.
			CloudLoginManager.Instance.LogOut();
			DB.SetString("CloudAccount", account);
			DB.SetString("CloudPassword", password);
			CloudInitializing.Instance.Token = "stale";
			CloudLoginManager.Instance.RetryAutoLogin();
			Assert.True(WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess));
			Assert.Equal(userId, CloudLoginManager.Instance.CurrentUser.UserId);

			// A server that lost the account gets a new device account.
			LogOut();
			GameSession.StartServer();
			DB.SetString("CloudAccount", account);
			DB.SetString("CloudPassword", password);
			CloudLoginManager.Instance.RetryAutoLogin();
			Assert.True(WaitUntil(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess));
			Assert.NotEqual(userId, CloudLoginManager.Instance.CurrentUser.UserId);
			Assert.NotEqual(account, DB.GetString("CloudAccount"));

			// Offline mode never tries the server.
			states.Clear();
			CloudLoginManager.Instance.LogOut();
			GameEnviroment.Instance.OffLineMode = true;
			CloudLoginManager.Instance.RetryAutoLogin();
			Assert.Equal(KiiLoginState.OffLine, CloudLoginManager.Instance.CurrLoginState);
			Assert.Equal(new[] { KiiLoginState.LoginFailed, KiiLoginState.OffLine }, states);
		}
		finally
		{
			GameEnviroment.Instance.OffLineMode = false;
			CloudLoginManager.Instance.OnLoginStateChange -= record;
			LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void LoginMergesEachSyncedFieldByItsMode()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LogOut();
		GameSession.StartServer();
		CloudGameUser server = OtherPlayer("sync-player");
		server.DisplayName = "Server Name";
		server["ChallengeReputation"] = 9;
		server["Scores"] = "50,200";
		server["Gold"] = 5;
		server.TotalStar = 40;
		Assert.True(Wait<bool>(done => server.Save(() => done(true), () => done(false))));
		// The profile was last saved by an older version of the game.
		server["Version"] = "0";
		Assert.NotNull(Wait<CloudUser>(done => server.Update((u, state) => done(u))));

		int reputation = LocalUser.Current.Reputation;
		int[] scores = LocalUser.Current.StageScores.Take(2).ToArray();
		LocalUser.Current.Reputation = 3;
		LocalUser.Current.StageScores[0] = 100;
		LocalUser.Current.StageScores[1] = 0;
		PaymentManager.GetInstance().AddCoins(100, false);
		int coins = LocalUser.Current.Coins;
		LocalUser.Current.TotalStar = 50;
		try
		{
			LogInAs("sync-player");
			Assert.Equal(server.UserId, CloudLoginManager.Instance.CurrentUser.UserId);
			GameSession.Step(30);

			// UseBetter keeps the higher value, field by field in arrays; UseServer takes the profile's;
			// UseClient keeps the local one; Customer runs the field's own merge (stars are summed again).
			Assert.Equal(9, LocalUser.Current.Reputation);
			Assert.Equal(new[] { 100, 200 }, LocalUser.Current.StageScores.Take(2));
			Assert.Equal("Server Name", LocalUser.Current.DisplayName);
			Assert.Equal(coins, LocalUser.Current.Coins);
			Assert.Equal(LocalUser.Current.StageStars.Sum() + LocalUser.Current.RiddleStars.Sum(), LocalUser.Current.TotalStar);

			// The upload after the login writes the merged values back.
			Assert.NotNull(Wait<CloudUser>(done => server.Refresh((u, state) => done(u))));
			Assert.Equal(9, server.Get<int>("ChallengeReputation"));
			Assert.StartsWith("100,200,", server.Get<string>("Scores"));
			Assert.Equal(coins, server.Get<int>("Gold"));
			Assert.Equal(LocalUser.Current.TotalStar, server.TotalStar);
			Assert.Equal("Server Name", server.DisplayName);

			// The older version's profile is kept as a backup.
			CloudBucket backUps = CloudLoginManager.Instance.CurrentUser.CreateBucket("BackUp");
			CloudObject backUp = Wait<List<CloudObject>>(done => backUps.Query(null, (list, state) => done(list))).Single();
			Assert.Equal(0, backUp.Get<int>("Value1"));
			Assert.Contains("Server Name", backUp.Get<string>("Value2"));
		}
		finally
		{
			LogOut();
			LocalUser.Current.Reputation = reputation;
			DB.SetInt("Reputation", reputation);
			Array.Copy(scores, LocalUser.Current.StageScores, 2);
			DB.SetIntArray("StageScores", LocalUser.Current.StageScores);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ARollbackInTheServersGameInfoRestoresTheBackupForGood()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LogOut();
		GameSession.StartServer();
		// The profile had reputation 5 when version 0 saved it, and a broken version 2 made it 40.
		CloudGameUser server = OtherPlayer("rollback-player");
		server["ChallengeReputation"] = 5;
		Assert.True(Wait<bool>(done => server.Save(() => done(true), () => done(false))));
		var backUp = new CloudBackUpData();
		CloudInitializing.Instance.Token = server.HeadPars.Token;
		backUp.LoadFromCloudObject(server.CreateBucket("BackUp").CreateNewObj(), true);
		backUp.DataVersion = 0;
		backUp.Data = server.ToJson();
		Assert.True(Wait<CloudRequestState>(done => backUp.Save((o, state) => done(state))).ResponseSuccess);
		server["ChallengeReputation"] = 40;
		server["Version"] = "2";
		Assert.NotNull(Wait<CloudUser>(done => server.Update((u, state) => done(u))));
		int reputation = LocalUser.Current.Reputation;
		LocalUser.Current.Reputation = 3;
		CloudStore store = CloudStore.Instance;
		try
		{
			LogInAs("rollback-player");
			Assert.Equal(40, LocalUser.Current.Reputation);

			// The server's game info, with its rollback from version 2 to 0, arrives after the login.
			CloudObject info = new CloudBucket("GameInfo").CreateNewObj();
			Assert.True(Wait<CloudRequestState>(done => info.Save((o, state) => done(state))).ResponseSuccess);
			string body = ZipHelper.GZipCompressString("{\"RollBacks\":[{\"FromVersion\":2,\"ToVersion\":0,\"IsOpen\":true}],\"Notices\":[]}");
			Assert.True(Wait<CloudRequestState>(done => info.Body.UploadImage(System.Text.Encoding.UTF8.GetBytes(body), (o, state) => done(state))).ResponseSuccess);
			new CloudStore();
			Assert.True(WaitUntil(() => LocalUser.Current.Reputation == 5));
			Settle();
			Assert.NotNull(Wait<CloudUser>(done => server.Refresh((u, state) => done(u))));
			Assert.Equal(5, server.Get<int>("ChallengeReputation"));

			// The next login keeps what the rollback restored.
			CloudLoginManager.Instance.LogOut();
			LogInAs("rollback-player");
			Assert.Equal(5, LocalUser.Current.Reputation);
		}
		finally
		{
			CloudStore.Instance = store;
			LogOut();
			LocalUser.Current.Reputation = reputation;
			DB.SetInt("Reputation", reputation);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void AProfileChangeMadeWhileASaveIsUnderWayGoesWithTheNextSave()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LogOut();
		GameSession.StartServer();
		try
		{
			CloudGameUser user = OtherPlayer("busy-player");
			bool saved = false;
			user["ChallengeReputation"] = 1;
			user.Update((u, state) => saved = true);
			// The reputation changes again before the server has answered that save.
			user["ChallengeReputation"] = 2;
			Assert.True(WaitUntil(() => saved));
			Assert.NotNull(Wait<CloudUser>(done => user.Update((u, state) => done(u))));
			Assert.NotNull(Wait<CloudUser>(done => user.Refresh((u, state) => done(u))));
			Assert.Equal(2, user.Get<int>("ChallengeReputation"));
		}
		finally
		{
			LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void QueryClausesSelectSortAndLimit()
	{
		LogIn();
		try
		{
			var bucket = new CloudBucket("QueryTest");
			string[] names = { "apple", "apricot", "banana", "cherry", "avocado" };
			for (int i = 0; i < names.Length; i++)
			{
				CloudObject obj = bucket.CreateNewObj();
				obj["Name"] = names[i];
				obj["Level"] = i + 1;
				obj["Open"] = i % 2 == 0;
				Assert.True(Wait<CloudRequestState>(done => obj.Save((o, state) => done(state))).ResponseSuccess);
			}
			Func<CloudClause, int, List<string>> query = (clause, limit) =>
			{
				var q = new CloudQuery(clause) { Limit = limit };
				q.SortByDesc("Level");
				return Wait<List<CloudObject>>(done => bucket.Query(q, (list, state) => done(list))).Select(p => p.Get<string>("Name")).ToList();
			};

			Assert.Equal(new[] { "avocado", "cherry", "banana", "apricot", "apple" }, query(null, 0));
			Assert.Equal(new[] { "avocado", "cherry" }, query(null, 2));
			Assert.Equal(new[] { "avocado", "apple" }, query(CloudClause.And(CloudClause.StartsWith("Name", "a"), CloudClause.Equals("Open", true)), 0));
			Assert.Equal(new[] { "cherry", "banana", "apricot" }, query(CloudClause.And(CloudClause.GreaterThan("Level", 1), CloudClause.LessThanOrEqual("Level", 4)), 0));
			Assert.Equal(new[] { "avocado", "banana", "apple" }, query(CloudClause.Or(CloudClause.InWithIntValue("Level", 1, 3), CloudClause.Equals("Name", "avocado")), 0));
			Assert.Equal(new[] { "cherry", "apricot" }, query(CloudClause.NotEquals("Open", true), 0));
			Assert.Empty(query(CloudClause.Equals("Name", "durian"), 0));
			Assert.Equal(2, Wait<int>(done => bucket.Count(new CloudQuery(CloudClause.NotEquals("Open", true)), (count, state) => done(count))));
		}
		finally
		{
			LogOut();
		}
	}
}
