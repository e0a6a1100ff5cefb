/*
 * Shows winning-streak progress as a dial arrow turned by streak level, three reward sprites with
 * lights, and an expiry countdown. OnCreate finds the child widgets and snaps the arrow to the
 * level cached in lastLevel. OnShow lights only the current level's reward. OnShowEffectPlayOver
 * compares the cached level with the live one: on a change it tweens the arrow, pops the newly
 * reached reward and updates the cache; otherwise it snaps the arrow. OnUpdate refreshes the
 * countdown while the window is visible.
 */
using UnityEngine;

public class UIWinningStreak : UIWindow
{
    private UIButton buttonClose;
    private UIButton buttonContinue;
    private Transform arrow;
    private UILabel labelCountDown;

    /// <summary>
    /// Index i holds the reward and light for streak level i+1, so any level used as an index here
    /// must be 1 to 3.
    /// </summary>
    private TweenScale[] tweenRewards = new TweenScale[3];
    private Transform[] lights = new Transform[3];

    /// <summary>
    /// Level the arrow currently shows, kept between shows so the next show can animate from it; it
    /// changes only after a change has been animated.
    /// </summary>
    private int lastLevel;

    public UIWinningStreak()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        buttonClose = this.GetChildComponent<UIButton>("ButtonClose");
        AddChildComponentMouseClick("ButtonClose", () => { LoginState.Instance.ClosePopUpWindow(true); });
        buttonContinue = this.GetChildComponent<UIButton>("ButtonContinue");
        AddChildComponentMouseClick("ButtonContinue", OnClickContinue);

        arrow = this.GetChildComponent<Transform>("Arrow");
        labelCountDown = this.GetChildComponent<UILabel>("LabelCountDown");

        for (int i = 0; i < 3; i++)
        {
            // Child names use 1-based suffixes, so i = 0 finds SpriteReward1 and Light1.
            tweenRewards[i] = this.GetChildComponent<TweenScale>("SpriteReward" + (i + 1));
            lights[i] = this.GetChildComponent<Transform>("Light" + (i + 1));
        }

        lastLevel = WinningStreak.Instance.CurrentLevel;

        // The BillingCrush dial has uneven spacing, so its angles are listed per level; a level
        // outside 0 to 3 leaves the arrow's rotation untouched.
        if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
        {
            if (lastLevel == 0)
            {
                arrow.localEulerAngles = new Vector3(0, 0, 0);
            }
            else if (lastLevel == 1)
            {
                arrow.localEulerAngles = new Vector3(0, 0, -36);
            }
            else if (lastLevel == 2)
            {
                arrow.localEulerAngles = new Vector3(0, 0, -88);
            }
            else if (lastLevel == 3)
            {
                arrow.localEulerAngles = new Vector3(0, 0, -142);
            }
        }
        else
        {
            // Other skins space levels evenly, 60 degrees apart; for example, level 2 gives -120.
            arrow.localEulerAngles = new Vector3(0, 0, -60 * lastLevel);
        }
    }

    void OnClickContinue()
    {
        LoginState.Instance.ClosePopUpWindow(true);
        // The popup closes first, then the map pans to the latest available stage and clicks it
        // once the move's callback fires.
        MapController.Instance.MoveToStage(LocalUser.Current.StageAvailableCount, () =>
        {
            MapController.Instance.ClickStage(LocalUser.Current.StageAvailableCount);
        });
    }

    public override void OnShow()
    {
        base.OnShow();

        for (int i = 0; i < 3; i++)
        {
            // Level 0 lights nothing; level 2 lights lights[1].
            if (i == WinningStreak.Instance.CurrentLevel - 1)
            {
                UIToolkits.SetActive(lights[i], true);
            }
            else
            {
                UIToolkits.SetActive(lights[i], false);
            }
        }
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();

        if (lastLevel != WinningStreak.Instance.CurrentLevel)
        {
            // Only an increase pops a reward, at index CurrentLevel - 1; for example, level 3
            // plays tweenRewards[2]. A drop only turns the arrow back.
            if (WinningStreak.Instance.CurrentLevel > lastLevel)
            {
                tweenRewards[WinningStreak.Instance.CurrentLevel - 1].ResetToBeginning();
                tweenRewards[WinningStreak.Instance.CurrentLevel - 1].PlayForward();
            }

            if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {
                // On a fall to 0, the tween starts from the angle of the level that was shown.
                if (WinningStreak.Instance.CurrentLevel == 0)
                {
                    if (lastLevel == 1)
                    {
                        TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, -36), new Vector3(0, 0, 0));
                    }
                    else if (lastLevel == 2)
                    {
                        TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, -88), new Vector3(0, 0, 0));
                    }
                    else if (lastLevel == 3)
                    {
                        TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, -142), new Vector3(0, 0, 0));
                    }
                }
                else if (WinningStreak.Instance.CurrentLevel == 1)
                {
                    // Rises start from the angle of the level just below the new one, not from
                    // lastLevel's angle. For example, going from 1 to 3 starts at -88.
                    TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, 0), new Vector3(0, 0, -36));
                }
                else if (WinningStreak.Instance.CurrentLevel == 2)
                {
                    TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, -36), new Vector3(0, 0, -88));
                }
                else if (WinningStreak.Instance.CurrentLevel == 3)
                {
                    TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, -88), new Vector3(0, 0, -142));
                }
            }
            else
            {
                // Tweens over 0.5 s; for example, going from 1 to 3 turns from -60 to -180.
                TweenRotation.Begin(arrow.gameObject, 0.5f, new Vector3(0, 0, -60 * lastLevel),
                    new Vector3(0, 0, -60 * WinningStreak.Instance.CurrentLevel));
            }

            // Caching here means a later show with no change takes the snap branch below.
            lastLevel = WinningStreak.Instance.CurrentLevel;
        }
        else
        {
            // With no change, the arrow is set directly to the same angles OnCreate uses.
            if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
            {
                if (lastLevel == 0)
                {
                    arrow.localEulerAngles = new Vector3(0, 0, 0);
                }
                else if (lastLevel == 1)
                {
                    arrow.localEulerAngles = new Vector3(0, 0, -36);
                }
                else if (lastLevel == 2)
                {
                    arrow.localEulerAngles = new Vector3(0, 0, -88);
                }
                else if (lastLevel == 3)
                {
                    arrow.localEulerAngles = new Vector3(0, 0, -142);
                }
            }
            else
            {
                arrow.localEulerAngles = new Vector3(0, 0, -60 * lastLevel);
            }
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (this.Visible)
        {
            // The text is recomputed from the live countdown on every update, so it keeps ticking
            // while the window stays open.
            labelCountDown.text = StringHelper.GetTimeCountDownString(WinningStreak.Instance.GetActiveCountDown());
        }
    }
}
