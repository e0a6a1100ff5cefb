// J21: the chasing event.
using System;
using Xunit;
using Xunit.Abstractions;

public class ChasingTests
{
	readonly ITestOutputHelper m_out;
	public ChasingTests(ITestOutputHelper o) { m_out = o; }
	void Dump(string what) { m_out.WriteLine("== " + what + " flow " + GlobalVars.CurAppFlow + " state " + ChasingManager.Instance.State + " active " + ChasingManager.Instance.IsActive); m_out.WriteLine(GameInput.Describe()); m_out.WriteLine(GameSession.TakeErrors()); }

	void Win(int stage)
	{
		LoginState.Instance.CloseAllPopUpWindow();
		GameSession.Step(30);
		ActivityPlay.OpenStage(stage);
		ActivityPlay.PlayAndWin();
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		GameSession.Step(300);
	}

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		m_out.WriteLine("now " + GlobalVars.TimeNow);
		ServerFlag.Instance.LoadServerFlag("OpenChasing,1");
		ActivityPlay.Progress(1);
		HudManager.Instance.ShowMapItems();
		GameSession.Step(5);
		Dump("hud");
		Assert.True(GameInput.Click("ChasingBtn"));
		GameSession.Step(60);
		Dump("info");
		Win(2);
		Dump("won 2");
		Win(3);
		Dump("won 3");
		Win(4);
		Dump("won 4");
		Assert.True(GameSession.Click<UIChasingReward>("ButtonClaim"));
		GameSession.Step(400);
		Dump("claimed");
	}
}
