// J24: other activities (daily sign-in).
using System;
using Xunit;
using Xunit.Abstractions;

public class ActivityTests
{
	readonly ITestOutputHelper m_out;
	public ActivityTests(ITestOutputHelper o) { m_out = o; }
	void Dump(string what) { m_out.WriteLine("== " + what + " flow " + GlobalVars.CurAppFlow); m_out.WriteLine(GameInput.Describe()); m_out.WriteLine(GameSession.TakeErrors()); }

	[Fact]
	public void Explore()
	{
		GameSession.EnterMap();
		GameSession.TakeErrors();
		ActivityPlay.Progress(7);
		DateTime y = GlobalVars.TimeNow.AddDays(-1);
		LocalUser.Current.DailyGetRewardDay = y.Year % 100 * 10000 + y.Month * 100 + y.Day;
		LocalUser.Current.DailyRewardedDay = 2;
		ActivityPlay.OpenStage(1);
		ActivityPlay.PlayAndWin();
		GlobalVars.Seed = new Random(0);
		int coins = LocalUser.Current.Coins;
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		GameSession.Step(300);
		Dump("map");
		Assert.True(GameSession.Click<UIDailyRewards>("GetBtn"));
		GameSession.Step(300);
		Dump("got");
		m_out.WriteLine("coins " + coins + " -> " + LocalUser.Current.Coins + " bomb " + GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_AddBomb) + " day " + LocalUser.Current.DailyRewardedDay + " " + LocalUser.Current.DailyGetRewardDay);
	}
}
