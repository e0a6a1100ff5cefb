/*
 * Confirms quitting the app: the confirm button calls the SDK exit, and cancel closes the popup
 * through the current game state.
 */
using UnityEngine;

public class UIQuitConfirm : UIWindow
{
	private void OnConfirmClick()
	{
		SdkManager.Instance.Exit();
	}

	private void OnCancelClick()
	{
		BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
	}

	public override void OnCreate()
	{
		base.OnCreate();
		AddChildComponentMouseClick("ConfirmBtn", OnConfirmClick);
		AddChildComponentMouseClick("CancelBtn", OnCancelClick);
	}

	public override void OnCloseWindow()
	{
		base.OnCloseWindow();
	}
}
