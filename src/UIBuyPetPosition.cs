/*
 * Sells a pet slot for either coins or pet points. A caller invokes BuyPosition with slot index 1
 * or 2; that picks the item and pops the window up. OnShow then reads the item's price, and both
 * purchase buttons unlock the slot, upload user data, close the popup and refresh the challenge
 * list.
 */
using UnityEngine;

public class UIBuyPetPosition : UIWindow
{
    private int m_price;
    private int m_petPoint;

    private NumberDrawer m_needGoldNum;
    private NumberDrawer m_needPetPoint;

    /// <summary>
    /// Set by BuyPosition before the window shows, because OnShow prices whichever item is stored
    /// here.
    /// </summary>
    private PurchasedItem m_item;

    public UIBuyPetPosition()
    {

    }

    public override void OnCreate()
    {
        base.OnCreate();

        m_needGoldNum = GetChildComponent<NumberDrawer>("PositionGoldNum");
        m_needPetPoint = GetChildComponent<NumberDrawer>("PositionPetPointNum");

        AddChildComponentMouseClick("CancelPositionBtn", delegate ()
        {
            LoginState.Instance.ClosePopUpWindow(true);
        });

        AddChildComponentMouseClick("BuyPositionGoldBtn", OnBuyPositionGold);

        AddChildComponentMouseClick("BuyPositionPetPointBtn", delegate ()
        {
            AudioController.Play("Button");

            GlobalVars.ResourceSource = "PetPos";
            PetManager.Singleton.UsePetPoint(m_petPoint);
            PetManager.Singleton.UnlockPetPosition();

            CloudLoginManager.Instance.UploadUserData(null, null);

            LoginState.Instance.ClosePopUpWindow(true);
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
        });
    }
    
    public void BuyPosition(int index)
    {
        // Any index other than 1 or 2 leaves the item as None.
        m_item = PurchasedItem.None;

        if (index == 1)
            m_item = PurchasedItem.Item_PetPosition1;

        if (index == 2)
            m_item = PurchasedItem.Item_PetPosition2;

        LoginState.Instance.PopUpWindow(this);
    }

    public override void OnShow()
    {
        base.OnShow();

        m_price = CapsConfig.GetItemPrice(m_item);
        // The pet-point cost is half the item price using integer division, so a price of 100
        // gives 50 and a price of 101 also gives 50.
        m_petPoint = m_price / 2;

        m_needGoldNum.SetNumberRapid(m_price);
        m_needPetPoint.SetNumberRapid(m_price);

        if (LocalUser.Current.PetPoint < m_price)
        {
            GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = false;
        }
        else
        {
            GetChildComponent<UIButton>("BuyPositionPetPointBtn").isEnabled = true;
        }
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    private void OnBuyPositionGold()
    {
        GlobalVars.ResourceSource = "PetPos";

        // Coins are spent only if ConsumeCoins reports success; otherwise the store is opened.
        if (PaymentManager.GetInstance().ConsumeCoins(m_price))
        {
            AudioController.Play("Purchase");
            TDGAItem.OnPurchase(m_item.ToString(), 1, m_price);
            TDGAItem.OnUse(m_item.ToString(), 1);

            PetManager.Singleton.UnlockPetPosition();
            CloudLoginManager.Instance.UploadUserData(null, null);
            LoginState.Instance.ClosePopUpWindow(true);
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
        }
        else
        {
            AudioController.Play("Button");
            LoginState.Instance.PopUpStoreUI();
        }
    }
}
