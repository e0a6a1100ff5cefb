// Match-3 play and the board rules: a level entered from the map and played by dragging
// blocks on the screen, through EasyTouch into GameLogic and GameArea. Stage 1's seed makes its board
// known: purple 1 at (0,0),(0,1) and (0,3) under a red 5 at (0,2); green 2 at (4,0),(4,2),(4,3) beside
// (3,1).
using System.Linq;
using Xunit;

public class BoardTests
{
	[Fact]
	public void SwapThatMatchesEatsTheLineAndRefillsItFromAbove()
	{
		int hearts = Level.Enter(1);
		int[,] before = Level.Colors();

		Level.Drag(0, 2, 0, 3);
		Level.Settle();
		Assert.Equal(19, GameLogic.Singleton.PlayingStageData.StepLimit);
		Assert.Equal(3, GameLogic.Singleton.PlayingStageData.CollectCount[0]);
		Assert.True(GameLogic.Singleton.GetProgress() > 0);
		int[,] after = Level.Colors();
		Assert.Equal(5, after[0, 3]);
		for (int y = 4; y < 9; y++)
			Assert.Equal(before[0, y], after[0, y]);
		for (int x = 1; x < 9; x++)
			for (int y = 0; y < 9; y++)
				Assert.Equal(before[x, y], after[x, y]);
		Assert.All(Enumerable.Range(0, 3), y => Assert.NotEqual(0, after[0, y]));
		Level.AssertShownAsPlayed();

		Assert.Equal(TGameFailReason.QuitBySelf, Level.Quit());
		Assert.Equal(hearts - 5, HeartManager.HeartCount);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void SwapThatMatchesNothingSwapsBack()
	{
		int hearts = Level.Enter(1);
		int[,] before = Level.Colors();

		Level.Drag(1, 0, 2, 0);
		GameSession.Step(10);
		Assert.NotEqual(before[1, 0], Level.Colors()[1, 0]);
		Level.Settle();
		Assert.Equal(before, Level.Colors());
		Assert.Equal(20, GameLogic.Singleton.PlayingStageData.StepLimit);
		Level.AssertShownAsPlayed();

		Assert.Equal(TGameFailReason.None, Level.Quit());
		// Leaving with no move taken gives back the hearts that entering took.
		Assert.Equal(hearts, HeartManager.HeartCount);
	}

	[Fact]
	public void FourInALineMakesALineBlockThatClearsItsRowWhenMatched()
	{
		Level.Enter(1);
		Level.Drag(3, 1, 4, 1);
		Level.Settle();
		GameBlock line = GameLogic.Singleton.m_blocks[4, 3];
		Assert.Equal(TSpecialBlock.EatLineDir1, line.special);
		Assert.Equal(TBlockColor.Green, line.color);
		Assert.Equal("Line2_1", line.m_blockSprite.spriteName);
		Assert.Equal(1, Enumerable.Range(0, 81).Count(i => GameLogic.Singleton.m_blocks[i % 9, i / 9].special != TSpecialBlock.Normal));
		int[,] before = Level.Colors();
		int[] collected = (int[])GameLogic.Singleton.PlayingStageData.CollectCount.Clone();

		// Matched in row 3 with the two greens at its left, it clears the whole row: purple (0,3) and (6,3) too.
		Level.Drag(4, 3, 3, 3);
		Level.Settle();
		int[,] after = Level.Colors();
		for (int x = 0; x < 9; x++)
			for (int y = 4; y < 9; y++)
				Assert.Equal(before[x, y], after[x, y]);
		Assert.True(GameLogic.Singleton.PlayingStageData.CollectCount[0] >= collected[0] + 2);
		Assert.True(GameLogic.Singleton.PlayingStageData.CollectCount[1] >= collected[1] + 4);
		Assert.All(Enumerable.Range(0, 81), i => Assert.Equal(TSpecialBlock.Normal, GameLogic.Singleton.m_blocks[i % 9, i / 9].special));
		Assert.Equal(18, GameLogic.Singleton.PlayingStageData.StepLimit);
		Level.AssertShownAsPlayed();
		Level.Quit();
	}

	// The score numbers shown at once after a move each have their own label, also once earlier ones are free again.
	[Fact]
	public void ScoreNumbersShownTogetherEachHaveTheirOwnLabel()
	{
		Level.Enter(1);
		Level.Drag(0, 2, 0, 3);
		Level.Settle();
		GameSession.Step(60);
		UnityEngine.Transform numbers = UnityEngine.GameObject.Find("NumPanel").transform;

		Level.Drag(3, 1, 4, 1);
		int most = 0;
		for (int i = 0; i < 60; i++)
		{
			GameSession.Step();
			most = System.Math.Max(most, Enumerable.Range(0, numbers.childCount).Count(c => numbers.GetChild(c).gameObject.activeSelf));
		}
		Assert.True(most >= 3);
		Level.Quit();
	}

	// Stage 1's blue (4,4) made a plane bomb and swapped with the red below it, which matches nothing: the bomb
	// flies at one block, and the row it lands in is not cleared.
	[Fact]
	public void APlaneBombSwappedWithAPlainBlockFliesAtOneBlock()
	{
		Level.Enter(1);
		GameLogic.Singleton.m_blocks[4, 4].special = TSpecialBlock.FlyBomb;

		Level.Drag(4, 4, 4, 5);
		Assert.True(GameSession.StepUntil(() => GameLogic.Singleton.PlayingStageData.StepLimit < 20, 100));
		Assert.Contains(Enumerable.Range(0, 81), i => GameLogic.Singleton.m_blockArea.m_gridDatas[i % 9, i / 9].hitBy == HitType.FlyBomb);
		for (int i = 0; i < 30; i++)
		{
			GameSession.Step();
			Assert.All(Enumerable.Range(0, 9).Where(x => x != 4), x => Assert.False(GameLogic.Singleton.m_blocks[x, 5].IsEating()));
		}
		Level.Quit();
	}

	// Stage 4 sets a rainbow block at (4,4) above a cyan one; the blocks of other colours fall in order.
	[Fact]
	public void RainbowSwappedWithABlockEatsEveryBlockOfThatColour()
	{
		Level.Enter(4);
		Assert.Equal(TSpecialBlock.Rainbow, GameLogic.Singleton.m_blocks[4, 4].special);
		Assert.Equal(TBlockColor.Cyan, GameLogic.Singleton.m_blocks[4, 5].color);
		int[,] before = Level.Colors();

		Level.Drag(4, 4, 4, 5);
		Level.Settle();
		int[,] after = Level.Colors();
		for (int x = 0; x < 9; x++)
		{
			if (x == 4)
				continue;
			int[] kept = Enumerable.Range(0, 9).Select(y => before[x, y]).Where(c => c != (int)TBlockColor.Cyan).ToArray();
			Assert.Equal(kept, Enumerable.Range(9 - kept.Length, kept.Length).Select(y => after[x, y]));
		}
		Assert.All(Enumerable.Range(0, 81), i => Assert.Equal(TSpecialBlock.Normal, GameLogic.Singleton.m_blocks[i % 9, i / 9].special));
		Assert.Equal(29, GameLogic.Singleton.PlayingStageData.StepLimit);
		Level.AssertShownAsPlayed();
		Level.Quit();
	}
}
