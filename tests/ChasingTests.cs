// The chasing event. With the server's switch (ServerFlag OpenChasing=1) and from stage 2
// (ChasingConfig), it runs Monday to Thursday: winning the newest stage starts the chase, the stage
// before the box stage wins the box and a key with a time limit, the stage before the key stage wins
// the key, whose reward is claimed on the map. The game reads the weekday from the clock, which no game
// input sets, so on Friday to Sunday these tests check that the event stays closed.
using System;
using Xunit;

public class ChasingTests
{
	static bool Weekday
	{
		get { return GlobalVars.TimeNow.DayOfWeek >= DayOfWeek.Monday && GlobalVars.TimeNow.DayOfWeek <= DayOfWeek.Thursday; }
	}

	// The map with the event switched on by the server and a chase started on an earlier day (so reset).
	static void Begin()
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(1);
		ServerFlag.Instance.LoadServerFlag("OpenChasing,1");
		DB.SetString(ChasingManager.Key_Last_Start_Date, Convert.ToString(GlobalVars.TimeNow.Date.AddDays(-1)));
		HudManager.Instance.ShowMapItems();
		GameSession.TakeErrors();
	}

	static void End()
	{
		LoginState.Instance.CloseAllPopUpWindow();
		ServerFlag.Instance.LoadServerFlag("");
		HudManager.Instance.ShowMapItems();
		GameSession.Step(30);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	static void Win(int stage)
	{
		LoginState.Instance.CloseAllPopUpWindow();
		GameSession.Step(30);
		ActivityPlay.OpenStage(stage);
		ActivityPlay.PlayAndWin();
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GlobalVars.CurAppFlow == TAppFlow.Map && !GlobalVars.IsLoading, 300));
		GameSession.Step(200);
	}

	[Fact]
	public void ThreeNewStagesWonWinTheBoxThenTheKeyWhoseRewardIsClaimed()
	{
		Begin();
		ChasingManager c = ChasingManager.Instance;
		Assert.Equal(Weekday, HudManager.Instance.GetChildComponent<UnityEngine.Transform>("ChasingBoard").gameObject.activeSelf);
		if (!Weekday)
		{
			Win(2);
			Assert.Equal(ChasingManager.ChasingState.UnStart, c.State);
			End();
			return;
		}
		Assert.True(GameInput.Click("ChasingBtn"));
		GameSession.Step(30);
		Assert.Equal("0/1", GameSession.Label<UIChasingInfo>("LabelTargetCount"));

		Win(2);
		Assert.Equal(ChasingManager.ChasingState.StartChasing, c.State);
		Assert.Equal(4, c.GetBoxStageId());
		Win(3);
		Assert.Equal(ChasingManager.ChasingState.GetBox, c.State);
		Assert.True(c.IsHadBox);
		Assert.InRange(c.GetKeyActiveCountDown().TotalMinutes, 59, 60);
		Win(4);
		Assert.Equal(ChasingManager.ChasingState.GetKey, c.State);

		int coins = LocalUser.Current.Coins;
		Assert.True(ActivityPlay.WaitForPopUp<UIChasingReward>(), "no reward");
		Assert.True(GameSession.Click<UIChasingReward>("ButtonClaim"));
		Assert.Equal(coins + 100, LocalUser.Current.Coins);
		Assert.Equal(ChasingManager.ChasingState.Finish, c.State);
		End();
	}

	// What the result board tells the event when the newest stage is won.
	static void Won(ChasingManager c, int stage)
	{
		LocalUser.Current.StageAvailableCount = stage;
		GlobalVars.CurAppFlow = TAppFlow.GameMode_Normal;
		c.ChangeStateWhenWin(stage);
		GlobalVars.CurAppFlow = TAppFlow.Map;
	}

	[Fact]
	public void AKeyThatRunsOutRestartsTheChaseOnceAndThenFailsIt()
	{
		Begin();
		ChasingManager c = ChasingManager.Instance;
		c.CheckActive();
		Assert.Equal(Weekday, c.IsActive);
		if (!Weekday)
		{
			Won(c, 2);
			Assert.Equal(ChasingManager.ChasingState.UnStart, c.State);
			End();
			return;
		}
		Won(c, 2);
		Won(c, 3);
		Assert.Equal(ChasingManager.ChasingState.GetBox, c.State);

		// The key's hour passes: the first key is lost and the chase waits for two more new stages.
		c.StartLimitDate = GlobalVars.TimeNow.AddMinutes(-61);
		c.CheckActive();
		Assert.Equal(ChasingManager.ChasingState.UnStart, c.State);
		Assert.Equal(ChasingManager.ChasingViewState.None, c.ViewState);
		Won(c, 4);
		Assert.Equal(ChasingManager.ChasingState.UnStart, c.State);
		Won(c, 5);
		Assert.Equal(ChasingManager.ChasingState.GetBox, c.State);
		Assert.Equal(2, c.KeyGenerateTimes);

		// The second key running out ends the day's chase.
		c.StartLimitDate = GlobalVars.TimeNow.AddMinutes(-61);
		c.CheckActive();
		Assert.Equal(ChasingManager.ChasingState.Fail, c.State);
		Assert.True(c.IsFinishOrFail());
		End();
	}
}
