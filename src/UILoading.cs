/*
 * Shows and hides one shared loading overlay and watches it each frame for two ways of ending: a
 * polled condition and a deadline. ShowLoading and ShowLoadingWaitServer set GlobalVars.IsLoading
 * and show the window. When the timeout exceeds 0.1 s they also store an absolute deadline and a
 * callback (ShowLoadingWaitServer stores its callback for a Failed result in any case), and they
 * choose whether the tips panel is visible. OnUpdate polls the condition while
 * the window is shown and checks the deadline. Either outcome goes through HideLoading, which
 * clears the deadline at once but clears IsLoading only after the hide finishes.
 */
using System;
using UnityEngine;

public class UILoading : UIWindow
{
	/// <summary>
	/// Absolute deadline on the Timer.GetSysTimeSinceStartUp clock; values up to 0.1 mean no
	/// timeout.
	/// </summary>
	public float m_timeOutTime = 0;
    /// <summary>
    /// Run at most once, on timeout or on a Failed result, then cleared.
    /// </summary>
    public Action m_timeOutCallBack;
    public Transform m_helpLoading;

	public static void ShowLoading(Action finishEffectFunc = null, float timeOutTime = 0,Action callback=null)
	{
		GlobalVars.IsLoading = true;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(finishEffectFunc);
    
		// Timeouts of 0.1 s or less count as none. With a timeout, tips show only when RankManager
		// has no cached data; without one, they show only while MapController or GameLogic is
		// missing.
		if (timeOutTime > 0.1f) 
		{
			UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = callback;

            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
		} 
		else 
		{
			UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;

            if (MapController.Instance == null || GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
		}
	}

    public void HideTips()
    {
        m_helpLoading.gameObject.SetActive(false);
    }

    public void ShowTips()
    {
        m_helpLoading.gameObject.SetActive(true);
    }

    /// <summary>
    /// 等待服务器返回数据时候的loading
    /// </summary>
    /// <param name="condition">是否完成的条件</param>
    /// <param name="timeOutTime">超时时长</param>
    /// <param name="loadingFunc">加载loading时候的辅助操作</param>
    /// <param name="timeOutFunc">超时或失败时的回调</param>
    public static void ShowLoadingWaitServer(Func<LoadingResult> condition,float timeOutTime, Action loadingFunc,Action timeOutFunc )
    {
        GlobalVars.IsLoading = true;
        UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowWindow(loadingFunc);
        // Stored before the timeout branch, so the condition can end the loading whether or not a
        // deadline is set.
        UIWindowManager.Singleton.GetUIWindow<UILoading>().m_loadingCondition = condition;
        if (timeOutTime > 0.1f)
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = Timer.GetSysTimeSinceStartUp() + timeOutTime;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = timeOutFunc;

            if (!RankManager.Singleton.IsCachedDataAvailable())
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandChallengeTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
        else
        {
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutTime = 0;
            UIWindowManager.Singleton.GetUIWindow<UILoading>().m_timeOutCallBack = timeOutFunc;
            if (MapController.Instance == null || GameLogic.Singleton == null)
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().RandSingleTip();
                UIWindowManager.Singleton.GetUIWindow<UILoading>().ShowTips();
            }
            else
            {
                UIWindowManager.Singleton.GetUIWindow<UILoading>().HideTips();
            }
        }
    }
    public enum LoadingResult
    {
        Waiting,    //正在等待中
        Suc,        //成功
        Failed,     //请求失败
    }
    /// <summary>
    /// Polled every frame while the window is shown; null turns polling off.
    /// </summary>
    public Func<LoadingResult> m_loadingCondition;     //加载中的等待的条件


    public static void HideLoading(Action finishEffectFunc = null)
    {
		// IsLoading stays true until the hide completes, and the caller's function runs only after
		// it is cleared.
		UIWindowManager.Singleton.GetUIWindow<UILoading>().HideWindow(() => 
        {
            GlobalVars.IsLoading = false;

            if (finishEffectFunc != null)
            {
                finishEffectFunc();
            }
        });
    
		// Cleared right away, so a pending deadline no longer fires once hiding has started.
		UIWindowManager.Singleton.GetUIWindow<UILoading> ().m_timeOutTime = 0;

        // The native ad is hidden only when StageAvailableCount exceeds 40.
        if(LocalUser.Current.StageAvailableCount > 40)
            GlobalVars.Ads.HideNativeAD();

    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_helpLoading = GetChildComponent<Transform>("LoadingHelp");
        

        // Scales against a 1136-pixel reference. In landscape the overlay only grows: a width of
        // 1704 gives 1.5. In portrait it always follows the height, so 960 gives about 0.85 and
        // shrinks it.
        if (BaseApplication.BaseSingleton.Width > BaseApplication.BaseSingleton.Height)
        {
            float scaleX = BaseApplication.BaseSingleton.Width / 1136.0f;
            if (scaleX > 1.0f)
                mUIObject.transform.localScale = new Vector3(scaleX, scaleX, 1.0f);
        }
        else
        {
            float scaleX = BaseApplication.BaseSingleton.Height / 1136.0f;
            mUIObject.transform.localScale = new Vector3(scaleX, scaleX, 1.0f);
        }
    }

    public void RandSingleTip()
    {
    }

    public void RandChallengeTip()
    {
        UILabel tipText = GetChildComponent<UILabel>("TipText");
        if (tipText != null)
        {
            tipText.text="提示！！！";
            tipText.gameObject.SetActive(true);
        }
    }

	public override void OnUpdate()
	{
		base.OnUpdate();

        //等待条件方式
        if(uiWindowState == UIWindowStateEnum.Show && m_loadingCondition != null)
        {
            // Waiting matches no case, so the condition is simply asked again next frame.
            LoadingResult res = m_loadingCondition();
            switch (res)
            {
                case LoadingResult.Suc:
                    // HideLoading also zeroes the deadline, so a success cannot later trigger the
                    // timeout branch.
                    HideLoading(null);
                    m_loadingCondition = null;
                    m_timeOutCallBack = null;
                    break;
                case LoadingResult.Failed:
                    // Failure reuses the timeout callback and clears it after the call.
                    HideLoading(null);
                    m_loadingCondition = null;
                    if(m_timeOutCallBack != null)
                    {
                        m_timeOutCallBack();
                        m_timeOutCallBack = null;
                    }
                    break;
            }
        }

        //超时处理
        if (m_timeOutTime > 0.1f && Timer.GetSysTimeSinceStartUp() > m_timeOutTime)
        {
           	LoginState.Instance.ClosePopUpWindow(true, false);
            HideLoading(null);    
            UIMessageBox.Show("服务器响应超时，请尝试重新连接！",true,null,"通知");
            
            // The deadline is zeroed before the callback runs, so the message box and callback
            // happen once even while the window is still hiding.
            m_timeOutTime = 0;
            m_loadingCondition = null;
            if (m_timeOutCallBack != null)
            {
                m_timeOutCallBack();
                m_timeOutCallBack = null;
            }
        }
	}

	public override void OnHide()
	{
		base.OnHide();
	}
}
