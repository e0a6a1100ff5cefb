// Subscription (VIP): the offer from the HUD ends unpaid and records nothing; a recorded subscription
// is valid for 30 days, then only while the store reports it; its daily reward; the store's expiry and
// cancel reports end it.
using System;
using UnityEngine;
using Xunit;

public class SubscribeTests
{
	static int Day(DateTime d)
	{
		return d.Year % 100 * 10000 + d.Month * 100 + d.Day;
	}

	[Fact]
	public void SubscribingFromTheHudEndsUnpaid()
	{
		GameSession.EnterMap();
		GameEnviroment.Instance.OpenSubscribe = true;
		// The HUD shows the subscribe button when the build opens the subscription at start.
		GameObject board = HudManager.Instance.GetChildComponent<Transform>("SubscribeBoard").gameObject;
		board.SetActive(true);
		try
		{
			Assert.True(GameInput.Click("SubscribeBtn"));
			GameSession.Step(30);
			// The terms and privacy links open their pages.
			string[] opened = GameSession.OpenedUrls(() =>
			{
				Assert.True(GameSession.Click<UISubscribe>("TermsofUseBtn"));
				Assert.True(GameSession.Click<UISubscribe>("PrivacyPolicyBtn"));
			});
			Assert.Equal(new[] { GameEnviroment.Instance.Url_TermsofUse, GameEnviroment.Instance.Url_PrivacyPolicy }, opened);
			Assert.True(GameSession.Click<UISubscribe>("SubscribeBtn"));
			GameSession.Step(30);
			Assert.Equal("因为某些原因导致购买失败，但请放心，您的金钱没有损失", GameSession.Label<UIMessageBox>("MessageLabel"));
			Assert.True(GameSession.Click<UIMessageBox>("MidBtn"));
			Assert.False(SubscribeManager.Instance.HadSubscribe);
			Assert.False(SubscribeManager.Instance.SubscribeValidity());
			Assert.False(PaymentManager.GetInstance().IsSubscribe(22));
			Assert.True(GameSession.Click<UISubscribe>("CloseBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UISubscribe>() == null, 100));
		}
		finally
		{
			board.SetActive(false);
			GameEnviroment.Instance.OpenSubscribe = false;
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void SubscriptionIsValidForThirtyDaysThenWhileTheStoreReportsIt()
	{
		GameSession.EnterMap();
		LocalUser user = LocalUser.Current;
		SubscribeManager vip = SubscribeManager.Instance;
		string storeKey = "Subscription_" + PaymentManager.GetInstance().GetPaymentSubItem(22).ProductId;
		string freeHeart = DB.GetString("FreeHeartEndTime", null);
		DateTime freeHeartEnd = HeartManager.freeHeartEndTime;
		try
		{
			vip.OnSubscribeSuccess();
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UISubscribeReward>() != null, 100));
			Assert.True(vip.HadSubscribe);
			Assert.True(vip.SubscribeValidity());
			Assert.False(vip.IsRewardItem());
			vip.GetSubscribeReward();
			vip.GetSubscribeReward();
			Assert.True(vip.IsRewardItem());
			Assert.Equal(1, user.VipRewardedDay);
			Assert.True(HeartManager.IsFreeHeart());

			user.VipStartDay = Day(GlobalVars.ServerTime.AddDays(-30));
			Assert.True(vip.SubscribeValidity());
			user.VipStartDay = Day(GlobalVars.ServerTime.AddDays(-40));
			Assert.False(vip.SubscribeValidity());
			Assert.False(vip.IsRewardItem());

			// The store reports the subscription again (a renewal): the start moves to the latest month.
			DB.SetInt(storeKey, 1);
			Assert.True(vip.SubscribeValidity());
			Assert.InRange(user.GetVipDays(), 0, 30);
			DB.DeleteKey(storeKey);

			Assert.False(PaymentManager.GetInstance().OnUpdateSubscriptionDate(DateTime.Now.AddDays(5), DateTime.MinValue));
			Assert.True(vip.HadSubscribe);
			Assert.True(PaymentManager.GetInstance().OnUpdateSubscriptionDate(DateTime.Now.AddDays(-1), DateTime.MinValue));
			Assert.False(vip.HadSubscribe);
			user.StartVIP();
			Assert.True(PaymentManager.GetInstance().OnUpdateSubscriptionDate(DateTime.Now.AddDays(5), DateTime.Now));
			Assert.False(vip.SubscribeValidity());
		}
		finally
		{
			user.EndVIP();
			DB.DeleteKey(storeKey);
			if (freeHeart == null)
				DB.DeleteKey("FreeHeartEndTime");
			else
				DB.SetString("FreeHeartEndTime", freeHeart);
			HeartManager.freeHeartEndTime = freeHeartEnd;
			LoginState.Instance.ClosePopUpWindow();
			GameSession.Step(60);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
