/*
 * Rules pop-up whose only control, the CloseBtn child, closes it through LoginState; base.OnCreate
 * runs before the button is looked up.
 */
using UnityEngine;

public class UIPiggyRule : UIWindow 
{
    UIButton m_closeBtn;

    public UIPiggyRule()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_closeBtn = GetChildComponent<UIButton>("CloseBtn");
        AddChildComponentMouseClick("CloseBtn", () => 
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });
    }
    
}
