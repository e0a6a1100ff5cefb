/*
 * Shows a confirm pop-up before a rewarded video and runs a caller-supplied action once the player
 * accepts. ShowADTip stores the accept and cancel callbacks, fills the text and icon, then pops
 * the window up. If the server flag "VideoTip" is 0, it skips the pop-up and runs the accept
 * action at once. Accepting only closes the window and sets isClick; the action runs later in
 * OnHideEffectPlayOver and is then cleared. Cancel and close both close the window first and then
 * call the cancel callback.
 */
using UnityEngine;
using System;

public class UIADVideoTip : UIWindow
{
    UILabel labelTitle;
    UILabel labelDes;
    UISprite spriteIcon;
    UIButton buttonSure;
    UIButton buttonCancel;
    UIButton buttonClocs;

    Action action;
    Action cancelAction;

    /// <summary>
    /// Set by the first accept tap and reset in OnShow. It stops fast repeated taps from closing
    /// twice, and it tells OnHideEffectPlayOver that the hide came from accepting rather than
    /// cancelling.
    /// </summary>
    bool isClick;

    public override void OnCreate()
    {
        base.OnCreate();
        labelTitle = GetChildComponent<UILabel>("LabelTitle");
        labelDes = GetChildComponent<UILabel>("LabelDes");
        spriteIcon = GetChildComponent<UISprite>("SpriteIcon");
        buttonSure = GetChildComponent<UIButton>("ButtonSure");
        AddChildComponentMouseClick("ButtonSure", OnClickSure);
        buttonCancel = GetChildComponent<UIButton>("ButtonCancel");
        AddChildComponentMouseClick("ButtonCancel", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (cancelAction != null)
            {
                cancelAction();
            }
        });
        AddChildComponentMouseClick("ButtonClose", delegate
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
            if (cancelAction != null)
            {
                cancelAction();
            }
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        isClick = false;
    }

    public void ShowADTip(Action action, string title = "", string des = "", string iconName = "", bool isSub = false, Action cancelAction = null)
    {

        this.action = action;
        this.cancelAction = cancelAction;

        if (ServerFlag.Instance.GetIntFlag("VideoTip") == 0 )
        {
            if (this.action != null)
            {
                this.action();
            }
            return;
        }

        // An empty argument falls back to the default coin offer: the localized title and
        // description and the "BoxGold" icon.
        if (title != string.Empty)
        {
            labelTitle.text = title;
        }
        else
        {
            labelTitle.text = Localization.Get("TitleFreeCoins");
        }

        if (des != string.Empty)
        {
            labelDes.text = des;
        }
        else
        {
            labelDes.text = Localization.Get("VideoGetCoins");
        }

        if (iconName != string.Empty)
        {
            spriteIcon.spriteName = iconName;
        }
        else
        {
            spriteIcon.spriteName = "BoxGold";
        }
        // isSub chooses whether the window opens as a sub-window or as a normal pop-up of the
        // current game state.
        if (isSub)
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpSubWindow(this);
        }
        else
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(this);
        }

    }

    void OnClickSure()
    {
        if (!isClick)
        {
            isClick = true;
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        }
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        if (isClick && action != null)
        {
            action();
            // Cleared so the action runs at most once per ShowADTip call, even if the hide effect
            // finishes again.
            action = null;
        }
    }

}
