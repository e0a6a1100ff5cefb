/*
 * Offers extra moves in a dialog centred on the UI camera. Each time the dialog is shown, it
 * records the no-more-moves hard score on the current local user.
 */
using UnityEngine;

public class UIFreeAddStep : UIWindow
{
    private Transform m_dialog;

    public UIFreeAddStep()
    {
    }

    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Center;
    }

    public override UIWindow.WindowCamera GetDefaultCamera()
    {
        return UIWindow.WindowCamera.UICamera;
    }

    public override void OnCreate()
    {
        base.OnCreate();
        // Holds the dialog board transform, found by name under this window.
        this.m_dialog = base.GetChildComponent<Transform>("DialogBoard");
        this.AddChildComponentMouseClick("RefuseBtn", new EventDelegate.Callback(this.OnRefuse));
        this.AddChildComponentMouseClick("AceptBtn", new EventDelegate.Callback(this.OnAcept));
    }

    private void OnAcept()
    {
    }

    private void OnRefuse()
    {
    }

    public override void OnShow()
    {
        base.OnShow();
        LocalUser.Current.ChangeHardScore(HardScores.NoMoreMove);
    }
}
