// The daily challenge: start with a chance from the challenge list, quit (also after a won stage,
// back to a clean map), the result on the server; rooms (the list joins one), ranks, the daily rank
// reward and the weekly rank list; against the server stand-in; the host's board of its rounds. The
// stage editor of a challenge level in developer mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ChallengeTests
{
	static List<CloudObject> Find(string bucket, CloudClause clause)
	{
		return CloudTests.Wait<List<CloudObject>>(done => new CloudBucket(bucket).Query(new CloudQuery(clause), (list, state) => done(list)));
	}

	// Starts the challenge from the open challenge list and waits for its level.
	static void Start()
	{
		Assert.True(GameSession.Click<UIChallengeList>("ChallengeBtn"));
		Assert.True(GameSession.StepUntil(() => BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game && GameLogic.Singleton != null, 600));
	}

	// Leaves the challenge level through the menu, confirming the loss of the progress.
	static void Quit()
	{
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIMessageBox>("RightBtn"));
	}

	[Fact]
	public void AChallengeStartsWithAChanceAndItsResultReachesTheServer()
	{
		CloudTests.LogIn();
		try
		{
			ChallengeManager.RefreshChallengeChance();
			int chances = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
			Assert.True(chances > 0);
			Assert.True(GameInput.Click("ChallengeBtn"));
			GameSession.Step(30);
			Assert.NotNull(GameSession.Window<UIChallengeList>());
			Assert.Equal(chances.ToString(), GameSession.Label<UIChallengeList>("ChanceTxt"));
			Start();
			Assert.Equal(TAppFlow.GameMode_Challenge, GlobalVars.CurAppFlow);
			Assert.Contains(GlobalVars.CurStageNum, CapsConfig.Instance.ChallengeLeve[0]);
			GameSession.Step(200);

			Quit();
			string me = CloudLoginManager.Instance.CurrentUser.UserId;
			Assert.True(CloudTests.WaitUntil(() => Find("Challenge", CloudClause.Equals("UserId", me)).Count == 1));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));
			Assert.Equal(GlobalVars.ServerTime.ToChallengeDay(), CloudLoginManager.Instance.CurrentUser.ChallengeDay);
			Assert.Equal(1, CloudLoginManager.Instance.CurrentUser.ChallengeCount);
			Assert.True(ChallengeManager.HasChallengeToday());
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void LeavingAfterAWonStageByItsBackButtonReturnsToACleanMap()
	{
		CloudTests.LogIn();
		try
		{
			ChallengeManager.RefreshChallengeChance();
			Assert.True(GameInput.Click("ChallengeBtn"));
			GameSession.Step(30);
			GlobalVars.AutoJumpStage = true;
			Assert.True(GameSession.Click<UIChallengeList>("ChallengeBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIChallengeStage>() != null, 2000));
			GlobalVars.AutoJumpStage = false;
			Assert.True(GameSession.StepUntil(() => GameInput.FindButton("NextBtn") != null, 300));
			Assert.True(GameSession.Click<UIChallengeStage>("QuitBtn"));
			// Going back on the quit confirm leaves the stage's result as it was.
			Assert.True(GameSession.Click<UIMessageBox>("LeftBtn"));
			GameSession.Step(30);
			Assert.Equal(1, ChallengeManager.CurrChallengeProgress);
			Assert.NotNull(GameInput.FindButton("NextBtn"));
			Assert.True(GameSession.Click<UIChallengeStage>("QuitBtn"));
			Assert.True(GameSession.Click<UIMessageBox>("RightBtn"));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));
			GameSession.Step(30);
			Assert.Null(GameSession.Window<UIChallengeMap>());
			Assert.Null(GameSession.Window<UIGameBackground>());
		}
		finally
		{
			GlobalVars.AutoJumpStage = false;
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Another player's result of a day in a room, as their game uploads it.
	static void Result(string userId, int room, DateTime day, int progress, int score)
	{
		CloudObject obj = new CloudBucket("Challenge").CreateNewObj();
		obj["UserId"] = userId;
		obj["ChallengeName"] = userId;
		obj["RoomId"] = room;
		obj["ChallengeDay"] = day.ToChallengeDay();
		obj["ChallengeLevel"] = progress;
		obj["ChallengeScore"] = progress * 10000000 + score;
		Assert.True(CloudTests.Wait<CloudRequestState>(done => obj.Save((o, state) => done(state))).ResponseSuccess);
	}

	static CloudObject Room(int roomId)
	{
		return Find("ChallengeRoom", CloudClause.Equals("RoomId", roomId)).Single();
	}

	// An open room on the server with that many free places.
	static void OpenRoom(int roomId, int empty)
	{
		CloudObject room = new CloudBucket("ChallengeRoom").CreateNewObj();
		room["RoomId"] = roomId;
		room["State"] = 1;
		room["EmptyPosition"] = empty;
		Assert.True(CloudTests.Wait<CloudRequestState>(done => room.Save((o, state) => done(state))).ResponseSuccess);
	}

	[Fact]
	public void RoomsRankResultsAndPayTheFinishedDaysRank()
	{
		CloudTests.LogIn();
		CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
		try
		{
			// With no room yet the player opens the first one and takes a place in it.
			Assert.True(CloudTests.Wait<bool>(done => CloudStore.Instance.AutoJoinRoom(() => done(true), () => done(false))));
			Assert.Equal(1, user.ChallengeRoomId);
			Assert.True(CloudTests.WaitUntil(() => Room(1).Get<int>("EmptyPosition") == 99));

			// Results rank by stages passed, then by score; a worse result later keeps the better one.
			DateTime yesterday = GlobalVars.ServerTime.AddDays(-1);
			Result("ann", 1, yesterday, 3, 100);
			Result("ben", 1, yesterday, 2, 900);
			Result("cid", 2, yesterday, 5, 100);
			CloudStore.Instance.UploadChallengeData(1000, 2, yesterday, false);
			Assert.True(CloudTests.WaitUntil(() => Find("Challenge", CloudClause.Equals("UserId", user.UserId)).Count == 1));
			CloudStore.Instance.UploadChallengeData(5, 1, yesterday, false);
			CloudTests.Settle();
			Assert.Equal(20001000, Find("Challenge", CloudClause.Equals("UserId", user.UserId)).Single().Get<int>("ChallengeScore"));

			// The finished day's rank in the room is paid once through the reward window.
			Assert.True(ChallengeManager.CanGetChallengeReward());
			int coins = LocalUser.Current.Coins, reputation = LocalUser.Current.Reputation;
			int gold, points, nextRank, nextGold, nextPoints;
			ChallengeManager.GetChallengeReward(3, 2, out gold, out points, out nextRank, out nextGold, out nextPoints);
			Assert.True(GameInput.Click("ChallengeBtn"));
			Assert.True(CloudTests.WaitUntil(() => GameSession.Label<UIChallengeReward>("PlayerCount") == "3"));
			Assert.Equal(new[] { "ann", user.DisplayName, "ben" }, RankManager.Singleton.GetRankList().Select(p => p.ChallengeName));
			Assert.Equal(2, RankManager.Singleton.MyRank);
			Assert.True(GameSession.Click<UIChallengeReward>("ConfirmBtn"));
			Assert.True(CloudTests.WaitUntil(() => LocalUser.Current.Coins == coins + gold));
			Assert.Equal(reputation + points, LocalUser.Current.Reputation);
			Assert.Equal(2, user.ChallengeRank);
			Assert.Equal(-1, user.ChallengeLevel);
			Assert.False(ChallengeManager.CanGetChallengeReward());

			// The reputation goes into this week's rank list.
			Assert.True(CloudTests.WaitUntil(() => Find("ChallengeWeek", CloudClause.Equals("UserId", user.Account)).Count == 1));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIChallengeReward>() == null, 300));
			Assert.True(GameInput.Click("ChallengeBtn"));
			GameSession.Step(30);
			Assert.True(GameSession.Click<UIChallengeList>("WeekRankBtn"));
			Assert.True(CloudTests.WaitUntil(() => CloudStore.Instance.ChallengeWeekRank == 1));
			Assert.Equal(LocalUser.Current.Reputation, CloudStore.Instance.ChallengeWeekList[0].Reputation);
			Assert.True(GameSession.Click<UIWeekRankList>("CancelBtn"));
			Assert.True(GameSession.Click<UIChallengeList>("CancelBtn"));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));

			// A closed room sends the player to the open room with the most places.
			CloudObject closed = Room(1);
			closed["State"] = 0;
			Assert.True(CloudTests.Wait<CloudRequestState>(done => closed.Save((o, state) => done(state))).ResponseSuccess);
			OpenRoom(2, 50);
			Assert.True(CloudTests.Wait<bool>(done => RankManager.Singleton.InitChallengeData(() => done(true))));
			Assert.Equal(2, user.ChallengeRoomId);
			Assert.Equal(49, Room(2).Get<int>("EmptyPosition"));
			Assert.Equal(0, RankManager.Singleton.CurrChallengeUserCount);
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void OpeningTheChallengeJoinsARoomWhoseResultsPayTheNextDay()
	{
		CloudTests.LogIn();
		CloudGameUser user = CloudLoginManager.Instance.CurrentUser;
		try
		{
			// The list joins the open room with the most free places; the result goes up with its id.
			OpenRoom(7, 60);
			OpenRoom(8, 80);
			Assert.True(GameInput.Click("ChallengeBtn"));
			Assert.True(CloudTests.WaitUntil(() => user.ChallengeRoomId == 8 && RankManager.Singleton.CurLoadingState == RankManager.LoadingState.Succeed));
			Assert.Equal(79, Room(8).Get<int>("EmptyPosition"));
			// A finished day other than the one of the test above, whose ranks the reward window keeps.
			DateTime day = GlobalVars.ServerTime.AddDays(-2);
			CloudStore.Instance.UploadChallengeData(500, 1, day, false);
			Assert.True(CloudTests.WaitUntil(() => Find("Challenge", CloudClause.Equals("UserId", user.UserId)).Count == 1));
			Assert.Equal(8, Find("Challenge", CloudClause.Equals("UserId", user.UserId)).Single().Get<int>("RoomId"));
			Assert.True(GameSession.Click<UIChallengeList>("CancelBtn"));
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));

			// On a later day the rank reward counts that room's results only.
			Result("ann", 8, day, 3, 100);
			Result("cid", 7, day, 5, 100);
			Assert.True(GameInput.Click("ChallengeBtn"));
			Assert.True(CloudTests.WaitUntil(() => GameSession.Label<UIChallengeReward>("PlayerCount") == "2"));
			Assert.Equal(2, RankManager.Singleton.MyRank);
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// The host's board of a challenge round: moves, score and each target with the count left, in the
	// first round and in the next one after the first's targets were met.
	[Fact]
	public void TheBoardShowsEachRoundWithItsTargetsLeft()
	{
		Level.ToQuietMap();
		Assert.True(GameInput.Click("ChallengeBtn"));
		GameSession.Step(30);
		Start();
		Level.Settle();
		// The targets' counts come in once the head's show effect is over.
		Func<bool> shown = () => Regex.IsMatch(GameInput.Board(), @"^moves \d+, score \d+, targets:( \w+ \d+)+\n");
		Assert.True(GameSession.StepUntil(shown, 100), GameInput.Board());
		// A first stage's tutorial is skipped; the moves go first to the round's targets.
		if (GameSession.Window<UIFTUE>() != null)
			Assert.True(GameSession.Click<UIFTUE>("SkipBtn"));
		Level.Play((color, row) => Array.IndexOf(GlobalVars.CurStageData.CollectColors, color) >= 0 ? 10 + row : row);
		Assert.True(GameSession.StepUntil(() => GameInput.FindButton("NextBtn") != null, 2000));
		Assert.True(GameSession.Click<UIChallengeStage>("NextBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameChallengeHead>() != null, 600));
		Assert.True(GameSession.StepUntil(shown, 100), GameInput.Board());
		Quit();
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));
		Assert.DoesNotContain("Error", GameSession.TakeErrors());
	}

	// After a move the head counts its score up to the round's whole score.
	[Fact]
	public void TheHeadShowsTheRoundsScoreOnceItHasCountedUp()
	{
		Level.ToQuietMap();
		Assert.True(GameInput.Click("ChallengeBtn"));
		GameSession.Step(30);
		Start();
		Level.Settle();
		if (GameSession.Window<UIFTUE>() != null)
			Assert.True(GameSession.Click<UIFTUE>("SkipBtn"));
		Level.Move((color, row) => row);
		Level.Settle();
		GameSession.Step(100);
		Assert.StartsWith("moves " + GameLogic.Singleton.PlayingStageData.StepLimit + ", score " + ChallengeManager.CurrChallengeScore + ",", GameInput.Board());
		Quit();
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void InDeveloperModeTheEditorOfAChallengeLevelChangesTheTappedCell()
	{
		Level.ToQuietMap();
		GlobalVars.DeveloperMode = true;
		try
		{
			ChallengeManager.RefreshChallengeChance();
			Assert.True(GameInput.Click("ChallengeBtn"));
			GameSession.Step(30);
			Start();
			Level.Settle();
			Assert.True(GameInput.Click("EditorBtn"));
			GameSession.Step(10);
			Assert.True(GameInput.Click("ChangeColor"));
			Assert.True(GameInput.Click("Red"));
			int x = Enumerable.Range(0, 9).First(i => Level.Colors()[i, 4] != 0 && Level.Colors()[i, 4] != (int)TBlockColor.Red);
			Level.Tap(x, 4);
			GameSession.Step(3);
			Assert.Equal(TBlockColor.Red, GameLogic.Singleton.m_blocks[x, 4].color);

			Assert.True(GameInput.Click("EditStageGrid"));
			Assert.True(GameInput.Click("GenerateCap"));
			Assert.True(GameInput.Click("Jelly"));
			Level.Tap(x, 4);
			GameSession.Step(3);
			Assert.Equal((long)(GridFlag.GenerateCap | GridFlag.Jelly), GameLogic.Singleton.PlayingStageData.GridData[x, 4]);
			Assert.True(GameSession.Click<UIStageEditor>("CloseBtn"));
			Assert.Equal(TEditState.Normal, GlobalVars.EditState);
			Quit();
			Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 600));
		}
		finally
		{
			GlobalVars.DeveloperMode = false;
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
