// J20: the collection event.
using System;
using Xunit;
using Xunit.Abstractions;

public class CollectionTests
{
	readonly ITestOutputHelper m_out;
	public CollectionTests(ITestOutputHelper o) { m_out = o; }
	void Dump(string what) { m_out.WriteLine("== " + what + " flow " + GlobalVars.CurAppFlow); m_out.WriteLine(GameInput.Describe()); m_out.WriteLine(GameSession.TakeErrors()); }

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		GameEnviroment.Instance.OpenCollection = true;
		LocalUser.Current.StageAvailableCount = 5;
		LocalUser.Current.FinishedStageCount = 4;
		MapController.Instance.RefreshMapStages();
		DB.SetInt(CollectionManager.Key_Collect_Count, 45);
		DB.SetInt(CollectionManager.Key_Last_Collect_Color, 1);
		DB.SetInt(CollectionManager.Key_Reward_State, 0);
		HudManager.Instance.ShowMapItems();
		GameSession.Step(5);
		m_out.WriteLine("active " + CollectionManager.Instance.IsActive + " count " + CollectionManager.Instance.CollectCount);
		Assert.True(GameInput.Click("CollectionBtn"));
		GameSession.Step(60);
		Dump("info");
		Assert.True(GameSession.Click<UICollectionInfo>("ButtonGo"));
		GameSession.Step(60);
		Dump("go");
		ActivityPlay.Play();
		GlobalVars.AutoJumpStage = true;
		ActivityPlay.Match(TBlockColor.Purple);
		m_out.WriteLine("temp " + CollectionManager.Instance.tempCount);
		GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500);
		GlobalVars.AutoJumpStage = false;
		Dump("retry");
		m_out.WriteLine("count " + CollectionManager.Instance.CollectCount + " temp " + CollectionManager.Instance.tempCount);
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		GameSession.Step(400);
		Dump("map");
		Assert.True(GameSession.Click<UICollectionReward>("ButtonClaim"));
		GameSession.Step(400);
		m_out.WriteLine("state " + CollectionManager.Instance.RewardState + " coins " + LocalUser.Current.Coins);
		Dump("claimed");
	}
}
