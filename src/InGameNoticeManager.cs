/*
 * Queues in-game pop-ups from achievements, mission, notice and collect requests and shows them
 * one at a time through a single notice window. The Add methods only record a request; each Update
 * call shows at most one, preferring achievements (only on the map flow), then mission, notice and
 * collect, and a delayed hide frees the window for the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InGameNoticeManager
{

	public static InGameNoticeManager Instance;

	//当前需要显示的弹出框
	UIInGameNotice m_inGameNoticeUI = null;

	bool m_needPopMission = false;
	bool m_needPopNotice = false;
	bool m_needPopCollect = false;

	//需要弹出的提示
	string m_popNoticeString;
	float m_noticeDisplayTime;

	//已经完成待播放的成就列表
	Queue<ArchivementData> m_finishedArchivement = new Queue<ArchivementData>();

	/// <summary>
	/// Only the first instance becomes Instance; later ones keep working but are not reachable
	/// through it.
	/// </summary>
	public InGameNoticeManager()
	{
		if(Instance == null)
		{
			Instance = this;
		}	
	}

	public void Update()
	{
		// While the window stays visible, until its delayed hide runs, every pending request
		// waits.
		if(m_inGameNoticeUI != null && m_inGameNoticeUI.Visible)
		{
			return;
		}

		if(m_finishedArchivement.Count > 0 && GlobalVars.CurAppFlow == TAppFlow.Map)
		{
			if(m_inGameNoticeUI == null)
			{
				m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
			}
			ArchivementData finishedData = m_finishedArchivement.Dequeue();
			// An achievement in any other state is still dequeued, so it is dropped without being
			// shown.
			if(finishedData.state == ArchivementState.CanGetReward)
			{
				m_inGameNoticeUI.PopArchivement(finishedData);

				//显示1.5秒
				Timer.AddDelayFunc(1.5f, () =>
				{
					m_inGameNoticeUI.HideWindow(true);
				});	
			}

		}
		else if(m_needPopMission)
		{
			if(m_inGameNoticeUI == null)
			{
				m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
			}
			m_inGameNoticeUI.PopMission();

			//显示3秒
			Timer.AddDelayFunc(3f, () =>
			{
				m_inGameNoticeUI.HideWindow(true);
			});	
			m_needPopMission = false;
		}
		else if(m_needPopNotice)
		{
			if(m_inGameNoticeUI == null)
			{
				m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
			}
			// The plain notice is used whenever a pop-up window is open or the flow is neither the
			// map nor the riddle screen.
			if(BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() != null||(GlobalVars.CurAppFlow != TAppFlow.Map && GlobalVars.CurAppFlow != TAppFlow.RiddleScreen))
			{
				m_inGameNoticeUI.PopNotice(m_popNoticeString);
			}
			else
			{
				m_inGameNoticeUI.PopNoticeInMap(m_popNoticeString);
			}

			Timer.AddDelayFunc(m_noticeDisplayTime, () =>
			{
				m_inGameNoticeUI.HideWindow(true);
			});	
			m_needPopNotice = false;
		}
		else if(m_needPopCollect)
		{
			if(m_inGameNoticeUI == null)
			{
				m_inGameNoticeUI = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
			}
			m_inGameNoticeUI.PopCollectBoard();

			//显示3秒
			Timer.AddDelayFunc(3f, () =>
			{
				m_inGameNoticeUI.HideWindow(true);
			});	
			m_needPopCollect = false;
		}
	}

	public void AddAchivement(ArchivementData data)
	{
		m_finishedArchivement.Enqueue(data);
	}

	public void AddMission()
	{
		m_needPopMission = true;
	}

	/// <summary>
	/// A second call before Update runs overwrites the pending text and time, so only the last
	/// notice is shown.
	/// </summary>
	public void AddNotice(string str,float displayTime = 1.5f)
	{
		m_noticeDisplayTime = displayTime;
		m_needPopNotice = true;
		m_popNoticeString = str;
	}

	public void AddCollect()
	{
		m_needPopCollect = true;
	}

}
