// Level and challenge comments through LevelCommentManager (no window of the game calls it yet):
// posting, counting, rating, the best-rated unseen comment first; against the server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class CommentTests
{
	[Fact]
	public void LevelCommentsArePostedRatedAndShownBestFirstOnce()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LevelCommentManager comments = LevelCommentManager.Singleton;
		Assert.Null(CloudTests.Wait<List<CloudCommentData>>(done => comments.Comment(7, "offline", done, () => done(null))));

		CloudTests.LogIn();
		try
		{
			List<CloudCommentData> list = null;
			foreach (string text in new[] { "easy", "hard", "fun" })
				list = CloudTests.Wait<List<CloudCommentData>>(done => comments.Comment(7, text, done, () => done(null)));
			Assert.Equal(new[] { "easy", "fun", "hard" }, list.Select(p => p.Comment).OrderBy(p => p));
			Assert.Equal(3, CloudTests.Wait<int>(done => comments.GetCommentNum(7, done)));
			Assert.Equal(0, CloudTests.Wait<int>(done => comments.GetCommentNum(8, done)));

			string hard = list.First(p => p.Comment == "hard").Id, fun = list.First(p => p.Comment == "fun").Id;
			Func<string, int> sentiment = id => CloudTests.Wait<List<CloudCommentData>>(done => comments.GetCommentList(7, 0, done)).First(p => p.Id == id).Sentiment;
			comments.Sentiment(7, hard);
			Assert.True(CloudTests.WaitUntil(() => sentiment(hard) == 1));
			comments.Sentiment(7, hard);
			Assert.True(CloudTests.WaitUntil(() => sentiment(hard) == 2));
			comments.Sentiment(7, fun);
			Assert.True(CloudTests.WaitUntil(() => sentiment(fun) == 1));
			Assert.True(comments.IsSentimented(hard));

			Func<string> next = () => CloudTests.Wait<CloudCommentData>(done => comments.GetLevelComment(7, done)).Comment;
			Assert.Equal(new[] { "hard", "fun", "easy" }, new[] { next(), next(), next() });
			Assert.Equal(Localization.Get("LevelCommentEmpty"), next());
			Assert.Equal(new[] { "hard", "fun" }, CloudTests.Wait<List<CloudCommentData>>(done => comments.GetCommentList(7, 2, done)).Select(p => p.Comment));
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ChallengeCommentsStayInTheirRoomNewestFirst()
	{
		CloudTests.LogIn();
		LevelCommentManager comments = LevelCommentManager.Singleton;
		try
		{
			CloudLoginManager.Instance.CurrentUser.ChallengeRoomId = 3;
			foreach (string text in new[] { "go", "win" })
				Assert.True(CloudTests.Wait<bool>(done => comments.CommentChallenge(text, 1, 500, () => done(true), () => done(false))));
			CloudLoginManager.Instance.CurrentUser.ChallengeRoomId = 4;
			Assert.True(CloudTests.Wait<bool>(done => comments.CommentChallenge("other room", 1, 500, () => done(true), () => done(false))));
			CloudLoginManager.Instance.CurrentUser.ChallengeRoomId = 3;

			// Right after posting, the list with the player's own comments first; then fetched fresh at
			// progress 0 and read from what was fetched; past the end a placeholder.
			Func<int, string> at = progress => CloudTests.Wait<CloudCommentData>(done => comments.GetChallengeComment(progress, done)).Comment;
			Assert.Equal("other room", at(0));
			Assert.Equal("win", at(0));
			Assert.Equal("go", at(1));
			Assert.Equal(Localization.Get("LevelCommentChallengeEmpty"), at(2));
			Assert.Equal(new[] { 1, 500 }, new[] { ChallengeManager.Comments[0].Rank, ChallengeManager.Comments[0].Score });
		}
		finally
		{
			CloudTests.LogOut();
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
