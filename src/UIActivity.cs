/// <summary>
/// Promotional popup: CancelBtn closes it, while OKBtn closes it and then opens the store's coin
/// tab through LoginState. The handlers are bound once, in OnCreate.
/// </summary>
public class UIActivity : UIWindow
{
	public override void OnCreate()
	{
        base.OnCreate();

        AddChildComponentMouseClick("CancelBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
        });

        AddChildComponentMouseClick("OKBtn", () =>
        {
            LoginState.Instance.ClosePopUpWindow();
            LoginState.Instance.PopUpStoreUI(UIStore.StoreTab.COIN, true);
        });
    }

	public override void OnShow()
	{
        base.OnShow();

    }
}
