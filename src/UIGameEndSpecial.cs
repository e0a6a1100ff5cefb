/*
 * Popup shown on a special game failure that lets the player give up. OnShow sets the title from
 * the fail reason. The Give Up button closes the popup, plays the failure animation and sound,
 * shows the stage target window in failed mode briefly, and after 1.3 s opens the challenge or
 * retry UI.
 */
using UnityEngine;

public class UIGameEndSpecial : UIWindow
{
    UILabel m_title;

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("GiveUpBtn", OnEndGameClicked);
        m_title = GetChildComponent<UILabel>("Title");
    }

    public override void OnShow()
    {
        base.OnShow();
        TGameFailReason reason = GameLogic.Singleton.GetFailReason();
        // Reasons other than the two listed keep the title's previous text.
        switch (reason)
        {
            case TGameFailReason.CanNotRestore:
                {
                    m_title.text = Localization.Get("UICanNotRestore");
                }
                break;
            case TGameFailReason.ScoreNotEnough:
                {
                    m_title.text = Localization.Get("UINotEnoughScore");
                }
                break;
            default:
                break;
        }
    }

    void OnEndGameClicked()
    {
        BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true);

        GameLogic.Singleton.PlayEndGameAnim(false);

        GameLogic.Singleton.HideUI();
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().Mode = UIStageTarget.TargetMode.GameFailed;

        // Music pauses for the failure sound and resumes 2 s later.
        if (GlobalVars.UseSFX)
        {
            AudioController.PauseMusic(1f);
            AudioController.Play("GameFailed");
            Timer.AddDelayFunc(2, () =>
             {
                 AudioController.UnpauseMusic(2);
             });
        }
        // The target window hides 0.3 s after its show completes.
        UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().ShowWindow(() =>
        {
            Timer.AddDelayFunc(0.3f, () =>
             {
                 UIWindowManager.Singleton.GetUIWindow<UIStageTarget>().HideWindow(true);
             });
        });

        // Delayed until after the target window hides, then opens the challenge UI in challenge
        // flow or the retry UI otherwise.
        Timer.AddDelayFunc(1.3f, () =>
         {
             if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
             {
                 GameState.Instance.PopUpChallengeStageUI(true);
             }
             else
             {
                 GameState.Instance.PopUpRetryUI(true);
             }
         });


        HudManager.Instance.JustShowMainMenu();
        GameLogic.Singleton.ResumeGame();
    }
}
