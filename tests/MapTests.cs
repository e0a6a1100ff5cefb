// J2/J4: on the map, a tap on stage 1 opens its stage info window; a start after stage 1 was won tells the
// area's story and opens stage 2.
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
}
