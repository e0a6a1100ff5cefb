// J12: pets (explore)
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PetTests
{
	public static void SetProgress(int finished)
	{
		LocalUser u = LocalUser.Current;
		u.FinishedStageCount = finished;
		u.StageAvailableCount = finished + 1;
		for (int i = 0; i < CapsConfig.TotalStageCount; i++)
		{
			u.StageStars[i] = i < finished ? 3 : 0;
			u.StageScores[i] = i < finished ? 99999 : 0;
		}
		u.StageFTUEFinished = finished;
		DB.SetIntArray("StageStars", u.StageStars);
		DB.SetInt("StageAvailableCount", u.StageAvailableCount);
		DB.SetInt("FinishedStageCount", u.FinishedStageCount);
	}

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		SetProgress(4);
		MapController.Instance.RefreshMapStages();
		GlobalVars.AutoJumpStage = true;
		try
		{
			Assert.True(GameSession.TapMap("Stage5"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
			Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
			for (int i = 0; i < 30; i++)
			{
				GameSession.Step(25);
				Console.Out.WriteLine("t=" + Time.time + " flow " + (GameLogic.Singleton == null ? "null" : GameLogic.Singleton.GetGameFlow().ToString()) + " appflow " + GlobalVars.CurAppFlow + " win: " + string.Join(",", GameInput.VisibleWindows().Select(w => w.prefabName)));
			}
			Console.Out.WriteLine(GameInput.Describe());
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
			for (int i = 0; i < 20; i++)
			{
				GameSession.Step(25);
				Console.Out.WriteLine("t=" + Time.time + " appflow " + GlobalVars.CurAppFlow + " win: " + string.Join(",", GameInput.VisibleWindows().Select(w => w.prefabName)));
			}
			Console.Out.WriteLine(GameInput.Describe());
			Console.Out.WriteLine(string.Join(",", PetManager.Singleton.MyPets.Keys));
		}
		finally { GlobalVars.AutoJumpStage = false; }
		Console.Out.WriteLine(GameSession.TakeErrors());
	}
}
