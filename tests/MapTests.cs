// J2/J4: on the map, a tap on stage 1 opens its stage info window.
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
}
