/*
 * Pop-up that shows the piggy bank's coin total and leads the player either to the break window or
 * away. OnCreate must run before OnShow, because it binds the buttons and labels that OnShow fills
 * from PiggyManager. Whether the bank can open decides both the texts and what the confirm button
 * does. PiggyManager's PushOnFull and PushOnLogin flags are cleared when the pop-up is dismissed,
 * or as soon as it is shown while the bank cannot open.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class UIPiggyPush : UIWindow
{
    UIButton buttonSure;
    UIButton buttonClose;

    UILabel labelCoin;
    UILabel labelDes;
    UILabel labelPrice;

    public UIPiggyPush()
    {
    }

    public override void OnCreate()
    {
        buttonClose = GetChildComponent<UIButton>("ButtonClose");
        UIToolkits.AddChildComponentMouseClick(buttonClose.gameObject,
            delegate ()
        {
            PiggyManager.Instance.PushOnFull = false;
            PiggyManager.Instance.PushOnLogin = false;
            LoginState.Instance.ClosePopUpWindow(true, false);
        });

        buttonSure = GetChildComponent<UIButton>("ButtonSure");
        UIToolkits.AddChildComponentMouseClick(buttonSure.gameObject, OnClickSure);

        labelCoin = GetChildComponent<UILabel>("LabelCoin");
        labelDes = GetChildComponent<UILabel>("LabelDes");
        labelPrice = GetChildComponent<UILabel>("LabelPrice");
    }

    /// <summary>
    /// Re-checks IsCanOpen at click time instead of relying on what OnShow displayed. If the bank
    /// can open, it pops up UIPiggyBreak; otherwise it behaves like the close button.
    /// </summary>
    void OnClickSure()
    {
        if (PiggyManager.Instance.IsCanOpen())
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIPiggyBreak>());
        }
        else
        {
            PiggyManager.Instance.PushOnFull = false;
            PiggyManager.Instance.PushOnLogin = false;
            LoginState.Instance.ClosePopUpWindow(true, false);
        }
    }

    public override void OnShow()
    {
        if (PiggyManager.Instance.PushOnLogin)
        {
            AnalyticsEvent.Custom("Piggy:Main_emerge");
        }
        if (PiggyManager.Instance.PushOnFull)
        {
            AnalyticsEvent.Custom("Piggy:Main_emerge");
        }

        if (PiggyManager.Instance.IsCanOpen())
        {
            if (PiggyManager.Instance.IsPiggyFull())
            {
                labelCoin.text = Localization.Get("Piggy_CoinFull");
                labelDes.text = Localization.Get("Piggy_Push_2");
            }
            else
            {
                labelCoin.text = PiggyManager.Instance.CurrCoin.ToString();
                labelDes.text = Localization.Get("Piggy_Tip_CanOpen");
            }

            if (PiggyManager.Instance.CurrType == PiggyType.Free)
            {
                labelPrice.text = Localization.Get("Piggy_Open_Free");
            }
            else
            {
                // A literal dollar sign is prefixed to whatever GetPiggyPrice returns.
                labelPrice.text = "$" + PiggyManager.Instance.GetPiggyPrice();
            }
        }
        else
        {
            labelPrice.text = Localization.Get("OK");
            // The localized text holds MIN and MAX placeholders; with a minimum of 100 and a
            // maximum of 500, they become 100 and 500.
            string langDes = Localization.Get("Piggy_Push_1").Replace("MIN", PiggyManager.Instance.GetMinOpenCoin().ToString());
            langDes = langDes.Replace("MAX", PiggyManager.Instance.GetMaxCoin().ToString());
            labelDes.text = langDes;

            // Cleared as soon as this not-openable message appears, so the pending pushes are
            // dropped even before the player clicks.
            PiggyManager.Instance.PushOnFull = false;
            PiggyManager.Instance.PushOnLogin = false;
        }
    }
}
