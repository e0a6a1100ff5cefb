// Friends and messages: friend requests to a recommended player and by player number, accepting one,
// asking a friend for a heart, a heart gift, deleting a friend; against the server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class FriendTests
{
	internal static List<CloudObject> Find(string bucket, CloudClause clause)
	{
		return CloudTests.Wait<List<CloudObject>>(done => new CloudBucket(bucket).Query(new CloudQuery(clause), (list, state) => done(list)));
	}

	// The messages the server holds for a player.
	static List<CloudObject> Inbox(string userId)
	{
		return Find("GameMessage", CloudClause.Equals("ToUserId", userId));
	}

	// Steps past the minute after which the game looks again for the player's unread messages, once the
	// server holds that many.
	static void FetchMessages(int count)
	{
		string me = CloudLoginManager.Instance.CurrentUser.UserId;
		Assert.True(CloudTests.WaitUntil(() => Inbox(me).Count(p => !p.Get<bool>("IsRead")) == count));
		GameSession.Step(3100);
		Assert.True(CloudTests.WaitUntil(() => CloudLoginManager.Instance.CurrentUser.Messages.Count == count));
	}

	[Fact]
	public void FriendRequestsAreSentAcceptedAndFriendsDeleted()
	{
		CloudTests.LogIn();
		try
		{
			CloudLoginManager.Instance.ChangeName("Alice");
			CloudGameUser bob = CloudTests.OtherPlayer("bob");
			CloudGameUser carol = CloudTests.OtherPlayer("carol");
			string me = CloudLoginManager.Instance.CurrentUser.UserId;
			foreach (var pair in new[] { Tuple.Create(bob.UserId, 5), Tuple.Create("far-away", 90) })
			{
				CloudObject nomination = new CloudBucket("FriendNomination").CreateNewObj();
				nomination["UserId"] = pair.Item1;
				nomination["DisplayName"] = pair.Item1 == bob.UserId ? "bob" : "far";
				nomination["AvailabeStage"] = pair.Item2;
				Assert.True(CloudTests.Wait<CloudRequestState>(done => nomination.Save((o, state) => done(state))).ResponseSuccess);
			}

			// The add-friend window recommends players near the player's stage.
			Assert.True(GameInput.Click("SocialBtn"));
			GameSession.Step(10);
			Assert.NotNull(GameSession.Window<UISocial>());
			Assert.True(GameSession.Click<UISocial>("AddFriendBtn1"));
			Assert.True(CloudTests.WaitUntil(() => GameSession.Label<UIAddFriend>("UserName") == "bob"));
			Assert.Single(GameSession.Window<UIAddFriend>().mUIObject.GetComponentsInChildren<UILabel>(), p => p.name == "UserName");
			Assert.True(GameSession.Click<UIAddFriend>("HeartBtn"));
			Assert.True(CloudTests.WaitUntil(() => Inbox(bob.UserId).Count == 1));
			CloudObject request = Inbox(bob.UserId)[0];
			Assert.Equal((int)KiiMsgType.SendFriendRequest, request.Get<int>("MsgType"));
			Assert.Equal(me, request.Get<string>("FromUserId"));
			Assert.Equal("Alice", request.Get<string>("DisplayName"));

			// Or asks a player by number.
			Assert.True(GameSession.Click<UIAddFriend>("TabBtn2"));
			Assert.Equal(CloudLoginManager.Instance.CurrentUser.NumberId.ToString(), GameSession.Label<UIAddFriend>("UserID"));
			GameSession.Window<UIAddFriend>().GetChildComponent<UIInput>("NumberIdTxt").value = carol.NumberId.ToString();
			Assert.True(GameSession.Click<UIAddFriend>("AddBtn"));
			Assert.True(CloudTests.WaitUntil(() => Inbox(carol.UserId).Count == 1));
			Assert.True(GameSession.Click<UIAddFriend>("CancelBtn"));
			GameSession.Step(10);

			// Bob's request reaches the inbox; accepting it makes each the other's friend.
			CloudStore.Instance.UploadGameMessage(bob, me, KiiMsgType.SendFriendRequest);
			FetchMessages(1);
			UIWindowManager.Singleton.GetUIWindow<UISocial>().ShowSocialUI();
			GameSession.Step(10);
			Assert.Equal("bob", GameSession.Label<UISocial>("MessageItem/UserName"));
			Assert.True(GameSession.Click<UISocial>("Btn1"));
			Assert.True(CloudTests.WaitUntil(() => CloudStore.Instance.GetFriend(bob.UserId) != null));
			Assert.Empty(CloudLoginManager.Instance.CurrentUser.Messages);
			Assert.True(CloudTests.WaitUntil(() => Find("Friends", CloudClause.Equals("UserId", bob.UserId)).Count == 1));
			Assert.Equal(bob.UserId, Find("Friends", CloudClause.Equals("UserId", me))[0].Get<string>("Value5"));
			Assert.True(Inbox(me)[0].Get<bool>("IsRead"));

			// Deleting the friend takes both records away.
			Assert.True(GameSession.Click<UISocial>("TabBtn1"));
			Assert.True(GameSession.Click<UISocial>("DelFriendBtn"));
			Assert.True(GameSession.Click<UISocial>("State"));
			Assert.True(GameSession.Click<UISocial>("DelBtn1"));
			Assert.True(GameSession.Click<UIMessageBox>("RightBtn"));
			Assert.Null(CloudStore.Instance.GetFriend(bob.UserId));
			Assert.True(CloudTests.WaitUntil(() => Find("Friends", CloudClause.Or(CloudClause.Equals("UserId", me), CloudClause.Equals("UserId", bob.UserId))).Count == 0));
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void FriendsAskForAndSendHearts()
	{
		CloudTests.LogIn();
		int hearts = HeartManager.HeartCount;
		try
		{
			CloudGameUser bob = CloudTests.OtherPlayer("bob");
			string me = CloudLoginManager.Instance.CurrentUser.UserId;
			Assert.True(CloudTests.Wait<bool>(done => CloudStore.Instance.AddFriend(bob.UserId, () => done(true), () => done(false))));

			// Asking from the no-more-hearts window: the friend can be asked again only a day later.
			while (HeartManager.HeartCount > 0)
				HeartManager.UseHeart();
			Assert.True(GameInput.Click("AddHeartBtn"));
			GameSession.Step(10);
			Assert.True(GameSession.Click<UINoMoreHearts>("AskFriendHeartBtn"));
			Assert.Equal("bob", GameSession.Label<UIFriendsRequest>("NameLabel"));
			Assert.True(GameSession.Click<UIFriendsRequest>("SendBtn"));
			Assert.True(CloudTests.WaitUntil(() => Inbox(bob.UserId).Count == 1));
			Assert.Equal((int)KiiMsgType.AskHeart, Inbox(bob.UserId)[0].Get<int>("MsgType"));
			Assert.True(CloudStore.Instance.GetFriend(bob.UserId).RequestHeartTime > GlobalVars.ServerTime.AddHours(23));
			LoginState.Instance.ClosePopUpWindow(true, false);
			GameSession.Step(10);
			UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().ShowFriendRequestUI();
			GameSession.Step(5);
			Assert.True(UIWindowManager.Singleton.GetUIWindow<UIFriendsRequest>().GetChildComponent<UnityEngine.Transform>("Empty").gameObject.activeSelf);
			while (LoginState.Instance.ClosePopUpWindow(true, false))
				GameSession.Step();

			// Bob gives a heart and asks for one; reading all takes the heart and answers the ask.
			CloudStore.Instance.UploadGameMessage(bob, me, KiiMsgType.SendGiftHeart);
			CloudStore.Instance.UploadGameMessage(bob, me, KiiMsgType.AskHeart);
			FetchMessages(2);
			int before = HeartManager.HeartCount;
			Assert.True(GameInput.Click("SocialBtn"));
			GameSession.Step(10);
			Assert.True(GameSession.Click<UISocial>("OneKeyBtn"));
			Assert.Equal(before + 1, HeartManager.HeartCount);
			Assert.Equal(1, CloudLoginManager.Instance.CurrentUser.FriendHeart);
			Assert.Equal(1, CloudLoginManager.Instance.CurrentUser.SendFriendHeart);
			Assert.True(CloudTests.WaitUntil(() => Inbox(bob.UserId).Any(p => p.Get<int>("MsgType") == (int)KiiMsgType.SendAskHeart)));
			Assert.True(CloudTests.WaitUntil(() => Inbox(me).All(p => p.Get<bool>("IsRead"))));
		}
		finally
		{
			HeartManager.AddHeart(hearts - HeartManager.HeartCount);
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
