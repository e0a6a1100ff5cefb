/*
 * Shows a fixed gift bag, the one with Id 3 in the configuration, listing up to three of its
 * rewards with old price, current price and a ratio label. Confirming buys that bag through the
 * store window and closes the popup shortly afterwards; closing dismisses it without buying.
 */
using System.Linq;
using UnityEngine;

public class UIGiftBag : UIWindow
{
    private UILabel     m_priceOld, m_priceNow, m_price;
    public override void OnCreate()
    {
        base.OnCreate();

        m_priceOld = this.GetChildComponent<UILabel>("PriceOld");
        m_priceNow = this.GetChildComponent<UILabel>("PriceNow");
        m_price = this.GetChildComponent<UILabel>("PriceTxt");

        this.AddChildComponentMouseClick("OKBtn", delegate ()
        {
            UIWindowManager.Singleton.GetUIWindow<UIStore>().BuyGiftBag(3, () =>
            {
                // Closing is delayed by 0.01 seconds rather than done inside the purchase
                // callback.
                Timer.AddDelayFunc(0.01f,() =>
                {
                    LoginState.Instance.ClosePopUpWindow();
                });
            });
        });

        this.AddChildComponentMouseClick("CloseBtn", delegate ()
        {
            LoginState.Instance.ClosePopUpWindow();
        });
    }

    /// <summary>
    /// 当界面显示时
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();

        // The bag is read from configuration each time the window is shown.
        GiftBag giftBag = CapsConfig.GiftBags.FirstOrDefault(p => p.Id == 3);

        Transform bonusItems = this.GetChildComponent<Transform>("ItemTrans");
        // Three fixed slots; any beyond the bag's reward count are hidden.
        for (int i = 0; i < 3; ++i)
        {
            Transform item = bonusItems.FindComponent<Transform>("Item" + (i + 1));
            if (giftBag.Rewards.Items.Count > i)
            {
                item.gameObject.SetActive(true);
                item.FindComponent<UISprite>("ItemImg").spriteName = giftBag.Rewards.Items[i].ItemId.ToString();

                var timeLimitedMark = item.FindComponent<Transform>("TimeLimited");
                var itemNumLabel = item.FindChild<UILabel>("ItemNum");
                timeLimitedMark.gameObject.SetActive(giftBag.Rewards.Items[i].TimeLimit > 0);
                itemNumLabel.text = giftBag.Rewards.Items[i].Value.ToString();
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
        m_priceOld.text = string.Format(Localization.Get("PriceFormat"), giftBag.Price);
        m_priceNow.text = string.Format(Localization.Get("PriceFormat"), giftBag.PayPrice);
        // Shows Price divided by PayPrice as a percentage, so a price of 10 paid as 5 gives 2,
        // displayed as 200 percent.
        this.GetChildComponent<UILabel>("SaleTxt1").text = (giftBag.Price / giftBag.PayPrice).ToString("P0");
        m_price.text = string.Format(Localization.Get("PriceFormat"), giftBag.PayPrice);
    }
};
