/*
 * Offers one extra heart in exchange for a rewarded video, in two steps. The first tap on the
 * watch button plays the video, and its completion callback sets m_bAWatchVideoHeartToCollect and
 * switches the texts to the collect wording. After that, either button calls Collect, which grants
 * the heart. OnShow restores the watch texts and picture.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;

public class UIWatchVideo : UIWindow
{
	private UILabel m_watchVideoText;

	private UILabel m_watchVideoBtnText;

	private UISprite m_watchVideoPic;

	private bool m_bAWatchVideoHeartToCollect;

	public override void OnCreate()
	{
		m_bAWatchVideoHeartToCollect = false;
		m_watchVideoText = GetChildComponent<UILabel>("MessageLabel");
		m_watchVideoBtnText = GetChildComponent<UILabel>("BtnText");
		m_watchVideoPic = GetChildComponent<UISprite>("WatchVideoPic");
		AddChildComponentMouseClick("CloseBtn", delegate
		{
			// Once the video has been watched, closing still grants the heart instead of throwing
			// it away.
			if (m_bAWatchVideoHeartToCollect)
			{
				Collect();
			}
			else
			{
				BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
			}
		});
		AddChildComponentMouseClick("WatchVideoBtn", delegate
		{
			// The watch time is stored before the video plays, on both the watch tap and the
			// collect tap.
			LocalUser.Current.LastWatchHeartVideoTick = DateTime.Now.Ticks;
			DB.SetLong("LastWatchHeartVideoTickL", LocalUser.Current.LastWatchHeartVideoTick);
			if (m_bAWatchVideoHeartToCollect)
			{
				Collect();
			}
			else
			{
				GlobalVars.Ads.ShowVideo(delegate
				{
					AnalyticsEvent.Custom("Ads:GetAHeart");
					m_bAWatchVideoHeartToCollect = true;
					m_watchVideoText.text = Localization.Get("UIWatchVideoCollectText");
					m_watchVideoBtnText.text = Localization.Get("UIWatchVideoCollect");
					m_watchVideoPic.gameObject.SetActive(false);
				}, string.Empty);
			}
		});
	}

	/// <summary>
	/// Clears the pending flag first so that the heart cannot be collected twice. It then adds one
	/// heart, with "NoMoreHeart" recorded as its source, and stores the collect time as a string.
	/// Finally it closes the current popup twice.
	/// </summary>
	private void Collect()
	{
		m_bAWatchVideoHeartToCollect = false;
		GlobalVars.ResourceSource = "NoMoreHeart";
		HeartManager.AddHeart(1);
		DB.SetString("WatchVideoTime", Convert.ToString(DateTime.Now));
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
	}

	public override void OnShow()
	{
		base.OnShow();
		m_watchVideoText.text = Localization.Get("UIWatchVideoText");
		m_watchVideoBtnText.text = Localization.Get("UIWatchVideoClick");
		m_watchVideoPic.gameObject.SetActive(true);
	}
}
