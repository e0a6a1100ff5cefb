/*
 * Shows a window for one second, then runs the optional callback and hides the window.
 */
using System;
using UnityEngine;

public class UIAdsBreak : UIWindow
{
    public void ShowAdsBreak(Action callback)
    {
        ShowWindow();
        Timer.AddDelayFunc(1f, () =>
        {
            if (callback != null)
                callback();
            HideWindow();
        });
    }
}
