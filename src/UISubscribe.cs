/*
 * Drives the subscription offer popup. The subscribe button starts a purchase through
 * PaymentManager unless SubscribeManager already reports a subscription. The restore button
 * replays earlier purchases into the same success callback. OnCreate wires the clicks once, and
 * OnShow runs on each display to reset the tap guard and pick the button caption.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

public class UISubscribe : UIWindow
{
    private UIButton buttonSubscribe;
    private UIButton buttonClose;

    private UILabel labelSubscribe;

    private UILabel labelIOSInfo;

    private UIButton m_userBtn;
    private UIButton m_powerBtn;
    
    private UIButton m_restoreBtn;

    /// <summary>
    /// Single-tap guard for the subscribe button. It is set on the first tap and cleared only in
    /// OnShow, so each showing allows one purchase attempt.
    /// </summary>
    private bool clickSubscribe;

    public override void OnCreate()
    {
        base.OnCreate();

        buttonClose = GetChildComponent<UIButton>("CloseBtn");
        AddChildComponentMouseClick("CloseBtn", delegate
        {
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        buttonSubscribe = GetChildComponent<UIButton>("SubscribeBtn");
        AddChildComponentMouseClick("SubscribeBtn", OnClickSubscribe);
        labelSubscribe = GetChildComponent<UILabel>("SubscribeBtnLabel");
        m_restoreBtn = GetChildComponent<UIButton>("RestoreBtn");

        m_userBtn = GetChildComponent<UIButton>("TermsofUseBtn");
        m_powerBtn = GetChildComponent<UIButton>("PrivacyPolicyBtn");

        AddChildComponentMouseClick("TermsofUseBtn", delegate
        {
            Application.OpenURL(GameEnviroment.Instance.Url_TermsofUse);
        });

        AddChildComponentMouseClick("PrivacyPolicyBtn", delegate
        {
            Application.OpenURL(GameEnviroment.Instance.Url_PrivacyPolicy);
        });
        
        // Restore is refused with a notice when a subscription is already recorded. Otherwise,
        // restored purchases report through the same OnSubscribeSuccess handler that a new
        // purchase uses.
        AddChildComponentMouseClick("RestoreBtn", delegate
        {
            Debug.Log("Restore");
            if (SubscribeManager.Instance.HadSubscribe)
            {
                UIMessageBox.Show("已经订阅", true, null, "通知");
            }
            else
            {
                PaymentManager.GetInstance().Restore(SubscribeManager.Instance.OnSubscribeSuccess);
            }
        });

        // The button is hidden right after its click handler is attached, so the handler runs only
        // if the button is shown later.
        if (m_restoreBtn != null)
            m_restoreBtn.gameObject.SetActive(false);
    }


    public override void OnShow()
    {
        base.OnShow();

        clickSubscribe = false;

        // The free-trial caption appears only while there is no subscription and DB lacks the
        // KEY_HAD_FREE_SUBSCRIBE key. If either condition fails, the plain caption is used.
        if (!SubscribeManager.Instance.HadSubscribe && !DB.HasKey("KEY_HAD_FREE_SUBSCRIBE"))
        {
            labelSubscribe.text = Localization.Get("Subscribe_Free");
            if (labelIOSInfo != null)
                labelIOSInfo.gameObject.SetActive(false);
        }
        else
        {
            if (labelIOSInfo != null)
                labelIOSInfo.gameObject.SetActive(false);
            labelSubscribe.text = Localization.Get("Subscribe");
        }
    }

    private void OnClickSubscribe()
    {
        if (!clickSubscribe)
        {
            clickSubscribe = true;

            // Both early returns leave clickSubscribe set, so later taps do nothing until OnShow
            // clears it.
            if (SubscribeManager.Instance.testModel && SubscribeManager.Instance.SubscribeValidity())
            {
                UIMessageBox.Show(("已经订阅"), true, null, ("通知"));
                return;
            }
            
            if (SubscribeManager.Instance.HadSubscribe)
            {
                UIMessageBox.Show(("已经订阅"), true, null, ("通知"));
                return;
            }
            
            PaymentManager.GetInstance().BuySubscribe(22, SubscribeManager.Instance.OnSubscribeSuccess, PaymentManager.PurchaseMethod.None);
            AnalyticsEvent.Custom("Subscribe:click_free", null);
        }
    }
}
