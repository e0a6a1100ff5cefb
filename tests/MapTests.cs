// On the map, a tap on stage 1 opens its stage info window; a start after stage 1 was won tells the
// area's story and opens stage 2; every stage the map shows has its level.
using Xunit;

public class MapTests
{
	[Fact]
	public void TapOnStageOneOpensItsStageInfo()
	{
		GameSession.EnterMap();
		Assert.Null(GameSession.Window<UIStageInfo>());

		Assert.True(GameSession.TapMap("Stage1"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.Equal(1, GlobalVars.CurStageNum);
		Assert.Equal("第 一 关", GameSession.Label<UIStageInfo>("StageLabel"));

		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() == null, 100));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void TapOnALockedStageOpensNothing()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(0);
		Assert.True(GameSession.TapMap("Stage5"));
		GameSession.Step(50);
		Assert.Null(GameSession.Window<UIStageInfo>());
		GameSession.SetStageProgress(saved);
	}

	[Fact]
	public void SwipeScrollsTheMap()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(0);
		UnityEngine.Transform target = UnityEngine.GameObject.Find("Map3D/StageObjs/CameraTarget").transform;
		float z = target.localPosition.z;

		GameInput.Swipe(320, 800, 320, 300);
		GameSession.Step(120);
		Assert.True(target.localPosition.z > z + 50);

		GameInput.Swipe(320, 300, 320, 800);
		GameSession.Step(120);
		Assert.True(target.localPosition.z < z + 1);
		GameSession.SetStageProgress(saved);
	}

	[Fact]
	public void AStartAfterStageOneWasWonTellsTheStoryAndOpensStageTwo()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(1);
		// What the result board of stage 1 leaves when the program ends there, and the next start's map.
		GlobalVars.NeedPlayArearTip = 1;
		DB.SetInt("NeedPlayArearTip", 1);
		MapController.Instance.HideAreaStages();
		MapController.Instance.RefreshMapStages();
		UILogin.EnterGame(null);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStory>() != null, 100));
		while (GameSession.Click<UIStory>("StoryBoard"))
			GameSession.Step(10);
		Assert.Equal(0, DB.GetInt("NeedPlayArearTip"));
		GameSession.Step(300);
		LoginState.Instance.CloseAllPopUpWindow();
		Assert.True(GameSession.TapMap("Stage2"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
		Assert.Equal(2, GlobalVars.CurStageNum);
		LoginState.Instance.CloseAllPopUpWindow();
		GameSession.SetStageProgress(saved);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Each stage of the map loads its level file: moves, colours within the palette, and targets that the
	// board can give (colours it drops, no more jelly or stone layers than it holds).
	[Fact]
	public void EveryStageOfTheMapHasALevelWithReachableTargets()
	{
		GameSession.Boot();
		GameSession.TakeErrors();
		for (int stage = 1; stage <= CapsConfig.TotalStageCount; stage++)
		{
			StageData data = StageData.CreateStageData();
			data.LoadStageData(stage, false);
			string at = "Stage" + stage;
			Assert.True(data.StepLimit > 0 && data.ColorCount >= 3 && data.ColorCount <= 6, at);
			int stones = 0, births = 0;
			for (int x = 0; x < GameLogic.BlockCountX; x++)
				for (int y = 0; y < GameLogic.BlockCountY; y++)
				{
					stones += data.CheckFlag(x, y, GridFlag.Stone) ? 1 : data.CheckFlag(x, y, GridFlag.Stone2) ? 2 : 0;
					births += data.CheckFlag(x, y, GridFlag.Birth) ? 1 : 0;
				}
			Assert.True(births > 0, at);
			Assert.Contains(data.CollectCount, n => n > 0);
			for (int i = 0; i < 4; i++)
			{
				TBlockColor color = data.CollectColors[i];
				if (data.CollectCount[i] == 0)
					continue;
				if (color == TBlockColor.Jelly)
					Assert.True(data.CollectCount[i] <= data.GetJellyCount(), at);
				else if (color == TBlockColor.Stone)
					Assert.True(data.CollectCount[i] <= stones, at);
				else
					Assert.InRange((int)color, 1, data.ColorCount);
			}
		}
		Assert.DoesNotContain("Stage file not found", GameSession.TakeErrors());
	}
}
