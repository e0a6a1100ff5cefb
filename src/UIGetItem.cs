/*
 * Popup that sells the item in GlobalVars.UsingItem for coins, either singly or as a pack of 3 at
 * 85% of the price. OnShow reads the item and fills the labels. The buy buttons set the count and
 * cost and call OnBuy, which spends coins, grants the item and closes, or sends the player toward
 * the coin store when coins are short. m_canPopStore is set once the show effect ends and chooses
 * between closing through the game state and plain hiding.
 */
using UnityEngine;

public class UIGetItem : UIWindow {

    private UILabel m_needGold;
    private UILabel m_itemNum;
    private int m_buycount = 1;
    private UILabel m_itemName;
    private UILabel m_itemDes;
    private UILabel m_old3Gold;
    private UILabel m_now3Gold;
    private UISprite m_dark;

    /// <summary>
    /// Coin cost of the pending purchase, set by a buy button just before OnBuy.
    /// </summary>
    int m_useGold;
    GameItem m_buyItem;
    bool m_canPopStore;
  
	public override void OnCreate()
	{
		base.OnCreate();
        m_needGold = this.GetChildComponent<UILabel>("NeedGold");
        m_old3Gold = this.GetChildComponent<UILabel>("PriceOld");
        m_now3Gold = this.GetChildComponent<UILabel>("PriceNow");
        m_itemNum = this.GetChildComponent<UILabel>("ItemNum");
        m_itemName = this.GetChildComponent<UILabel>("ItemName");
        m_itemDes = this.GetChildComponent<UILabel>("ItemDes");
        m_dark = this.GetChildComponent<UISprite>("Dark");

        AddChildComponentMouseClick("Buy1Btn", ()=>{
            m_buycount = 1;
            m_useGold = m_buycount * m_buyItem.Price;
            OnBuy();
        });

        AddChildComponentMouseClick("Buy3Btn", () => {
            m_buycount = 3;
            // Integer math on the discounted pack: price 100 gives 3 × 100 × 85 / 100 = 255.
            // m_buyItem must already be set by RefreshItem during OnShow.
            m_useGold = m_buycount * m_buyItem.Price * 85 / 100;
            OnBuy();
        });

        AddChildComponentMouseClick("CloseBtn", () =>
        {
            if (m_canPopStore)
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            else
            {
                this.HideWindow(true);
            }
        });
	}

    public void ShowItems()
    {
        m_dark.gameObject.SetActive(true);
        ShowWindow();
    }

    private void RefreshItem()
    {
        // Looks up by GlobalVars.UsingItem, which must be set before showing; OnCloseWindow resets
        // it to None.
        m_buyItem = CapsConfig.GameItems[GlobalVars.UsingItem.ToInt()];
        m_buycount = 1;

        var sprite = this.GetChildComponent<UISprite>("ItemIcon");
        sprite.spriteName = m_buyItem.Item.ToString();

        m_itemName.text = Localization.GetItemName(m_buyItem.Item.ToInt());
        m_itemDes.text = Localization.GetItemDes(m_buyItem.Item.ToInt());
        m_itemNum.text = m_buycount.ToString();
        m_needGold.text = m_buyItem.Price.ToString();
        m_old3Gold.text = (m_buyItem.Price * 3).ToString();
        m_now3Gold.text = (m_buyItem.Price * 3 * 85 / 100).ToString();
    }
    
	public override void OnShow()
	{
		base.OnShow();

        this.RefreshItem();
	}
	
	public override void OnShowEffectPlayOver()
	{
		base.OnShowEffectPlayOver();
		// True only when this window is the current state's popup, which lets close and buy go
		// through ClosePopUpWindow.
		if (BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow() is UIGetItem)
        {
            m_canPopStore = true;
        }
        else
        {
            m_canPopStore = false;
        }
	}
	
	public override void OnHide()
	{
	    base.OnHide();
        m_canPopStore = false;
        m_dark.gameObject.SetActive(false);
	}
	
    public override void OnHideEffectPlayOver()
	{
		base.OnHideEffectPlayOver();
	}

    void OnBuy()
    {
        // Tags where the purchase happened before any coins are spent.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal)
        {
            GlobalVars.ResourceSource = "InNormalGame";
        }
        else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            GlobalVars.ResourceSource = "InRiddle";
        }
        else
        {
            GlobalVars.ResourceSource = "PreGame";
        }

        // Items are granted and the purchase reported only when ConsumeCoins reports success.
        if (PaymentManager.GetInstance().ConsumeCoins(m_useGold))
        {
            if (GlobalVars.UseSFX)
            {
                AudioController.Play("Purchase");
            }
            GameUserItemManager.Instance.AddItem(GlobalVars.UsingItem, m_buycount, 0);
            
            TDGAItem.OnPurchase(GlobalVars.UsingItem.ToString(), m_buycount, m_buyItem.Price);
            // In these game modes, buying one of the listed in-game items refreshes the bottom
            // bar's buttons and selects the item so it can be used at once; other items skip this.
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                switch (GlobalVars.UsingItem)
                {
                    case PurchasedItem.ItemInGame_Resort:
                    case PurchasedItem.ItemInGame_Hammer:
                    case PurchasedItem.ItemInGame_ChocoStoper:
                    case PurchasedItem.ItemInGame_TimeStoper:
                    case PurchasedItem.ItemInGame_Exchange:
                    case PurchasedItem.ItemInGame_Rainbow:
                        UIGameBottom gameBottom = UIWindowManager.Singleton.GetUIWindow<UIGameBottom>();
                        gameBottom.UpdateItemButtons();
                        gameBottom.ChooseUseItem(GlobalVars.UsingItem);
                        break;
                }
            }
            if (m_canPopStore) 
            {     
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }
            else{
                HideWindow(true);
            }
        } 
        else
        {
            // Short on coins: as the active popup it opens the store's coin tab through the game
            // or login state, depending on the current state. Otherwise it hides first and shows a
            // confirm box when hiding completes; both callbacks close the current popup, and the
            // second also switches the store to its coin tab.
            if (m_canPopStore)
            {
                if (BaseApplication.BaseSingleton.CurStateEnum == StateEnum.Game)
                {
                    GameState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
                else
                {
                    LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
                }
            }
            else
            {
                HideWindow(() =>
                {
                    UIMessageBox.ShowConfirm("金币不足，是否要购买金币", true, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                        }, () =>
                        {
                            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                            UIWindowManager.Singleton.GetUIWindow<UIStore>().SetTab(UIStore.StoreTab.COIN);
                        }, "取消", "确认", "通知");
                });
            }
        }
    }

    public override void OnCloseWindow()
    {
        base.OnCloseWindow();
        GlobalVars.UsingItem = PurchasedItem.None;
    }
}
