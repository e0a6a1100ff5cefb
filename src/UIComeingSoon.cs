/*
 * Popup whose OK button closes the current popup through LoginState.
 */
using UnityEngine;

public class UIComeingSoon : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
        AddChildComponentMouseClick("OKBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }
}
