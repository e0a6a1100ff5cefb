/*
 * Receives Unity's frame and lifecycle calls (Update, FixedUpdate, OnGUI, pause and quit) and
 * passes them on to the current game state, the managers and the subclass hooks. Game states are
 * created once per int id, kept in m_stageMap, and reused. The previous state is torn down at the
 * start of the next Update. Login counters and play time are stored through DB. Jobs started by
 * RunAsync are polled every Update, and their callbacks run on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseApplication
{
	/// <summary>
	/// One queued job. An entry with isEnd set has no thread, and its callback runs on the next
	/// Update.
	/// </summary>
	private struct ThreadBind
	{
		public System.Threading.Thread thread;

		public Action callback;

		public Action threadProc;

		public bool isEnd;

		public void Proc()
		{
			threadProc();
		}
	}

	public static int LastLoginDay;

	public static int TotalLoginCount;

	public static int TodayLoginCount;

	public static int ContinuousLoginCount;

	private static string LAST_LOGIN_DAY = "LastLoginDay";

	private static string TOTAL_LOGIN_COUNT = "TotalLoginCount";

	private static string TODAY_LOGIN_COUNT = "TodayLoginCount";

	private static string CONTINUOUS_LOGIN_COUNT = "ContinuousLoginCount";

	protected Dictionary<int, State> m_stageMap = new Dictionary<int, State>();

	protected float m_startAppTime;

	protected float m_playTime;

	public int HeightWhenWideMode = 1136;

	public int WidthWhenNotWideMode = 640;

	private bool backKeyPress;

	private int m_changeStateNextFrame = -1;

	private State mOldGameState;

	private List<ThreadBind> m_threadBinds = new List<ThreadBind>();

	public static BaseApplication BaseSingleton
	{
		get;
		private set;
	}

	public StateEnum CurStateEnum
	{
		get;
		set;
	}

	public int Height
	{
		get;
		set;
	}

	public int Width
	{
		get;
		set;
	}

	public float Factor3D
	{
		get;
		set;
	}

	public bool IsWideMode
	{
		get;
		set;
	}

	public State mCurGameState
	{
		get;
		private set;
	}

	public MonoBehaviour mCoroutineStarter
	{
		private get;
		set;
	}

	/// <summary>
	/// Only the first instance becomes BaseSingleton; building a second one throws. The editor runs
	/// with targetFrameRate 0 and other platforms at 50.
	/// </summary>
	public BaseApplication()
	{
		if (BaseSingleton == null)
		{
			BaseSingleton = this;
			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				UnityEngine.Application.targetFrameRate = 0;
			}
			else
			{
				UnityEngine.Application.targetFrameRate = 50;
			}
			UnityEngine.Screen.sleepTimeout = -2;
			return;
		}
		throw new Exception();
	}

	/// <summary>
	/// Seeds missing DB keys on first run, then compares today's day-of-year with the stored one.
	/// Example: last login on day 100, now day 102, gives a gap of 2, so the streak resets to 1
	/// with interrupt true, the total rises by one, and today's count becomes 1.
	/// </summary>
	public void RefreshAppLoginInfo()
	{
		if (!DB.HasKey(LAST_LOGIN_DAY))
		{
			DB.SetInt(LAST_LOGIN_DAY, GlobalVars.TimeNow.DayOfYear);
		}
		if (!DB.HasKey(TOTAL_LOGIN_COUNT))
		{
			DB.SetInt(TOTAL_LOGIN_COUNT, 1);
		}
		if (!DB.HasKey(TODAY_LOGIN_COUNT))
		{
			DB.SetInt(TODAY_LOGIN_COUNT, 0);
		}
		if (!DB.HasKey(CONTINUOUS_LOGIN_COUNT))
		{
			DB.SetInt(CONTINUOUS_LOGIN_COUNT, 1);
		}
		LastLoginDay = DB.GetInt(LAST_LOGIN_DAY);
		TotalLoginCount = DB.GetInt(TOTAL_LOGIN_COUNT);
		TodayLoginCount = DB.GetInt(TODAY_LOGIN_COUNT);
		ContinuousLoginCount = DB.GetInt(CONTINUOUS_LOGIN_COUNT);
		int dayOfYear = GlobalVars.TimeNow.DayOfYear;
		// Days since the last login, wrapped by the length of the previous year. Example: last
		// login on day 365 of a 365-day year and today is day 1 gives (1-365+365)%365 = 1, which
		// continues the streak.
		int daysInLastYear = DateTime.IsLeapYear(GlobalVars.TimeNow.Year - 1) ? 366 : 365;
		int daysSinceLastLogin = (dayOfYear - LastLoginDay + daysInLastYear) % daysInLastYear;
		TodayLoginCount++;
		if (daysSinceLastLogin == 1)
		{
			ContinuousLoginCount++;
			DB.SetInt(CONTINUOUS_LOGIN_COUNT, ContinuousLoginCount);
			OnContinuousLogin(interrupt: false);
		}
		else if (daysSinceLastLogin > 1)
		{
			ContinuousLoginCount = 1;
			DB.SetInt(CONTINUOUS_LOGIN_COUNT, ContinuousLoginCount);
			OnContinuousLogin(interrupt: true);
		}
		// A new day bumps the total and resets today's count to 1. A repeat login on the same day
		// only raises TodayLoginCount.
		if (daysSinceLastLogin != 0)
		{
			LastLoginDay = dayOfYear;
			DB.SetInt(LAST_LOGIN_DAY, LastLoginDay);
			TotalLoginCount++;
			DB.SetInt(TOTAL_LOGIN_COUNT, TotalLoginCount);
			TodayLoginCount = 1;
			OnLoginDayChange(daysSinceLastLogin);
		}
		DB.SetInt(TODAY_LOGIN_COUNT, TodayLoginCount);
		OnTodayLogin();
	}

	protected virtual void OnLoginDayChange(int sapceDays)
	{
	}

	protected virtual void OnTodayLogin()
	{
	}

	protected virtual void OnContinuousLogin(bool interrupt)
	{
	}

	/// <summary>
	/// Both NGUI roots get the same fixed height, so UI units match across screens. The Windows
	/// player is forced to 1280x768, which counts as wide.
	/// </summary>
	public virtual void CalcWH()
	{
		UIRoot gameAreaRoot = GameObject.Find("NGUIRootGameArea").GetComponent<UIRoot>();
		UIRoot uiRoot = GameObject.Find("NGUIRootUI").GetComponent<UIRoot>();
		int screenHeight;
		int screenWidth;
		if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			screenHeight = 768;
			screenWidth = 1280;
			UnityEngine.Screen.SetResolution(screenWidth, screenHeight, fullscreen: false);
		}
		else
		{
			screenHeight = UnityEngine.Screen.height;
			screenWidth = UnityEngine.Screen.width;
		}
		float aspectRatio = (float)screenWidth / (float)screenHeight;
		// A width-to-height ratio above 0.64 counts as wide. Example: 1536x2048 gives 0.75, so the
		// height is fixed at 1136 and Width = 1536/(2048/1136) ≈ 852. IsWideMode is only ever set
		// to true here.
		if (aspectRatio > 0.64)
		{
			IsWideMode = true;
		}
		if (IsWideMode)
		{
			float heightScale = (float)screenHeight / (float)HeightWhenWideMode;
			gameAreaRoot.manualHeight = HeightWhenWideMode;
			gameAreaRoot.maximumHeight = HeightWhenWideMode;
			gameAreaRoot.minimumHeight = HeightWhenWideMode;
			uiRoot.manualHeight = HeightWhenWideMode;
			uiRoot.maximumHeight = HeightWhenWideMode;
			uiRoot.minimumHeight = HeightWhenWideMode;
			Width = (int)((float)screenWidth / heightScale);
		}
		else
		{
			// Narrow screens are scaled by width. Example: 720x1440 gives a scale of 1.125, a root
			// height of 1280 and a Width of 640.
			float widthScale = (float)screenWidth / (float)WidthWhenNotWideMode;
			gameAreaRoot.manualHeight = (int)((float)screenHeight / widthScale);
			gameAreaRoot.maximumHeight = gameAreaRoot.manualHeight;
			gameAreaRoot.minimumHeight = gameAreaRoot.manualHeight;
			uiRoot.manualHeight = (int)((float)screenHeight / widthScale);
			uiRoot.maximumHeight = uiRoot.manualHeight;
			uiRoot.minimumHeight = uiRoot.manualHeight;
			Width = WidthWhenNotWideMode;
		}
		if (IsWideMode)
		{
			CameraEffectManager.FocusFOV = 21f;
			CameraEffectManager.BaseFOV = 23f;
		}
		else
		{
			CameraEffectManager.FocusFOV = 24f;
			CameraEffectManager.BaseFOV = 28f;
		}
		Height = uiRoot.manualHeight;
		// Ratio of the wide-mode height to the real UI height. Example: a height of 1280 gives
		// 1136/1280 ≈ 0.89, and wide mode gives 1.
		Factor3D = (float)HeightWhenWideMode / (float)Height;
		Debug.Log("Width = " + Width + "Height = " + Height + "Factor = " + Factor3D);
	}

	public virtual void OnApplicationQuit()
	{
		DB.SetFloat("PlayTime", GetPlayTime());
	}

	/// <summary>
	/// Play time stored from earlier sessions plus the seconds since the session clock last
	/// restarted, cut to whole seconds.
	/// </summary>
	public float GetPlayTime()
	{
		float sessionSeconds = Time.realtimeSinceStartup - m_startAppTime;
		return (int)(m_playTime + sessionSeconds);
	}

	public float GetSinglePlayTime()
	{
		Debug.Log(Time.realtimeSinceStartup - m_startAppTime + "秒!");
		return (int)(Time.realtimeSinceStartup - m_startAppTime);
	}

	/// <summary>
	/// Pausing saves the running total. Resuming reloads it and restarts the session clock, so time
	/// spent paused is not counted.
	/// </summary>
	public virtual void OnApplicationPause(bool bPause)
	{
		Debug.Log("App Paused = " + bPause);
		if (bPause)
		{
			DB.SetFloat("PlayTime", GetPlayTime());
		}
		else
		{
			m_playTime = DB.GetFloat("PlayTime");
			m_startAppTime = Time.realtimeSinceStartup;
		}
	}

	public void StartCoroutine(IEnumerator coroutine)
	{
		if (mCoroutineStarter == null)
		{
			Debug.LogError("Can't start coroutine because mCoroutineStarter undefine");
			return;
		}
		mCoroutineStarter.StartCoroutine(coroutine);
	}

	public void StopCoroutine(IEnumerator coroutine)
	{
		mCoroutineStarter.StopCoroutine(coroutine);
	}

	/// <summary>
	/// With async enabled, the job runs on a background thread, and Update calls threadEndCb on the
	/// main thread once the thread is no longer alive. Otherwise both actions run at once, in
	/// order, on the caller's thread.
	/// </summary>
	public void RunAsync(Action threadProc, Action threadEndCb)
	{
		if (GameEnviroment.Instance.EnableAsyncOperation)
		{
			ThreadBind threadBind = default(ThreadBind);
			threadBind.threadProc = threadProc;
			threadBind.callback = threadEndCb;
			threadBind.thread = new System.Threading.Thread(threadBind.Proc);
			threadBind.thread.IsBackground = true;
			lock (m_threadBinds)
			{
				m_threadBinds.Add(threadBind);
			}
			threadBind.thread.Start();
		}
		else
		{
			if (threadProc != null)
			{
				threadProc();
			}
			if (threadEndCb != null)
			{
				threadEndCb();
			}
		}
	}

	/// <summary>
	/// Queues the callback with isEnd set and no thread, so the next Update runs it without
	/// touching thread.
	/// </summary>
	public void RunInMainThread(Action threadEndCb)
	{
		if (GameEnviroment.Instance.EnableAsyncOperation)
		{
			ThreadBind threadBind = default(ThreadBind);
			threadBind.callback = threadEndCb;
			threadBind.isEnd = true;
			lock (m_threadBinds)
			{
				m_threadBinds.Add(threadBind);
			}
		}
		else if (threadEndCb != null)
		{
			threadEndCb();
		}
	}

	public virtual void Init()
	{
	}

	public void OnGUI()
	{
		if (mCurGameState != null)
		{
			mCurGameState.OnGUI();
		}
		if (Event.current.type == EventType.Repaint)
		{
			UIWindowManager.Singleton.OnGUI();
		}
		DoOnGUI();
	}

	protected virtual void DoOnGUI()
	{
	}

	public void FixedUpdate()
	{
		if (mCurGameState != null)
		{
			mCurGameState.FixedUpdate();
		}
		DoFixedUpdate();
	}

	public void ChangeStateNextFrame(int changeToState)
	{
		m_changeStateNextFrame = changeToState;
	}

	/// <summary>
	/// The previous state is not torn down here. Update calls DeInitState on it next frame and then
	/// frees unused assets.
	/// </summary>
	public void ChangeState(int changeToState)
	{
		State newState = CreateState(changeToState);
		if (mCurGameState != null && mCurGameState != newState)
		{
			mOldGameState = mCurGameState;
		}
		mCurGameState = newState;
		mCurGameState.InitState();
	}

	/// <summary>
	/// CurStateEnum is updated even when a cached state is returned. OnCreate runs only the first
	/// time an id is built. DoCreateState must return a state, because a null result makes OnCreate
	/// throw.
	/// </summary>
	protected State CreateState(int statEnum)
	{
		CurStateEnum = (StateEnum)statEnum;
		if (m_stageMap.TryGetValue(statEnum, out State state))
		{
			return state;
		}
		state = DoCreateState(statEnum);
		state.OnCreate();
		m_stageMap.Add(statEnum, state);
		return state;
	}

	protected virtual State DoCreateState(int statEnum)
	{
		return null;
	}

	protected virtual void DoUpdate()
	{
		// -1 means no switch is pending. The switch runs before the timers advance, and the new
		// state's own Update first runs next frame.
		if (m_changeStateNextFrame > -1)
		{
			ChangeState(m_changeStateNextFrame);
			m_changeStateNextFrame = -1;
		}
		Timer.s_currentGameTime += Time.deltaTime;
		Timer.s_deltaGameTime = Time.deltaTime;
		Timer.s_currentTime += Time.deltaTime;
		Timer.s_deltaTime = Time.deltaTime;
		Timer.Update();
		if (CameraEffectManager.Singleton != null)
		{
			CameraEffectManager.Singleton.Update();
		}
		if (FlyEffectManager.Singleton != null)
		{
			FlyEffectManager.Singleton.Update();
		}
		if (EffectAnimationManager.Singleton != null)
		{
			EffectAnimationManager.Singleton.Update();
		}
	}

	public float SnapX(float x)
	{
		return x;
	}

	public float SnapY(float y)
	{
		return y;
	}

	protected virtual void DoFixedUpdate()
	{
		if (FlyEffectManager.Singleton != null)
		{
			FlyEffectManager.Singleton.FixedUpdate();
		}
		ResourceManager.Singleton.Update();
		if (PaymentManager.GetInstance() != null)
		{
			PaymentManager.GetInstance().Update();
		}
		WindowHelper.Update();
		GameObjectPool.Instance.PoolUpdate();
	}

	public void Update()
	{
		// Any exception ends the rest of this frame's steps and is only logged, so later frames
		// still run.
		try
		{
			// Tearing down here lets the state replaced during the last frame finish that frame
			// before DeInitState.
			if (mOldGameState != null)
			{
				mOldGameState.DeInitState();
				mOldGameState = null;
				Resources.UnloadUnusedAssets();
				GC.Collect();
			}
			if (mCurGameState != null)
			{
				mCurGameState.Update();
			}
			DoUpdate();
			if (UIWindowManager.Singleton != null)
			{
				UIWindowManager.Singleton.Update();
			}
			if (UIDrawer.Singleton != null)
			{
				UIDrawer.Singleton.Update();
			}
			// OnBackKey fires once per press, on release, and only if the press was seen first.
			if (!backKeyPress && Input.GetKeyDown(KeyCode.Escape))
			{
				backKeyPress = true;
			}
			if (backKeyPress && Input.GetKeyUp(KeyCode.Escape))
			{
				if (mCurGameState != null)
				{
					mCurGameState.OnBackKey();
				}
				backKeyPress = false;
			}
			lock (m_threadBinds)
			{
			if (m_threadBinds.Count <= 0)
			{
				return;
			}
			// Walks backwards so that RemoveAt does not skip entries. Finished callbacks therefore
			// run newest first.
			for (int i = m_threadBinds.Count - 1; i >= 0; i--)
			{
				if (m_threadBinds[i].isEnd || !m_threadBinds[i].thread.IsAlive)
				{
					Action callback = m_threadBinds[i].callback;
					m_threadBinds.RemoveAt(i);
					if (callback != null)
					{
						callback();
					}
				}
			}
			}
		}
		catch (Exception exception)
		{
			Debug.LogError(exception);
		}
	}
}
