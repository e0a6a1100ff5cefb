/*
 * Shows a choice after a failed tutorial stage and hands the decision back to the caller through
 * two Action fields. The window does not close itself; the callbacks must do that.
 */
using System;
using UnityEngine;

public class UIFailedFTUE : UIWindow
{
    /// <summary>
    /// The caller assigns these fields, and a button whose field is null does nothing.
    /// </summary>
    public Action RestartFunc;

    public Action NeedHelpFunc;

    public UIFailedFTUE()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        this.AddChildComponentMouseClick("NeedHelpBtn", new EventDelegate.Callback(delegate
        {
            if (this.NeedHelpFunc != null)
            {
                this.NeedHelpFunc();
            }
        }));
        this.AddChildComponentMouseClick("TryAgainBtn", new EventDelegate.Callback(delegate
        {
            if (this.RestartFunc != null)
            {
                this.RestartFunc();
            }
        }));
    }
}
