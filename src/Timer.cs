/*
 * The game's clock. Static part: the game and system time that BaseApplication advances each
 * frame, delayed functions that Update runs once when their time has come (or their condition
 * holds), and tickers that log how long a piece of loading took. An instance is a stopwatch on the
 * game clock (GameLogic times a block move with one).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Timer
{
	public enum StateType
	{
		ENOTSTART,
		EPROCESS,
		EPAUSE,
		ESTOP,
	}

	private class DelayFunc
	{
		public float time;

		public Func<bool> condition;

		public Action func;
	}

	public static float s_currentTime;

	public static float s_deltaTime;

	public static float s_currentGameTime;

	public static float s_deltaGameTime;

	private static List<DelayFunc> s_delayFuncs = new List<DelayFunc>();

	private static Dictionary<int, System.Diagnostics.Stopwatch> s_tickers = new Dictionary<int, System.Diagnostics.Stopwatch>();

	private StateType m_state = StateType.ENOTSTART;

	private float m_startTime;

	/// <summary>
	/// Runs func once, in the first Update at least delay seconds of game time from now.
	/// </summary>
	public static void AddDelayFunc(float delay, Action func)
	{
		s_delayFuncs.Add(new DelayFunc { time = s_currentGameTime + delay, func = func });
	}

	/// <summary>
	/// Runs func once, in the first Update in which condition returns true.
	/// </summary>
	public static void AddDelayFunc(Func<bool> condition, Action func)
	{
		s_delayFuncs.Add(new DelayFunc { condition = condition, func = func });
	}

	/// <summary>
	/// Takes the due functions out of the list first, earliest time first, and then runs them, so a
	/// function added by one of them waits at least for the next Update. One that throws is logged
	/// and does not stop the others.
	/// </summary>
	public static void Update()
	{
		List<DelayFunc> due = new List<DelayFunc>();
		for (int i = 0; i < s_delayFuncs.Count; i++)
		{
			DelayFunc delayFunc = s_delayFuncs[i];
			if (delayFunc.condition != null ? delayFunc.condition() : delayFunc.time <= s_currentGameTime)
			{
				due.Add(delayFunc);
			}
		}
		if (due.Count == 0)
		{
			return;
		}
		s_delayFuncs.RemoveAll(due.Contains);
		foreach (DelayFunc delayFunc in due.OrderBy(p => p.time))
		{
			try
			{
				delayFunc.func();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
	}

	public static float GetSysTimeSinceStartUp()
	{
		return Time.realtimeSinceStartup;
	}

	public static float GetGameTimeSinceStartUp()
	{
		return s_currentGameTime;
	}

	public static long millisecondNow()
	{
		return (long)(Time.realtimeSinceStartup * 1000f);
	}

	public static void StartTicker(int id)
	{
		s_tickers[id] = System.Diagnostics.Stopwatch.StartNew();
	}

	public static void LogTick(int id, string msg)
	{
		System.Diagnostics.Stopwatch ticker;
		if (s_tickers.TryGetValue(id, out ticker))
		{
			Debug.Log("[Tick " + id + "] " + msg + ": " + ticker.ElapsedMilliseconds + " ms");
		}
	}

	public void Play()
	{
		m_startTime = s_currentGameTime;
		m_state = StateType.EPROCESS;
	}

	public void Stop()
	{
		m_state = StateType.ESTOP;
	}

	public StateType GetState()
	{
		return m_state;
	}

	/// <summary>
	/// Milliseconds of game time since Play.
	/// </summary>
	public float GetTime()
	{
		return (s_currentGameTime - m_startTime) * 1000f;
	}
}
