// J19: festival events (Halloween, Christmas).
using System;
using Xunit;
using Xunit.Abstractions;

public class FestivalTests
{
	readonly ITestOutputHelper m_out;
	public FestivalTests(ITestOutputHelper o) { m_out = o; }

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		m_out.WriteLine(GameSession.TakeErrors());
		GameEnviroment.Instance.OpenHalloween = true;
		LocalUser.Current.StageAvailableCount = 12;
		DB.SetString(FestivalActivity.Key_User_Open_Date + "Halloween", Convert.ToString(GlobalVars.TimeNow));
		HudManager.Instance.ShowMapItems();
		GameSession.Step(5);
		m_out.WriteLine("active " + FestivalManager.Instance.halloweenActivity.IsActive);
		Assert.True(GameInput.Click("HalloweenBtn"));
		GameSession.Step(100);
		m_out.WriteLine(GameInput.Describe());
		m_out.WriteLine(GameSession.TakeErrors());
		GlobalVars.AutoJumpStage = true;
		Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
		GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal, 500);
		GameSession.Step(2);
		m_out.WriteLine("cam " + (UnityEngine.GameObject.Find("NGUIRootGameArea/Camera") != null) + " root " + (UnityEngine.GameObject.Find("NGUIRootGameArea") != null) + " head cam " + UIWindowManager.Singleton.GetUIWindow<UIGameHead>().CurWindowCamera);
		bool r = GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500);
		m_out.WriteLine("retry " + r + " flow " + GlobalVars.CurAppFlow + " " + (GameLogic.Singleton == null ? "" : GameLogic.Singleton.GetGameFlow().ToString()));
		m_out.WriteLine(GameInput.Describe());
		m_out.WriteLine(GameSession.TakeErrors());
		GlobalVars.AutoJumpStage = false;
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		GameSession.Step(300);
		m_out.WriteLine("finished " + FestivalManager.Instance.halloweenActivity.FinishedStageId + " energy " + FestivalManager.Instance.GetActivityEnergy() + " flow " + GlobalVars.CurAppFlow);
		m_out.WriteLine(GameInput.Describe());
		m_out.WriteLine(GameSession.TakeErrors());
	}
}
