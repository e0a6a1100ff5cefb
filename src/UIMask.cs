/*
 * OnCreate caches the window's UIPanel; ShowMask sets that panel's depth, then shows, so creation
 * must come first.
 */
using UnityEngine;

public class UIMask : UIWindow
{
    UIPanel m_maskPanel;
    public UIMask()
    {
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_maskPanel = mUIObject.GetComponent<UIPanel>();
    }

    public void ShowMask(int depth)
    {
        m_maskPanel.depth = depth;
        ShowWindow();
    }
}
