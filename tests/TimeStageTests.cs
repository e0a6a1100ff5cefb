// The time-limited stages event — started past stage 29, shown under the stage info and on the map's
// reward boards, a target stage reached pays its tier.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TimeStageTests
{
	// Starts a fresh event with the event switch on, for a player of that pay score at that progress.
	static TimeStageManager Start(int finished, float payScore)
	{
		GameEnviroment.Instance.OpenTimeStage = true;
		GameSession.SetStageProgress(finished);
		LocalUser.Current.PayScore = payScore;
		DB.DeleteKey("TimeStageEndTime");
		DB.DeleteKey("TimeStageType");
		TimeStageManager.Instance.Reload();
		MapController.Instance.RefreshMapStages();
		return TimeStageManager.Instance;
	}

	static void End(int finished)
	{
		GameEnviroment.Instance.OpenTimeStage = false;
		GameEnviroment.Instance.TestTimeStage = false;
		DB.DeleteKey("TimeStageEndTime");
		DB.DeleteKey("TimeStageType");
		TimeStageManager.Instance.Reload();
		GameSession.SetStageProgress(finished);
	}

	[Fact]
	public void ReachingTheFirstTargetStageLetsItsRewardBeCollected()
	{
		GameSession.EnterMap();
		int saved = LocalUser.Current.FinishedStageCount;
		try
		{
			TimeStageManager events = Start(29, 50);
			Assert.True(events.Active);
			Assert.Equal(TimeStageManager.TimeStageType.Design, events.StageType);
			Assert.Equal(new[] { 32, 35, 40 }, events.TargetStages.Select(s => s.Stage));

			MapController.Instance.MoveToStage(32);
			GameSession.Step(100);
			Transform board = GameObject.Find("Map3D").GetComponentsInChildren<Transform>().First(c => c.name == "StageRewardBoard" && c.parent.name == "Reward32");
			Vector3 p = GlobalVars.cameraMap.GetComponent<Camera>().WorldToScreenPoint(board.position);
			GameInput.Touch(p.x, p.y);
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UITimeStageInfo>() != null, 100));
			Assert.Equal("成功挑战第 32 关来领取奖励", GameSession.Label<UITimeStageInfo>("RewardInfo"));
			Assert.True(GameSession.Click<UITimeStageInfo>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UITimeStageInfo>() == null, 100));

			GameSession.SetStageProgress(31);
			LocalUser.Current.NeedMoveHeadToNextStage = 1;
			MapController.Instance.HeadMoveToStage(32);
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UITimeStage>() != null, 300));
			Assert.Equal(0, events.FinishedStageIndex);
			Assert.True(GameSession.StepUntil(() => GameInput.FindButton("BtCollect") != null, 300));
			Assert.True(GameSession.StepUntil(() => GameSession.Label<UITimeStage>("lblAlert") == "太棒了！你成功挑战了第 32 关", 200));
			int coins = LocalUser.Current.Coins;
			Assert.True(GameSession.Click<UITimeStage>("BtCollect"));
			Assert.True(GameSession.StepUntil(() => !GameSession.Window<UITimeStage>().ShowingReward, 300));
			Assert.Equal(coins + 30, LocalUser.Current.Coins);
			Assert.Equal(0, DB.GetInt("TimeStageRewardIndex"));
			Assert.False(events.CanCollect());
			Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() == null, 100));
		}
		finally
		{
			End(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void ARandomEventPicksThreeStagesAheadAndPaysItsTiersInOrder()
	{
		GameSession.EnterMap();
		int saved = LocalUser.Current.FinishedStageCount;
		try
		{
			GameEnviroment.Instance.TestTimeStage = true;
			TimeStageManager events = Start(39, 0);
			Assert.Equal(TimeStageManager.TimeStageType.Random, events.StageType);
			int[] stages = events.TargetStages.Select(s => s.Stage).ToArray();
			Assert.InRange(stages[0] - 40, 2, 3);
			Assert.InRange(stages[1] - stages[0], 3, 4);
			Assert.InRange(stages[2] - stages[1], 4, 6);
			Assert.Equal(new[] { 30, 60, 100 }, events.TargetStages.Select(s => s.Rewards.Items[0].Value));
			Assert.True(events.IsTimeStage(stages[1]));

			events.Finished(stages[1]);
			Assert.False(events.IsTimeStage(stages[1]));
			Assert.True(events.IsTimeStage(stages[2]));
			Assert.True(events.CanCollect());
			Assert.True(events.CollectRewards(new Transform[0]));
			Assert.True(events.CollectRewards(new Transform[0]));
			Assert.False(events.CanCollect());
			events.Finished(stages[2]);
			Assert.True(events.StageClear);
			Assert.False(events.IsTimeStage(stages[2]));
			Assert.True(events.CollectRewards(new Transform[0]));
			Assert.Equal(2, events.RewardIndex);
			Assert.False(events.CanCollect());

			DB.SetLong("TimeStageEndTime", GlobalVars.TimeNow.AddMinutes(-1).Ticks);
			GameEnviroment.Instance.TestTimeStage = false;
			events.Reload();
			Assert.Equal(-1, TimeStageManager.Instance.RewardIndex);
			Assert.Equal(-1, DB.GetInt("TimeStageFinishedIndex"));
		}
		finally
		{
			End(saved);
		}
	}
}
