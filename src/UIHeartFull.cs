/*
 * Shows a popup whose CloseBtn and BackBtn both close it through
 * LoginState.Instance.ClosePopUpWindow; it keeps no state of its own.
 */
using UnityEngine;

public class UIHeartFull : UIWindow {

    public override void OnCreate()
    {
        base.OnCreate();
        this.AddChildComponentMouseClick("CloseBtn", delegate () { LoginState.Instance.ClosePopUpWindow(); });
        this.AddChildComponentMouseClick("BackBtn", delegate () { LoginState.Instance.ClosePopUpWindow(); });
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
    }
}
