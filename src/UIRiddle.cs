/*
 * Runs the riddle treasure screen for the current stage. It shows three sub-level buttons, the
 * stars earned on each, the overall star progress, and a treasure box whose board (open, opening
 * countdown, collect reward) follows the level state read from RiddleManager. OnCreate caches the
 * child widgets and registers OnPassCurrentLevel with RiddleManager. OnShow and the button
 * handlers call Refresh, which rebuilds the view from RiddleManager and LocalUser. Two fields
 * carry information between refreshes: m_passedLevel holds the sub-level just passed, and m_state
 * holds the state seen last time, so that a change into CAN_OPEN plays the box and button tweens
 * once. The UIRiddleBottom window is shown, hidden, dimmed and star-refreshed alongside this one.
 */
using UnityEngine;
using System;
using static BaseApplication;

/// <summary>
/// Used to manage current window
/// </summary>
public class UIRiddle : UIWindow
{     
    #region  Variables
    
    private UIButton m_openBoxBtn;
    /// <summary>
    /// The stage buttons, passed buttons, star sprites, saved scales and tweens all share index
    /// 0..2, which is the sub-level number minus one. OnCreate fills them from children named with
    /// the 1-based number.
    /// </summary>
    private UIButton[] m_stageBtn = new UIButton[3];
    private UIButton[] m_passedStages = new UIButton[3];
    private UISprite m_progressImg, m_boxTopBg, m_boxBottomBg, m_timeImg, m_boxEmptyImg;
    private UILabel m_progressTxt, m_titleTxt, m_hintTxt;
    private UISprite[] m_passedStars = new UISprite[3];
    private TimeNumber m_openBoxTimeTxt;
    private Transform m_openBoard, m_openingBoard, m_getBoard, m_stageButtonsTrans
        , m_passedStagesTrans, m_boxLight;
    private Transform m_ftuePointer, m_obtainItem, m_countDownEffect;
    /// <summary>
    /// True only while the box is OPENING. OnUpdate then pushes the remaining countdown to the
    /// timer label every frame.
    /// </summary>
    private bool m_isUpdateTime;
    private UIRiddleBottom m_uiBottom;
    /// <summary>
    /// Holds the state from the previous Refresh or RefreshFirstIn. Refresh compares it with the
    /// new state to detect the move into CAN_OPEN.
    /// </summary>
    private RiddleManager.LevelState m_state;
    /// <summary>
    /// Holds the star sprites' local scales captured in OnCreate, so Refresh can restore them after
    /// MakePixelPerfect resizes the sprites.
    /// </summary>
    private Vector3[] m_passedStarsScale = new Vector3[3];
    
    private TweenPosition[] m_tpBtns = new TweenPosition[3];
    private TweenScale[] m_tsBtns = new TweenScale[3];
    private TweenPosition m_openBoxAnim;
    private TweenPosition m_openBoxBtnAnim;
    private TweenPosition m_reduceTimeBtnAnim;
    /// <summary>
    /// Holds the 1-based sub-level reported through OnPassCurrentLevel, or -1 when no pass
    /// animation is pending. It is reset to -1 on hide and when the stage tween finishes.
    /// </summary>
    private int m_passedLevel = -1;

    #endregion

    #region  Public Functions

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Top;
    }

    #endregion

    #region  Protected Functions

    /// <summary>
    /// Called by Unity engine when this window is created.
    /// </summary>
    public override void OnCreate()
    {
        base.OnCreate();

        // Scales the window up when the screen is taller than the 1136 reference height; for
        // example, a height of 1704 gives ratio 1.5. Shorter screens keep scale 1.
        float ratio = BaseSingleton.Height / 1136f;
        if (ratio > 1.0f)
        {
            mUIObject.transform.localScale = new Vector3(ratio, ratio, 1.0f);
        }
        for (int i = 0; i < m_stageBtn.Length; ++i)
        {
            m_stageBtn[i] = GetChildComponent<UIButton>("Stage" + (i + 1) + "Btn");
            // Every stage button starts disabled; Refresh enables only the one matching the
            // player's progress.
            m_stageBtn[i].isEnabled = false;
            // Copies the loop variable so each click delegate captures its own index instead of
            // the final value of i.
            int index = i;
            m_stageBtn[i].gameObject.AddChildComponentMouseClick(delegate()
            {
                OnStageBtn(index);
            });
            m_passedStages[i] = GetChildComponent<UIButton>("Passed" + (i + 1));
            m_passedStars[i] = GetChildComponent<UISprite>("PassedStar" + (i + 1));
            m_passedStarsScale[i] = m_passedStars[i].transform.localScale;
            // The passed button opens the same sub-level as the active button at that index.
            m_passedStages[i].gameObject.AddChildComponentMouseClick(delegate()
            {
                OnStageBtn(index);
            });
            // The position and scale tweens sit on the same "StageNTrans" object and are played
            // together by StartStageAnim.
            m_tpBtns[i] = GetChildComponent<TweenPosition>("Stage" + (i + 1) + "Trans");
            m_tsBtns[i] = GetChildComponent<TweenScale>("Stage" + (i + 1) + "Trans");
        }
        m_openBoxBtn = GetChildComponent<UIButton>("OpenBoxBtn");
        m_progressImg = GetChildComponent<UISprite>("Progress");
        m_progressTxt = GetChildComponent<UILabel>("ProgressTxt");
        m_hintTxt = GetChildComponent<UILabel>("Hint");
        m_titleTxt = GetChildComponent<UILabel>("HeadTitle");
        m_openBoxTimeTxt = GetChildComponent<TimeNumber>("OpenBoxTimeTxt");
        m_boxLight = GetChildComponent<Transform>("BoxLight");
        m_openBoard = GetChildComponent<Transform>("OpenBoard");
        m_getBoard = GetChildComponent<Transform>("GetBoard");
        m_openingBoard = GetChildComponent<Transform>("OpeningBoard");
        m_boxTopBg = GetChildComponent<UISprite>("BoxTopBg");
        m_boxBottomBg = GetChildComponent<UISprite>("BoxBottomBg");
        m_stageButtonsTrans = GetChildComponent<Transform>("StageButtons");
        m_passedStagesTrans = GetChildComponent<Transform>("PassedStages");
        m_timeImg = GetChildComponent<UISprite>("ProgressTime");
        m_boxEmptyImg = GetChildComponent<UISprite>("BoxEmptyImg");
        m_ftuePointer = GetChildComponent<Transform>("FTUEPointer");
        m_obtainItem = GetChildComponent<Transform>("ObtainItem");
        m_openBoxAnim = GetChildComponent<TweenPosition>("OpenBoxAnim");
        m_openBoxBtnAnim = GetChildComponent<TweenPosition>("OpenBoxBtn");
        m_reduceTimeBtnAnim = GetChildComponent<TweenPosition>("ReduceTimeBtn");
        m_countDownEffect = GetChildComponent<Transform>("CountDownEffect");

        AddChildComponentMouseClick("CloseBtn", OnClose);
        AddChildComponentMouseClick("OpenBoxBtn", OnOpenBox);
        AddChildComponentMouseClick("GetRewardBtn", OnGetReward);
        AddChildComponentMouseClick("ReduceTimeBtn", OnReduceTime);

        m_uiBottom = UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>();
        // The callback only records the sub-level; the animation starts on the next Refresh.
        RiddleManager.Singleton.OnPassCurrentLevel = OnPassCurrentLevel;
    }

    /// <summary>
    /// Called by Unity engine upon this window is show on the screen.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        // A fresh entry, with no pass pending, snaps the box and button tweens to their end or
        // start positions so they are not replayed. Returning after a pass skips this so Refresh
        // can animate.
        if (m_passedLevel == -1)
        {
            RefreshFirstIn();
        }
        m_obtainItem.gameObject.SetActive(false);
        m_countDownEffect.gameObject.SetActive(false);
        // Rewinds and stops all stage tweens so a stage animation cut off by an earlier hide does
        // not resume.
        for (int i = 0; i < 3; ++i)
        {
            m_tpBtns[i].ResetToBeginning();
            m_tsBtns[i].ResetToBeginning();
            m_tpBtns[i].enabled = false;
            m_tsBtns[i].enabled = false;
        }
        GlobalVars.CurAppFlow = TAppFlow.RiddleScreen;
        if (MapController.Instance != null)
        {
           MapController.Instance.OpenFog(false);
        }
        m_uiBottom.ShowWindow();
        if (HudManager.Instance != null)
        {
            HudManager.Instance.HideAllItem();
        }
        // Refresh runs after the bottom window is shown because it calls m_uiBottom.RefreshStar.
        Refresh();
        m_uiBottom.ShowDark(false);
    }

    /// <summary>
    /// Called by Unity engine upon this window is hide from the screen.
    /// </summary>
    public override void OnHide()
    {
        base.OnHide();
        m_uiBottom.HideWindow();
        // Clearing the pending pass makes the next OnShow treat the screen as a fresh entry.
        m_passedLevel = -1;
        GlobalVars.CurAppFlow = TAppFlow.Map;
        MapController.Instance.Show();
        HudManager.Instance.ShowMapItems();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (m_isUpdateTime)
        {
            int timeLeft = RiddleManager.Singleton.GetCountDownLeftTime();
            m_openBoxTimeTxt.SetSecond(timeLeft);
        }
    }

    

    #endregion

    #region Private Functions

    private void OnClose()
    {
        HideWindow();
    }
    
    private void OnStageBtn(int index)
    {
        // RiddleManager numbers sub-levels from 1, so button index 0 enters sub-level 1.
        RiddleManager.Singleton.EnterSubLevel(index + 1);
        if (RiddleManager.Singleton.IsTestMode())
        {
            int stage = RiddleManager.Singleton.CurStageNum;
            // In test mode the sub-level is passed at once, with no popup. The stored star slot is
            // (stage - 1) * 3 + index; for example, stage 2 and button 1 give slot 4.
            // PassCurrentSubLevel receives that slot's stars plus 10, and 99999.
            int pIndex = (stage - 1) * 3 + index;
            RiddleManager.Singleton.PassCurrentSubLevel(LocalUser.Current.RiddleStars[pIndex] + 10, 99999);
            Refresh();
        }
        else
        {
            // Dims the bottom window behind the popup; the static Back method clears the dimming
            // again.
            m_uiBottom.ShowDark(true);
            // With zero hearts the out-of-hearts popup opens instead of the stage info, with
            // ClickedStageNumber set to -1.
            if (HeartManager.HeartCount == 0)
            {
                UINoMoreHearts.ClickedStageNumber = -1;
                BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            }
            else
            {
                UIStageInfo window = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
                LoginState.Instance.PopUpWindow(window);
            }
        }
    }

    private void OnOpenBox()
    {
        // Refresh and the box effect run only when RiddleManager accepts the open request.
        if (RiddleManager.Singleton.OpenCurrentBox())
        {
            Refresh();
            OpenBoxEffect();
        }
    }

    private void OnGetReward()
    {
        // A new reward window is created on every click and filled with the next box's rewards.
        UIUnlockItem item = UIWindowManager.Singleton.CreateWindow<UIUnlockItem>();
        item.SetRewards(RiddleManager.Singleton.GetNextBoxRewards());
        LoginState.Instance.PopUpSubWindow(item);
    }

    private void OnReduceTime()
    {
        m_uiBottom.ShowDark(true);
        UIRiddleReduceTime window = UIWindowManager.Singleton.GetUIWindow<UIRiddleReduceTime>();
        LoginState.Instance.PopUpSubWindow(window);
    }

    private void RefreshFirstIn()
    {
        int stage = RiddleManager.Singleton.CurStageNum;
        m_state = RiddleManager.Singleton.GetLevelState(stage);
        // If the box can already be opened or is opening, the tweens are placed at their end
        // positions. Otherwise they go to their start positions, so a later move into CAN_OPEN can
        // play them. Setting m_state here keeps the first Refresh from seeing a state change.
        if (m_state == RiddleManager.LevelState.CAN_OPEN || m_state == RiddleManager.LevelState.OPENING)
        {
            SetButtonAnimState(true);
        }
        else
        {
            SetButtonAnimState(false);
        }
    }

    private void SetButtonAnimState(bool isEnd)
    {
        // Disables and rewinds all three tweens before placing them by hand, so no running tween
        // overwrites the position set below.
        m_openBoxAnim.enabled = false;
        m_openBoxBtnAnim.enabled = false;
        m_reduceTimeBtnAnim.enabled = false;
        m_openBoxAnim.ResetToBeginning();
        m_openBoxBtnAnim.ResetToBeginning();
        m_reduceTimeBtnAnim.ResetToBeginning();
        if (isEnd)
        {
            m_openBoxAnim.transform.localPosition = m_openBoxAnim.to;
            m_openBoxBtnAnim.transform.localPosition = m_openBoxBtnAnim.to;
            m_reduceTimeBtnAnim.transform.localPosition = m_reduceTimeBtnAnim.to;
        }
        else
        {
            m_openBoxAnim.transform.localPosition = m_openBoxAnim.from;
            m_openBoxBtnAnim.transform.localPosition = m_openBoxBtnAnim.from;
            m_reduceTimeBtnAnim.transform.localPosition = m_reduceTimeBtnAnim.from;
        }
    }
    public void RefreshButtonState()
    {
        // The stage's RiddleProgress value is the 0-based index of the current playable sub-level.
        // Values outside 0..2, such as 3 once all are passed, show no pointer. Passing false shows
        // the pointer even while UIFTUE is visible.
        int progress = LocalUser.Current.RiddleProgress[RiddleManager.Singleton.CurStageNum - 1];
        if (progress >= 0 && progress < m_stageBtn.Length)
        {
            StageButtonGuild(m_stageBtn[progress], false);
        }
    }
    public void Refresh()
    {
        if (RiddleManager.Singleton == null)
        {
            Debug.LogError("RiddleManager.Singleton == null");
            return;
        }
        // Hides the pointer first; StageButtonGuild or RefreshOpenGuild may show it again later in
        // this pass.
        m_ftuePointer.gameObject.SetActive(false);
        int stageNum = RiddleManager.Singleton.CurStageNum;
        RiddleManager.LevelState state = RiddleManager.Singleton.GetLevelState(stageNum);
        m_openingBoard.gameObject.SetActive(false);
        m_openBoard.gameObject.SetActive(false);
        m_getBoard.gameObject.SetActive(false);


        // The open box button keeps its normal white color only in CAN_OPEN; in every other state
        // it is tinted gray.
        if (state == RiddleManager.LevelState.CAN_OPEN)
        {
            m_openBoxBtn.defaultColor = Color.white;
        }
        else
        {
            m_openBoxBtn.defaultColor = NGUIMath.HexToColor(0x7F7F7FFF);
        }

        // States ordered at or before CAN_OPEN show the open board, OPENING shows the countdown
        // board and CAN_GET shows the collect board. Any other later state leaves all three
        // hidden.
        if (state.ToInt() <= RiddleManager.LevelState.CAN_OPEN.ToInt())
        {
            m_openBoard.gameObject.SetActive(true);
        } 
        else if (state == RiddleManager.LevelState.OPENING)
        {
            m_openingBoard.gameObject.SetActive(true);
        }
        else if (state == RiddleManager.LevelState.CAN_GET)
        {
            m_getBoard.gameObject.SetActive(true);
        }

        if (state == RiddleManager.LevelState.CAN_OPEN || state == RiddleManager.LevelState.OPENING)
        {
            m_stageButtonsTrans.LocalPositionY(0f);
            m_passedStagesTrans.LocalPositionY(0f);
            ShowPassedLight(true);
        }
        else if (state == RiddleManager.LevelState.EMPTY)
        {
            m_stageButtonsTrans.LocalPositionY(65f);
            m_passedStagesTrans.LocalPositionY(65f);
            ShowPassedLight(false);
        }
        else
        {
            m_stageButtonsTrans.LocalPositionY(0f);
            m_passedStagesTrans.LocalPositionY(0f);
            ShowPassedLight(true);
        }

        // While a pass animation is pending, the box light is left alone and PlayButtonAnim turns
        // it on later. Otherwise it is lit from CAN_OPEN up to, but not including, CAN_GET.
        if (m_passedLevel == -1)
        {
            m_boxLight.gameObject.SetActive(state.ToInt() >= RiddleManager.LevelState.CAN_OPEN.ToInt() &&
                                        state.ToInt() < RiddleManager.LevelState.CAN_GET.ToInt());
        }
        m_boxTopBg.gameObject.SetActive(state != RiddleManager.LevelState.CAN_GET &&
                                        !(state == RiddleManager.LevelState.EMPTY));
        m_boxBottomBg.gameObject.SetActive(!(state == RiddleManager.LevelState.EMPTY));
        m_boxEmptyImg.gameObject.SetActive(state == RiddleManager.LevelState.EMPTY);
        // In CAN_GET both stage rows are hidden.
        bool hasStageButton = state != RiddleManager.LevelState.CAN_GET;
        m_stageButtonsTrans.gameObject.SetActive(hasStageButton);
        m_passedStagesTrans.gameObject.SetActive(hasStageButton);
        bool isOpenBox = false;
        for (int i = 0; i < m_stageBtn.Length; ++i)
        {
            // The sub-level just passed keeps its stage button visible while its tween plays.
            // isOpenBox is set when this pass moved the state into CAN_OPEN, so the box tweens
            // wait until the stage tween ends.
            if (m_passedLevel != -1 && m_passedLevel - 1 == i)
            {
                m_stageBtn[i].gameObject.SetActive(true);
                m_passedStages[i].gameObject.SetActive(false);
                if (m_state != RiddleManager.LevelState.CAN_OPEN && state == RiddleManager.LevelState.CAN_OPEN)
                {
                    isOpenBox = true;
                }
                StartStageAnim(i, isOpenBox);

            }
            else if (LocalUser.Current.RiddleProgress[stageNum - 1] > i)
            {
                m_stageBtn[i].gameObject.SetActive(false);
                m_passedStages[i].gameObject.SetActive(true);
            }
            else if (LocalUser.Current.RiddleProgress[stageNum - 1] == i)
            {
                m_stageBtn[i].gameObject.SetActive(true);
                m_stageBtn[i].isEnabled = true;
                m_passedStages[i].gameObject.SetActive(false);
                StageButtonGuild(m_stageBtn[i]);
            }
            else
            {
                m_stageBtn[i].gameObject.SetActive(true);
                m_stageBtn[i].isEnabled = false;
                m_passedStages[i].gameObject.SetActive(false);
            }
        }
        // A move into CAN_OPEN with no pending stage tween plays the box tweens now from their
        // start. Any state other than CAN_OPEN or OPENING snaps the tweens back to start. In
        // CAN_OPEN or OPENING with no change, the tweens stay where they are.
        if (!isOpenBox && m_state != RiddleManager.LevelState.CAN_OPEN && state == RiddleManager.LevelState.CAN_OPEN)
        {
            SetButtonAnimState(false);
            PlayButtonAnim();
        }
        else if (state != RiddleManager.LevelState.CAN_OPEN && state != RiddleManager.LevelState.OPENING)
        {
            SetButtonAnimState(false);
        }
        //progress
        int totalProgress = LocalUser.Current.TotalStar;
        int maxProgress = RiddleManager.Singleton.GetTotalStar();
        // The bar fills by total stars over the maximum; for example, 12 of 27 gives 0.44.
        m_progressImg.fillAmount = totalProgress / (float)maxProgress;
        m_progressTxt.text = string.Format("{0}/{1}", totalProgress, maxProgress);
        //title
        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            m_titleTxt.text = "宝藏" + StringHelper.GetChineseNumber(stageNum);
        }
        else
        {
            m_titleTxt.text = "宝藏" + stageNum;
        }

        //hint
        if (RiddleManager.Singleton.GetCurStageStar(3) == 0)
        {
            m_hintTxt.text = "完成三关谜题，即可开启宝藏";
        }
        else if (totalProgress < maxProgress)
        {
            m_hintTxt.text = "收集越多的星星，奖励越丰富";
        }
        else if (state == RiddleManager.LevelState.OPENING)
        {
            m_hintTxt.text = "宝藏开启时间";
        }
        else if (state == RiddleManager.LevelState.CAN_OPEN)
        {
            m_hintTxt.text = "开启宝藏领取奖励";
        }
        else if (state == RiddleManager.LevelState.CAN_GET)
        {
            m_hintTxt.text = "快来领取奖励吧";
        }
        else
        {
            m_hintTxt.text = "已经领取了所有的奖励";
        }

        //box graph
        RiddleManager.RiddleBoxType type = RiddleManager.Singleton.GetCurrentBoxType();
        // The box sprite names come from the box type's enum name.
        m_boxTopBg.spriteName = "Box_head_" + type.ToString();
        m_boxBottomBg.spriteName = "Box_body_" + type.ToString();

        m_isUpdateTime = false;
        // The timer fill is the remaining countdown over the stage's total countdown; for example,
        // 300 left of 1200 gives 0.25.
        if (state == RiddleManager.LevelState.OPENING)
        {
            m_isUpdateTime = true;
            m_timeImg.fillAmount = RiddleManager.Singleton.GetCountDownLeftTime() /
                                   (float)RiddleManager.Singleton.GetCurStageTotalCountDown();
        }
        m_uiBottom.RefreshStar();
        //passed stars
        if (RiddleManager.Singleton.GetCurStageStar(1) == 0)
        {
            m_passedStars[0].gameObject.SetActive(false);
        }
        else
        {
            m_passedStars[0].gameObject.SetActive(true);
            m_passedStars[0].spriteName = string.Format("Box_Key3_{0}h", RiddleManager.Singleton.GetCurStageStar(1));
        }
        if (RiddleManager.Singleton.GetCurStageStar(2) == 0)
        {
            m_passedStars[1].gameObject.SetActive(false);
        }
        else
        {
            m_passedStars[1].gameObject.SetActive(true);
            m_passedStars[1].spriteName = string.Format("box_key2_{0}h", RiddleManager.Singleton.GetCurStageStar(2));
        }
        if (RiddleManager.Singleton.GetCurStageStar(3) == 0)
        {
            m_passedStars[2].gameObject.SetActive(false);
        }
        else
        {
            m_passedStars[2].gameObject.SetActive(true);
            m_passedStars[2].spriteName = string.Format("Box_Key3_{0}h", RiddleManager.Singleton.GetCurStageStar(3));
        }
        
        // MakePixelPerfect resets a sprite to its image size, so the saved scale is restored
        // afterwards to keep the layout.
        for (int i = 0; i < m_passedStars.Length; ++i)
        {
            m_passedStars[i].MakePixelPerfect();
            m_passedStars[i].transform.localScale = m_passedStarsScale[i];
        }

        // RefreshOpenGuild runs last so its pointer can replace the stage pointer. m_state is
        // stored after it for the next comparison.
        RefreshOpenGuild(state);
        m_state = state;
    }

    public static void Back()
    {
        // Static helper that clears the bottom window's dark overlay for other windows that hold
        // no instance.
        UIRiddleBottom window = UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>();
        window.ShowDark(false);
    }

    public static void DarkScreen()
    {
        // Static helper that turns on the bottom window's dark overlay.
        UIRiddleBottom window = UIWindowManager.Singleton.GetUIWindow<UIRiddleBottom>();
        window.ShowDark(true);
    }

    private void OnPassCurrentLevel(int subLevel)
    {
        // Only records the sub-level; the next Refresh turns it into the stage animation.
        m_passedLevel = subLevel;
    }

    private void StartStageAnim(int index, bool isOpenBox)
    {
        m_tpBtns[index].enabled = true;
        m_tsBtns[index].enabled = true;
        // After the position tween's duration, rewinds both tweens and swaps in the passed button.
        // It then clears the pending pass and, if the pass unlocked the box, plays the box tweens.
        Timer.AddDelayFunc(m_tpBtns[index].duration, delegate
        {
            m_tpBtns[index].ResetToBeginning();
            m_tsBtns[index].ResetToBeginning();
            m_stageBtn[index].gameObject.SetActive(false);
            m_passedStages[index].gameObject.SetActive(true);
            m_passedLevel = -1;
            if (isOpenBox)
            {
                PlayButtonAnim();
            }
        });
    }

    private void PlayButtonAnim()
    {
        m_openBoxAnim.enabled = true;
        // Only the button on the visible board tweens; the hidden board's button is placed at its
        // end position.
        if (m_openBoard.gameObject.activeSelf)
        {
            m_openBoxBtnAnim.enabled = true;
        }
        else
        {
            m_openBoxBtnAnim.transform.localPosition = m_openBoxBtnAnim.to;
        }

        if (m_openingBoard.gameObject.activeSelf)
        {
            m_reduceTimeBtnAnim.enabled = true;
        }
        else
        {
            m_reduceTimeBtnAnim.transform.localPosition = m_reduceTimeBtnAnim.to;
        }
        // EventDelegate.Set replaces any earlier onFinished handlers, so repeated calls do not
        // stack box-light callbacks.
        EventDelegate.Set(m_openBoxAnim.onFinished, delegate { m_boxLight.gameObject.SetActive(true); });
    }

    private void ShowPassedLight(bool b)
    {
        for (int i = 0; i < m_passedStages.Length; ++i)
        {
            // Each passed button needs a child named "Light"; Find returns null otherwise.
            Transform trans = m_passedStages[i].transform.Find("Light");
            trans.gameObject.SetActive(b);
        }
    }

    /// <summary>
    /// 引导打开当前第一个宝箱
    /// </summary>
    private void RefreshOpenGuild(RiddleManager.LevelState state)
    {
        // The stored key limits the open-box pointer to once. It is shown when the box can be
        // opened and all three sub-levels of the current stage have stars.
        string db = "UIRiddleFirstPassStage";
        if (state == RiddleManager.LevelState.CAN_OPEN && !DB.HasKey(db))
        {
            int star1, star2, star3;
            RiddleManager.Singleton.GetSubLevelStar(RiddleManager.Singleton.CurStageNum, out star1, out star2, out star3);
            if (star1 > 0 && star2 > 0 && star3 > 0)
            {
                m_ftuePointer.position = m_openBoxBtn.transform.position;
                m_ftuePointer.gameObject.SetActive(true);
                DB.SetInt(db, 1);
            }
        }
    }

    private void StageButtonGuild(UIButton button, bool ignoreFTUE = true)
    {
        // By default the pointer is suppressed while the UIFTUE window is visible; passing false
        // shows it anyway.
        if (ignoreFTUE && UIWindowManager.Singleton.IsVisible<UIFTUE>())
        {
            return;
        }

        m_ftuePointer.position = button.transform.position;
        m_ftuePointer.gameObject.SetActive(true);
    }
    public void RefreshButtonGuild()
    {
        // Does the same as RefreshButtonState: it points at the current playable sub-level and
        // ignores the UIFTUE check.
        int progress = LocalUser.Current.RiddleProgress[RiddleManager.Singleton.CurStageNum - 1];
        if (progress >= 0 && progress < m_stageBtn.Length)
        {
            StageButtonGuild(m_stageBtn[progress], false);
        }
    }

    public void OpenBoxEffect()
    {
        // Runs only while countdown time remains. Turning each object off and then on re-enables
        // it even when it is already active, and the obtained item appears 0.5 seconds after the
        // countdown effect.
        if (RiddleManager.Singleton.GetCountDownLeftTime() > 0)
        {
            m_countDownEffect.gameObject.SetActive(false);
            m_countDownEffect.gameObject.SetActive(true);
            Timer.AddDelayFunc(0.5f, delegate
                                 {
                                     m_obtainItem.gameObject.SetActive(false);
                                     m_obtainItem.gameObject.SetActive(true);
                                 });
        }
    }
    #endregion
}
