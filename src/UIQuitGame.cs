/*
 * Shows the in-level quit popup. OnShow picks the normal or festival layout from FestivalManager's
 * mode and fills the level text and warning label. In normal mode the heart animation starts only
 * after the show effect ends. Both quit paths call GameState.QuitGame, then wait 1.3 seconds
 * before opening the retry popup or the festival map. Hiding the window, whichever button closed
 * it, restores the main HUD and resumes game logic.
 */
using System;
using UnityEngine;

public class UIQuitGame : UIWindow
{
	private Transform normalBoard;

	private Transform halloweenBoard;

	private Transform christmasBoard;

	private UILabel labelDes;

	private UIButton buttonHalloween;

	private UIButton buttonChristmas;

	private UISprite m_titleImg;

	private Transform m_riddleUI;

	private void OnQuitClick()
	{
		AudioController.Play("Button");
		// A quit is counted only if at least one step was used in normal mode, so riddle quits and
		// quits before any move leave QuitCount unchanged.
		int useStep = GameLogic.Singleton.RuntimeStatistics.useStep;
		if (useStep > 0 && GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
		{
			LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount++;
		}
		GameState.Instance.QuitGame();
		// ShowRetry is not called here; Timer runs it 1.3 seconds after QuitGame.
		Timer.AddDelayFunc(1.3f, ShowRetry);
	}

	private void ShowRetry()
	{
		GameState.Instance.PopUpRetryUI(true);
	}

	private void OnGoBackClick()
	{
		GameState.Instance.ClosePopUpWindow(true, false);
	}

	/// <summary>
	/// Callback for the heart tween started in OnShowEffectPlayOver. ShowNormal hides the icon, so
	/// it reappears only when the animation finishes.
	/// </summary>
	private void OnHeartAnimOver()
	{
		GetChildComponent<Transform>("HeartIcon").gameObject.SetActive(true);
	}

	/// <summary>
	/// Shared by both festival quit buttons. It reports a level failure to FestivalManager and
	/// never changes QuitCount.
	/// </summary>
	private void OnClickQuit()
	{
		GameState.Instance.QuitGame();
		FestivalManager.Instance.LevelFail();
		Timer.AddDelayFunc(1.3f, ShowFestivalMap);
	}

	private void ShowFestivalMap()
	{
		FestivalManager.Instance.ShowFestivalMap();
	}

    public UIQuitGame()
        : base()
    {
    }

	public override void OnCreate()
	{
        base.OnCreate();
		m_titleImg = GetChildComponent<UISprite>("Title");
		AddChildComponentMouseClick("QuitBtn", OnQuitClick);
		AddChildComponentMouseClick("GoBackBtn", OnGoBackClick);
		normalBoard = GetChildComponent<Transform>("NormalBoard");
		halloweenBoard = GetChildComponent<Transform>("HalloweenBoard");
		christmasBoard = GetChildComponent<Transform>("ChristmasBoard");
		labelDes = GetChildComponent<UILabel>("LabelDes");
		buttonHalloween = GetChildComponent<UIButton>("HalloweenQuitBtn");
		AddChildComponentMouseClick("HalloweenQuitBtn", OnClickQuit);
		buttonChristmas = GetChildComponent<UIButton>("ChristmasQuitBtn");
		AddChildComponentMouseClick("ChristmasQuitBtn", OnClickQuit);
	}

	public override void OnHide()
	{
		base.OnHide();
		// OnHide runs for every hide, including Go Back, so gameplay always resumes here.
		HudManager.Instance.JustShowMainMenu();
		GameLogic.Singleton.ResumeGame(true);
	}

	public override void OnShowEffectPlayOver()
	{
		base.OnShowEffectPlayOver();
		if (!FestivalManager.Instance.isFestivalMode)
		{
			FlyEffectManager.Singleton.AddTweenerImgAnim(EffectSprite.UISingleSpriteOnUI, "HeartFull", "HeartShake", GetChildComponent<Transform>("HeartIcon"), 0f, OnHeartAnimOver);
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		if (FestivalManager.Instance.isFestivalMode)
		{
			ShowFestival();
		}
		else
		{
			ShowNormal();
		}
	}

	/// <summary>
	/// The riddle prefab is created on first use and placed under BackBoard with zero position and
	/// unit scale. Later calls only toggle it, and hiding it before it exists does nothing.
	/// </summary>
	private void SetRiddleVisible(bool b)
	{
		if (b)
		{
			if (m_riddleUI == null)
			{
				GameObject val = UnityEngine.Object.Instantiate(Resources.Load("UIPerfab/UIQuitGameRiddle")) as GameObject;
				m_riddleUI = val.transform;
				m_riddleUI.parent = mUIObject.transform.Find("BackBoard");
				m_riddleUI.localPosition = Vector3.zero;
				m_riddleUI.localScale = Vector3.one;
			}
			m_riddleUI.gameObject.SetActive(true);
		}
		else if (m_riddleUI != null)
		{
			m_riddleUI.gameObject.SetActive(false);
		}
	}

	public void ShowNormal()
	{
		UIToolkits.SetActive(normalBoard, true);
		UIToolkits.SetActive(halloweenBoard, false);
		UIToolkits.SetActive(christmasBoard, false);
		if (labelDes != null)
		{
			labelDes.text = "现在退出会扣除一个体力，确定要退出吗？";
		}
		UILabel childComponent = GetChildComponent<UILabel>("LevelBoardText");
		GetChildComponent<Transform>("HeartIcon").gameObject.SetActive(false);
		if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
		{
			childComponent.text = "谜题" + RiddleManager.Singleton.CurSubLevel;
			SetRiddleVisible(true);
		}
		else
		{
			// Simplified Chinese shows the stage number through StringHelper.GetChineseNumber.
			// Other languages use plain digits, so stage 12 shows as "第 12 关".
			if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
			{
				childComponent.text = "第 " + StringHelper.GetChineseNumber(GlobalVars.CurStageNum) + " 关";
			}
			else
			{
				childComponent.text = "第 " + GlobalVars.CurStageNum + " 关";
			}
			SetRiddleVisible(false);
		}
		if (GameEnviroment.Instance.CurSkin != SkinName.DessertCrush)
		{
			m_titleImg.MakePixelPerfect();
		}
	}

	public void ShowFestival()
	{
		UIToolkits.SetActive(normalBoard, false);
		// For a festival type other than Halloween or Christmas, only the normal board is hidden,
		// and the festival boards and label keep their previous state.
		if (FestivalManager.Instance.CurrentType == FestivalType.Halloween)
		{
			UIToolkits.SetActive(halloweenBoard, true);
			UIToolkits.SetActive(christmasBoard, false);
			labelDes.text = "现在退出会导致挑战进度重置并从第一关重新开始挑战，确定要退出吗？";
		}
		else if (FestivalManager.Instance.CurrentType == FestivalType.Christmas)
		{
			UIToolkits.SetActive(halloweenBoard, false);
			UIToolkits.SetActive(christmasBoard, true);
			// Energy above 1 gets the warning about losing one candy. At 1 or below, the warning
			// is about a two-hour wait and a restart from the first level.
			if (FestivalManager.Instance.GetActivityEnergy() > 1)
			{
				labelDes.text = "如果现在退出将损失一颗圣诞糖果，确定退出吗？";
			}
			else
			{
				labelDes.text = "如果现在退出需要等待2小时并且将从第一关开始重来，确定退出吗？";
			}
		}
	}
}
