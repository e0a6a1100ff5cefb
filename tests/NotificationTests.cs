// Local notifications & push rewards: quitting with no hearts left saves the reminders of the
// Notification table that fit the player; when the player is back and logged in, a due one with a gift
// pops on the map and pays it once.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	static List<NotificationManager.NotificationItem> Saved()
	{
		return JsonConvert.DeserializeObject<List<NotificationManager.NotificationItem>>(DB.GetString("SaveNotification"));
	}

	// Unity's quit message to the launcher, as the player closing the app sends it.
	static void Quit(int hearts)
	{
		HeartManager.HeartCount = hearts;
		GameObject.Find("Main").SendMessage("OnApplicationQuit");
		HeartManager.HeartCount = HeartManager.MaxHeartCount;
	}

	[Fact]
	public void QuittingWithoutHeartsSavesAGiftThatTheReturnPaysOnce()
	{
		GameSession.EnterMap();
		DB.DeleteKey("SaveNotification");
		Quit(0);
		var saved = Saved();
		var gift = Assert.Single(saved);
		Assert.Equal(NotificationManager.NotificationType.退出时心耗光, gift.NotificationType);
		Assert.Equal(4, gift.PushType);
		Assert.Equal(DateTime.Now.Date.AddDays(1), gift.TriggerTime.Date);

		// A day later the app starts again and reads the saved list.
		gift.TriggerTime = DateTime.Now.AddMinutes(-1);
		DB.SetString("SaveNotification", JsonConvert.SerializeObject(saved));
		NotificationManager.Singleton.LoadPushNotification();
		int coins = LocalUser.Current.Coins;
		GameSession.StartServer();
		CloudLoginManager.Instance.RetryAutoLogin();
		try
		{
			// The login's sync pops the gift among its other pop-ups, which the player closes.
			Assert.True(CloudTests.WaitUntil(() =>
			{
				UIWindow top = LoginState.Instance.GetPopUpWindow();
				if (top != null && !(top is UINoticeAlert))
					LoginState.Instance.ClosePopUpWindow();
				return top is UINoticeAlert;
			}));
			Assert.Equal("Your hearts are back, and a gift with them!", GameSession.Label<UINoticeAlert>("MessageLabel"));
			Assert.Equal("20", GameSession.Label<UINoticeAlert>("Num"));
			Assert.False(DB.HasKey("SaveNotification"));
			Assert.True(GameSession.Click<UINoticeAlert>("MidBtn"));
			Assert.Equal(coins + 20, LocalUser.Current.Coins);
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UINoticeAlert>() == null, 200));

			NotificationManager.Singleton.PopNotification();
			GameSession.Step(60);
			Assert.Null(GameSession.Window<UINoticeAlert>());
			Assert.DoesNotContain("Exception", GameSession.TakeErrors());
		}
		finally
		{
			CloudTests.LogOut();
		}
	}

	[Fact]
	public void ASaveStaysUntilItIsDueAndIsKeptWhenNothingNewFits()
	{
		GameSession.EnterMap();
		DB.DeleteKey("SaveNotification");
		Quit(0);
		string saved = DB.GetString("SaveNotification");
		NotificationManager.Singleton.LoadPushNotification();

		NotificationManager.Singleton.PopNotification();
		GameSession.Step(60);
		Assert.Equal(saved, DB.GetString("SaveNotification"));
		Assert.Null(LoginState.Instance.GetPopUpWindow());

		Quit(HeartManager.MaxHeartCount);
		Assert.Equal(saved, DB.GetString("SaveNotification"));
		DB.DeleteKey("SaveNotification");
	}
}
