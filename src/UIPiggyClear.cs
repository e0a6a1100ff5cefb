/*
 * Shows a confirm popup whose button clears the piggy bank through PiggyManager and closes the
 * popup.
 */
using UnityEngine;

public class UIPiggyClear:UIWindow
{
    UIButton m_sureBtn;
    UILabel m_des;

    public override void OnCreate()
    {
        m_des = GetChildComponent<UILabel>("Des");
        m_sureBtn = GetChildComponent<UIButton>("SureBtn");
        AddChildComponentMouseClick("SureBtn", delegate () { PiggyManager.Instance.ClearPiggy(); LoginState.Instance.ClosePopUpWindow(); });
    }

    public override void OnShow()
    {
    }
}
