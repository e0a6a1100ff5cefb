/*
 * Popup whose OK button closes the popup through LoginState and opens a riddle stage. The stage
 * chosen is the riddle whose unlock stage equals the user's finished stage count. The other
 * lifecycle overrides only call the base window, and SetRewards just stores the list it is given.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIUnlockRiddle : UIWindow
{
	private UILabel m_msgLabel;
	private List<GameRewards.RewardValue> m_rewards;
	private UIButton m_okBtn;
	private UILabel m_titleLabel;
	private UISprite m_background;

	public UIUnlockRiddle() : base()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		m_background = GetChildComponent<UISprite>("Background");
		m_msgLabel = GetChildComponent<UILabel>("MessageLabel");
		m_okBtn = GetChildComponent<UIButton>("OKBtn");
		m_titleLabel = GetChildComponent<UILabel>("TitleLabel");
		AddChildComponentMouseClick("OKBtn", OnOk);
	}

	public void SetRewards(List<GameRewards.RewardValue> rewards)
	{
		m_rewards = rewards;
	}

	public override void OnShow()
	{
		base.OnShow();
	}

	public override void OnHide()
	{
		base.OnHide();
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
	}

	private void OnOk()
	{
		LoginState.Instance.ClosePopUpWindow(true, false);
		// FindIndex returns the first matching riddle (0-based); OnRiddleStageClick takes its 1-based
		// level.
		int index = RiddleManager.m_datas.FindIndex((RiddleData p) => { return p.unlockStage == LocalUser.Current.FinishedStageCount; });
		RiddleManager.Singleton.OnRiddleStageClick(index + 1);
	}
}
