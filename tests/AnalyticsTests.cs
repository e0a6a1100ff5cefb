// J35: analytics.
using System;
using Xunit;
using Xunit.Abstractions;

public class AnalyticsTests
{
	readonly ITestOutputHelper m_out;
	public AnalyticsTests(ITestOutputHelper o) { m_out = o; }

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		ActivityPlay.Progress(2);
		ActivityPlay.OpenStage(3);
		ActivityPlay.Play();
		ActivityPlay.Match();
		GlobalVars.AutoJumpStage = true;
		ActivityPlay.Match();
		GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500);
		GlobalVars.AutoJumpStage = false;
		var s = LocalUser.Current.GameStatistics.GetStageStatistics();
		m_out.WriteLine("win " + s.WinCount + " steps " + s.UseSteps + " play " + s.PlayTime);
		UnityEngine.Player.Pause(true);
		UnityEngine.Player.Pause(false);
		string json = DB.GetString("GameStatistics");
		m_out.WriteLine(json.Substring(0, Math.Min(600, json.Length)));
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		GameSession.Step(400);
		m_out.WriteLine(GameSession.TakeErrors());
	}
}
