// The daily sign-in (UIDailyRewards), which the map offers a player who has not paid, from stage 8,
// once a day after a level (or a login): the next day of the week's seven rewards, or the first day of a
// new week when a day was missed.
using System;
using Xunit;

public class ActivityTests
{
	// The sign-in day number (yymmdd) that LocalUser compares, a number of days from today.
	static int Day(int offset)
	{
		DateTime d = (GameEnviroment.Instance.OffLineMode ? GlobalVars.TimeNow : GlobalVars.ServerTime).AddDays(offset);
		return d.Year % 100 * 10000 + d.Month * 100 + d.Day;
	}

	[Fact]
	public void AfterALevelTheNextSignInDayIsOfferedAndTaken()
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(7);
		LocalUser.Current.DailyRewardedDay = 2;
		LocalUser.Current.DailyGetRewardDay = Day(-1);
		int bombs = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_AddBomb);
		GameSession.TakeErrors();

		ActivityPlay.OpenStage(1);
		ActivityPlay.PlayAndWin();
		GlobalVars.Seed = new Random(0);
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(ActivityPlay.WaitForPopUp<UIDailyRewards>(), "no sign-in");
		UIDailyRewards window = GameSession.Window<UIDailyRewards>();
		Assert.True(window.GetChildComponent<UnityEngine.Transform>("Day4/Today").gameObject.activeSelf);
		Assert.True(window.GetChildComponent<UnityEngine.Transform>("Day3/Got").gameObject.activeSelf);

		Assert.True(GameSession.Click<UIDailyRewards>("GetBtn"));
		Assert.Equal(bombs + 1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemPreGame_AddBomb));
		Assert.Equal(3, DB.GetInt("DailyRewardedDay"));
		Assert.Equal(Day(0), DB.GetInt("DailyGetRewardDay"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIDailyRewards>() == null, 300));
		int index;
		Assert.False(LocalUser.Current.CanGetDailyReward(out index));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void AMissedDayStartsANewWeek()
	{
		GameSession.EnterMap();
		int index;
		LocalUser.Current.DailyRewardedDay = 10;
		LocalUser.Current.DailyGetRewardDay = Day(-1);
		Assert.True(LocalUser.Current.CanGetDailyReward(out index));
		Assert.Equal(11, index);
		LocalUser.Current.DailyGetRewardDay = Day(-3);
		Assert.True(LocalUser.Current.CanGetDailyReward(out index));
		Assert.Equal(14, index);
		LocalUser.Current.DailyGetRewardDay = Day(0);
		Assert.False(LocalUser.Current.CanGetDailyReward(out index));

		// Below stage 8 nothing is offered.
		LocalUser.Current.DailyGetRewardDay = Day(-1);
		ActivityPlay.Progress(6);
		Assert.False(MapPopManager.PopDailyReward());
		ActivityPlay.Progress(7);
		// No other map pop-up (such as the lucky draw's free video) queued before it.
		MapPopManager.ClearMapPopWindow();
		LoginState.Instance.CloseAllPopUpWindow();
		Assert.True(MapPopManager.PopDailyReward());
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIDailyRewards>() != null, 200));
		LoginState.Instance.CloseAllPopUpWindow();
		LocalUser.Current.DailyGetRewardDay = Day(0);
		GameSession.Step(30);
	}
}
