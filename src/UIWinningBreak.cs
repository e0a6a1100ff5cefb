/*
 * Pause popup for a stage. Quitting records a quit for the current stage, ends the game and shows
 * the retry popup after a delay. Playing on only closes the popup.
 */
using UnityEngine;

public class UIWinningBreak : UIWindow
{
    UILabel labelTitle = null;

    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("ButtonQuit", () =>
        {
            AudioController.Play("Button");
            int usestep = GameLogic.Singleton.RuntimeStatistics.useStep;
            // A quit is counted only when at least one step was used and the flow is normal game
            // mode.
            if (usestep > 0)
            {
                if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
                {
                    LocalUser.Current.GameStatistics.GetStageStatistics().QuitCount++;
                }
            }
            GameState.Instance.QuitGame();
            Timer.AddDelayFunc(1.3f, () =>
            {
                GameState.Instance.PopUpRetryUI(true);
            });
        });

        AddChildComponentMouseClick("ButtonPlayOn", () =>
        {
            GameState.Instance.ClosePopUpWindow();
        });

        labelTitle = GetChildComponent<UILabel>("Title");
    }

    public override void OnShow()
    {
        base.OnShow();

        if (GameEnviroment.Instance.CurLanguage == Language.Chinese)
        {
            // Simplified Chinese shows the stage number through GetChineseNumber, and other
            // languages show its plain digits.
            labelTitle.text = "第 " + StringHelper.GetChineseNumber(GlobalVars.CurStageNum) + " 关";
        }
        else
        {
            labelTitle.text = "第 " + GlobalVars.CurStageNum + " 关";
        }
    }
}
