/*
 * Shows a pop-up summarising the player's progress in a chase event, choosing which status icon,
 * progress bar, countdown and description to display from ChasingManager's current state. OnCreate
 * caches the child widgets and wires the close and action buttons. OnShow redraws everything once
 * through RefreshView, and OnUpdate rewrites only the key countdown text each frame. Both buttons
 * first check the manager's pending box and key flags: a set flag is cleared, the window closes
 * and the map plays the matching animation. Otherwise the action button either sends the player
 * toward the next stage or closes the window, depending on the state.
 */
using UnityEngine;

public class UIChasingInfo : UIWindow 
{
    /// <summary>
    /// Four status icons; each branch of RefreshView turns exactly one of them on.
    /// </summary>
    private Transform iconNormal;
    private Transform iconChasing;
    private Transform iconFinish;
    private Transform iconFailed;

    private UIButton buttonClose;
    private UIButton buttonChasing;
    private UILabel labelDes;

    private UISlider sliderTarget;
    private UILabel labelTargetCount;
    private UILabel labelKeyCountDown;
    /// <summary>
    /// Progress-bar pieces and the countdown group, toggled per state alongside the status icons.
    /// buttonLabel is the text child of the action button.
    /// </summary>
    Transform iconSliderFinish;
    Transform iconCountDown;
    UILabel buttonLabel;
    Transform iconSlider;

	public UIChasingInfo()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        iconNormal = GetChildComponent<Transform>("IconNormal");
        iconChasing = GetChildComponent<Transform>("IconChasing");
        iconFinish = GetChildComponent<Transform>("IconFinish");
        iconFailed = GetChildComponent<Transform>("IconFailed");
        
        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", delegate ()
        {
            // Closing also handles pending animation flags, clearing each flag before its
            // animation plays; both the box and the key animations play if both flags are set.
            LoginState.Instance.ClosePopUpWindow();

            if (ChasingManager.Instance.showBoxCreate)
            {
                ChasingManager.Instance.showBoxCreate = false;
                MapController.Instance.PlayChasingBox();
            }

            if (ChasingManager.Instance.showKeyCreate)
            {
                ChasingManager.Instance.showKeyCreate = false;
                MapController.Instance.PlayChasingKey();
            }
        });

        buttonChasing = GetChildComponent<UIButton>("ButtonChasing");
        AddChildComponentMouseClick("ButtonChasing", ButtonChasing);

        labelDes = GetChildComponent<UILabel>("LabelDesFailed");
        sliderTarget = GetChildComponent<UISlider>("SliderTarget");
        labelTargetCount = GetChildComponent<UILabel>("LabelTargetCount");
        labelKeyCountDown = GetChildComponent<UILabel>("LabelKeyCountDown");

        iconSliderFinish = GetChildComponent<Transform>("SpriteSliderFinish");
        iconCountDown = GetChildComponent<Transform>("KeyCountDown");
        // The label is looked up under the action button, so buttonChasing must already be
        // fetched.
        buttonLabel = UIToolkits.FindComponent<UILabel>(buttonChasing.transform, "Label");
        iconSlider = GetChildComponent<Transform>("SpriteSliderIcon");
	}

    public override void OnShow()
    {
        base.OnShow();

        RefreshView();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Rewritten every frame even while the countdown group is hidden, so the text is current
        // whenever a state shows it.
        labelKeyCountDown.text = StringHelper.GetTimeCountDownString(ChasingManager.Instance.GetKeyActiveCountDown());
    }

    private void RefreshView()
    {
        // UnStart with a box already held is drawn like a failure, with the countdown and the
        // Chasing_Des4 text; without a box it shows an empty bar at 0/1, as StartChasing does. Any
        // other state value leaves the widgets as they were.
        switch (ChasingManager.Instance.State)
        {
            case ChasingManager.ChasingState.UnStart:
                if (ChasingManager.Instance.IsHadBox)
                {
                    iconNormal.gameObject.SetActive(false);
                    iconChasing.gameObject.SetActive(false);
                    iconFinish.gameObject.SetActive(false);
                    iconFailed.gameObject.SetActive(true);

                    iconSliderFinish.gameObject.SetActive(false);
                    iconSlider.gameObject.SetActive(false);
                    iconCountDown.gameObject.SetActive(true);

                    labelDes.text = Localization.Get("Chasing_Des4");
                }
                else
                {
                    iconNormal.gameObject.SetActive(true);
                    iconChasing.gameObject.SetActive(false);
                    iconFinish.gameObject.SetActive(false);
                    iconFailed.gameObject.SetActive(false);

                    iconSliderFinish.gameObject.SetActive(false);
                    iconCountDown.gameObject.SetActive(false);
                    iconSlider.gameObject.SetActive(true);
                      
                    sliderTarget.value = 0;
                    labelTargetCount.text = "0/1";
                }

                buttonLabel.text = Localization.Get("GO");
                break;
            case ChasingManager.ChasingState.StartChasing:
                iconNormal.gameObject.SetActive(true);
                iconChasing.gameObject.SetActive(false);
                iconFinish.gameObject.SetActive(false);
                iconFailed.gameObject.SetActive(false);

                iconSliderFinish.gameObject.SetActive(false);
                iconCountDown.gameObject.SetActive(false);
                iconSlider.gameObject.SetActive(true);

                sliderTarget.value = 0;
                labelTargetCount.text = "0/1";
                buttonLabel.text = Localization.Get("GO");
                break;
            // Collecting the box switches to the chasing icon and the countdown, and hides the bar
            // icon.
            case ChasingManager.ChasingState.GetBox:
                iconNormal.gameObject.SetActive(false);
                iconChasing.gameObject.SetActive(true);
                iconFinish.gameObject.SetActive(false);
                iconFailed.gameObject.SetActive(false);

                iconSliderFinish.gameObject.SetActive(false);
                iconCountDown.gameObject.SetActive(true);
                iconSlider.gameObject.SetActive(false);
                buttonLabel.text = Localization.Get("GO");
                break;
            case ChasingManager.ChasingState.GetKey:
            case ChasingManager.ChasingState.Finish:
                iconNormal.gameObject.SetActive(false);
                iconChasing.gameObject.SetActive(false);
                iconFinish.gameObject.SetActive(true);
                iconFailed.gameObject.SetActive(false);
                iconCountDown.gameObject.SetActive(false);

                // GetKey and Finish share one layout: a value of 1 fills the bar, labelled finish.
                iconSliderFinish.gameObject.SetActive(true);
                iconSlider.gameObject.SetActive(true);
                sliderTarget.value = 1;
                labelTargetCount.text = "finish";
                buttonLabel.text = Localization.Get("OK");
                break;
            case ChasingManager.ChasingState.Fail:
                iconNormal.gameObject.SetActive(false);
                iconChasing.gameObject.SetActive(false);
                iconFinish.gameObject.SetActive(false);
                iconFailed.gameObject.SetActive(true);
                // The Fail branch does not touch iconSliderFinish, sliderTarget or
                // labelTargetCount, so they keep whatever the previous redraw set.
                iconSlider.gameObject.SetActive(false);
                iconCountDown.gameObject.SetActive(true);
                labelDes.text = Localization.Get("Chasing_Des5");
                buttonLabel.text = Localization.Get("OK");
                break;
        }
    }

    private void ButtonChasing()
    {
        // Only one pending animation is handled per click here, box before key, whereas the close
        // button checks both.
        if (ChasingManager.Instance.showBoxCreate)
        {
            ChasingManager.Instance.showBoxCreate = false;
            LoginState.Instance.ClosePopUpWindow();
            MapController.Instance.PlayChasingBox();
        }
        else if (ChasingManager.Instance.showKeyCreate)
        {
            ChasingManager.Instance.showKeyCreate = false;
            LoginState.Instance.ClosePopUpWindow();
            MapController.Instance.PlayChasingKey();
        }
        else
        {
            switch (ChasingManager.Instance.State)
            {
                case ChasingManager.ChasingState.UnStart:
                case ChasingManager.ChasingState.GetBox:
                case ChasingManager.ChasingState.StartChasing:
                    // The target is the player's highest available stage. Without a usable heart,
                    // the no-hearts window opens for that stage and the map does not move.
                    GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;

                    if (!HeartManager.CanUseHeart())
                    {
                        UINoMoreHearts.ClickedStageNumber = GlobalVars.CurStageNum;
                        Match3Application.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
                        return;
                    }

                    // With a heart, the stage info pop-up opens and the map scrolls to the stage.
                    LoginState.Instance.PopUpStageInfo();
                    MapController.Instance.MoveToStage(GlobalVars.CurStageNum);
                    break;
                case ChasingManager.ChasingState.GetKey:
                case ChasingManager.ChasingState.Finish:
                case ChasingManager.ChasingState.Fail:
                    // A completed or failed chase has nothing to start, so the button just closes
                    // the window.
                    LoginState.Instance.ClosePopUpWindow();
                    break;
            }
        }
    }
}
