// J31: tutorial (explore)
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class FtueTests
{
	static void Dump(string at)
	{
		var f = FtueManager.Instance;
		Console.Out.WriteLine(at + ": inst=" + (f != null) + " loaded=" + FtueManager.IsLoadingFinished() + " cur=" + (f?.CurrentFtue == null ? "null" : f.CurrentFtue.triggerStage + "/" + f.CurrentFtue.ftueType + " fin=" + f.CurrentFtue.finished) + " has=" + f?.HasFtue() + " avail=" + LocalUser.Current.StageAvailableCount + " flow=" + (MapController.Instance == null ? "-" : MapController.Instance.HeadMoveFlow.ToString()) + " need=" + LocalUser.Current.NeedMoveHeadToNextStage + " arrived=" + (f?.CurrentFtue == null ? -1 : f.CurrentFtue.GetArrivedFtue().Count) + " cur#=" + GlobalVars.CurStageNum + " win: " + string.Join(",", GameInput.VisibleWindows().Select(w => w.prefabName)));
	}

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		PetTests.SetProgress(1);
		DB.DeleteKey("FtueType_0");
		FtueManager.Instance.Reload();
		MapController.Instance.RefreshMapStages();
		GameSession.Step();
		Dump("map");
		GlobalVars.AutoJumpStage = true;
		try
		{
			Assert.True(GameSession.TapMap("Stage2"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
			Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
			Dump("retry");
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
			for (int i = 0; i < 12; i++) { GameSession.Step(25); Dump("t=" + Time.time); }
			Console.Out.WriteLine(GameInput.Describe());
			Assert.True(GameInput.Click("Mask"));
			for (int i = 0; i < 6; i++) { GameSession.Step(25); Dump("t=" + Time.time); }
			Console.Out.WriteLine(GameInput.Describe());
		}
		finally { GlobalVars.AutoJumpStage = false; }
		Console.Out.WriteLine(GameSession.TakeErrors());
	}
}
