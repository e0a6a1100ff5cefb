// Level end: a stage ends as soon as its goals are met; a won stage records its stars and score and
// opens the next one (after the area story on
// the map, the next stage's information); a stage out of moves offers five more for coins, then fails
// with its reason and costs the heart that entering it took; a video there spins a wheel for five moves.
using UnityEngine;
using Xunit;

public class LevelEndTests
{
	[Fact]
	public void WinningStageOneRecordsItAndLeadsToStageTwo()
	{
		Level.ToQuietMap();
		int available = LocalUser.Current.StageAvailableCount, finished = LocalUser.Current.FinishedStageCount;
		LocalUser.Current.StageStars[0] = 0;
		LocalUser.Current.StageScores[0] = 0;
		Level.SetProgress(1, 0);
		int hearts = Level.Enter(1);
		// A won stage gives back the hearts that entering took, no more, also below full hearts.
		HeartManager.HeartCount -= 10;
		hearts -= 10;

		// The goals are met with moves left while the last pieces still fly to them: the result board comes
		// with no further move.
		Level.Play((color, y) => (color == TBlockColor.Purple || color == TBlockColor.Green ? 10 : 0) + y);
		Assert.True(GameLogic.Singleton.PlayingStageData.StepLimit > 0);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 2000));
		Assert.Equal(TGameFailReason.None, GameLogic.Singleton.GetFailReason());
		Assert.True(GameLogic.Singleton.PlayingStageData.CollectCount[0] >= 12 && GameLogic.Singleton.PlayingStageData.CollectCount[1] >= 12);
		Assert.True(LocalUser.Current.StageScores[0] >= GlobalVars.CurStageData.StarScore[0]);
		Assert.InRange(LocalUser.Current.StageStars[0], 1, 3);
		Assert.Equal(1, LocalUser.Current.FinishedStageCount);
		Assert.Equal(2, LocalUser.Current.StageAvailableCount);
		Assert.Equal(hearts, HeartManager.HeartCount);

		Assert.True(GameSession.Click<UIRetry>("NextLevelBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStory>() != null, 500));
		for (int i = 0; i < 10 && GameSession.Window<UIStory>() != null; i++)
		{
			GameSession.Click<UIStory>("StoryBoard");
			GameSession.Step(30);
		}
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 1000));
		Assert.Equal(2, GlobalVars.CurStageNum);
		Assert.Equal("第 二 关", GameSession.Label<UIStageInfo>("StageLabel"));
		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		Level.ToQuietMap();
		Level.SetProgress(available, finished);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Stage 2's jelly lies in rows 3 to 6: moves in the top rows leave it, so the moves run out.
	[Fact]
	public void OutOfMovesOffersFiveMoreThenFailsAndCostsTheHeart()
	{
		int hearts = Level.Enter(2);
		int stages = LocalUser.Current.StageAvailableCount;
		PaymentManager.GetInstance().AddCoins(100, true);
		int coins = LocalUser.Current.Coins;

		Level.Play((color, y) => -y);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameEnd>() != null, 1000));
		Assert.Equal(TGameFailReason.StepLimit, GameLogic.Singleton.GetFailReason());
		Assert.True(GameSession.Click<UIGameEnd>("PlayOnWithPayBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameEnd>() == null && Level.Ready(), 500));
		Assert.Equal(5, GameLogic.Singleton.PlayingStageData.StepLimit);
		Assert.Equal(coins - 90, LocalUser.Current.Coins);

		Level.Play((color, y) => -y);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameEnd>() != null, 1000), GameInput.Describe());
		Assert.True(GameSession.Click<UIGameEnd>("GiveUpBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 500));
		Assert.Equal(TGameFailReason.StepLimit, GameLogic.Singleton.GetFailReason());
		Assert.Equal("闯关失败", GameSession.Label<UIRetry>("LevelBoardText"));
		Assert.Equal(hearts - 5, HeartManager.HeartCount);
		Assert.Equal(stages, LocalUser.Current.StageAvailableCount);

		// Retry shows the stage's information again, and Play starts it afresh, without the five moves.
		Assert.True(GameSession.Click<UIRetry>("RetryBtn1"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 200));
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameBottom>() != null && Level.Ready(), 1000));
		Assert.Equal(25, GameLogic.Singleton.PlayingStageData.StepLimit);
		Assert.Equal(TGameFailReason.None, GameLogic.Singleton.GetFailReason());
		Level.AssertShownAsPlayed();
		Level.Quit();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Out of moves, a video spins the wheel; the seed stops it at an item, and any item gives five moves.
	[Fact]
	public void OutOfMovesAVideoSpinsTheWheelForFiveMoves()
	{
		Level.Enter(2);
		Level.Play((color, y) => -y);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameEnd>() != null, 1000));
		Transform reward = GameSession.Window<UIGameEnd>().GetChildComponent<Transform>("RewardTrans");
		Random.seed = 2;
		Assert.True(GameSession.Click<UIGameEnd>("PlayVideoBtn"));
		Assert.True(GameSession.StepUntil(() => reward.gameObject.activeInHierarchy, 1000));
		Assert.True(GameSession.Click<UIGameEnd>("GetBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIGameEnd>() == null && Level.Ready(), 500));
		Assert.Equal(5, GameLogic.Singleton.PlayingStageData.StepLimit);
		Level.Quit();
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
