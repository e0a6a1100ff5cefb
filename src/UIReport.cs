/*
 * Report popup window: OK calls UIWait.StartWait with 10 and a localized upload message, Close
 * closes the popup through LoginState, and hiding clears the input.
 */
using UnityEngine;


public class UIReport : UIWindow 
{
    public UIReport()
	{
    }
    
    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("OKBtn", () =>
        {
            UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(10, Localization.Get("WaitUploadReport"), null);
        
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

    }

	public override void OnHide()
    {
        base.OnHide();
        // Cleared on hide so the next opening starts with empty input.
        GetChildComponent<UIInput>("InputLabel").value = string.Empty;
    }

}
