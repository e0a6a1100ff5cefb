/*
 * Shows a time-limited coin bundle described by the static timeBag, which must be set before the
 * window opens. OnCreate picks the festival or the regular layout. OnShow loads the expiry time
 * and fills the images, amounts, discount and price from timeBag. Each frame, OnUpdate redraws the
 * countdown and closes the pop-up once no seconds remain. OnHide hands the expiry time to the HUD.
 */
using UnityEngine;
using System;
using System.Linq;


public class UIGiftTime : UIWindow
{
	private TimeSpan m_timeBagCountDown;
	private DateTime m_timeBagExpireDate;
	
	private UILabel m_countDown;
	public static bool m_flyTime = false;
	public static GiftBag timeBag;

	private Transform body;

    public UIGiftTime ()
    {}

    public override void OnCreate ()
    {
        base.OnCreate ();
        // Only shrinks the window, never enlarges it; a screen height of 852 gives s = 0.75, while
        // heights of 1136 or more keep scale 1.
        float s = BaseApplication.BaseSingleton.Height/1136f;
        if (s < 1)
        {
            mUIObject.transform.localScale = new Vector3(s,s,s);
        }
		DateTime test;
		if (GlobalVars.IsFestival(out test))
		{
			this.GetChildComponent<Transform>("Body1").gameObject.SetActive(false);
			body = this.GetChildComponent<Transform>("Body2");
		}
		else
		{
			this.GetChildComponent<Transform>("Body2").gameObject.SetActive(false);
			body = this.GetChildComponent<Transform>("Body1");
		}
		body.gameObject.SetActive(true);
		m_countDown = UIToolkits.FindComponent<UILabel>(body, "TimeCountDown");

		UIToolkits.AddChildComponentMouseClick (body, "PayBtn", delegate {

			UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(timeBag.Id);
		});
		UIToolkits.AddChildComponentMouseClick (body, "CancelBtn", delegate {
			LoginState.Instance.ClosePopUpWindow();
		});
    }

	public override void OnShow ()
	{
		base.OnShow ();
		// DateTime.MinValue means no expiry is held yet, so the stored tick count is read only
		// once. A stored 0 also yields MinValue, which keeps OnUpdate's countdown idle.
		if (m_timeBagExpireDate == DateTime.MinValue)
		{
			m_timeBagExpireDate = new DateTime(DB.GetLong("TimeBagExpireDate", 0));
		}
		if (m_countDown != null)
		{
			m_countDown.gameObject.SetActive(false);
		}
		m_countDown.gameObject.SetActive(true);
		m_countDown.transform.localScale = Vector3.one;
		UIToolkits.FindComponent<UISprite> (body, "Img1").spriteName = "Coins" + timeBag.PayIndex + "_1";
		UIToolkits.FindComponent<UISprite> (body, "Img2").spriteName = "Coins" + timeBag.PayIndex + "_1";
		// The package amount is the first reward's value, while the total is the sum of every
		// reward value.
		UIToolkits.FindComponent<UILabel> (body, "PackageGold").text = "x " + timeBag.Rewards.Items [0].Value.ToString ();
		UIToolkits.FindComponent<UILabel> (body, "TotalGold").text = "x" + timeBag.Rewards.Items.Sum (p => p.Value).ToString ();
		// The "P" format scales the ratio by 100; PayPrice 6 over Price 30 gives 0.2, shown as 20
		// percent in the current culture's percent format.
		UIToolkits.FindComponent<UILabel> (body, "Sale").text = ((float)timeBag.PayPrice / (float)timeBag.Price).ToString ("P");
		UIToolkits.FindComponent<UILabel> (body, "PayTxt").text = PaymentManager.GetInstance ().GetPaymentSubItem (timeBag.PayIndex).PriceStr;
		UIToolkits.FindComponent<Transform> (body, "RemoveADS").gameObject.SetActive(GlobalVars.Ads.HasBuyRemoveAds);
		UIToolkits.FindComponent<Transform> (body, "HeartMax").gameObject.SetActive(HeartManager.IsFullHeart());
	}

	public override void OnHide ()
	{
		base.OnHide ();
		((CookyHudManager)HudManager.Instance).m_giftCountDownTime = m_timeBagExpireDate;
	}

    public override void OnUpdate ()
    {
		base.OnUpdate ();
		if ((m_countDown != null) && (m_countDown.gameObject.activeSelf) && m_timeBagExpireDate != DateTime.MinValue)
		{
			m_countDown.text = (m_timeBagExpireDate - GlobalVars.TimeNow).ToString();
			long seconds = 0;
			bool showday = false;
			m_countDown.text = StringHelper.GetTimeCountDownString(GlobalVars.TimeNow, m_timeBagExpireDate, out seconds, out showday);
			if (seconds == 0)
			{
				m_flyTime = false;
				// Resetting to MinValue stops later frames from calling close again, and OnHide
				// then passes MinValue to the HUD.
				m_timeBagExpireDate = DateTime.MinValue;
				BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
			}
		}
    }
}
