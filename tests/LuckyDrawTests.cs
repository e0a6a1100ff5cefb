// J23: lucky draw (spin wheel).
using System;
using Xunit;
using Xunit.Abstractions;

public class LuckyDrawTests
{
	readonly ITestOutputHelper m_out;
	public LuckyDrawTests(ITestOutputHelper o) { m_out = o; }
	void Dump(string what) { m_out.WriteLine("== " + what + " flow " + GlobalVars.CurAppFlow); m_out.WriteLine(GameInput.Describe()); m_out.WriteLine(GameSession.TakeErrors()); }

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		LocalUser.Current.FinishedStageCount = 25;
		LocalUser.Current.StageAvailableCount = 26;
		HudManager.Instance.ShowMapItems();
		GameSession.Step(5);
		PaymentManager.GetInstance().AddCoins(200, true);
		Assert.True(GameInput.Click("LuckyDrawBtn"));
		GameSession.Step(60);
		Dump("draw");
		int coins = LocalUser.Current.Coins;
		Assert.True(GameInput.Click("DrawBtn"));
		GameSession.Step(400);
		m_out.WriteLine("coins " + coins + " -> " + LocalUser.Current.Coins);
		Dump("spun");
		coins = LocalUser.Current.Coins;
		Assert.True(GameInput.Click("SellBtn"));
		GameSession.Step(200);
		m_out.WriteLine("coins " + coins + " -> " + LocalUser.Current.Coins);
		Dump("sold");
	}
}
