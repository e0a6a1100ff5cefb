/*
 * A top-anchored window on the game camera. On creation it caches the "Label" under each of the
 * six children Collect1 to Collect6, and each time it is shown it sets all six labels to "0".
 */
using UnityEngine;

public class UIDevTipInGame : UIWindow
{
	public UIDevTipInGame()
	{
	}

	public override UIWindow.WindowCamera GetDefaultCamera()
	{
		return UIWindow.WindowCamera.GameCamera;
	}

	public override UIWindowManager.Anchor GetDefaultAnchor()
	{
		return UIWindowManager.Anchor.Top;
	}

	public override void OnCreate()
	{
		base.OnCreate();
		for (int i = 1; i <= 6; i++)
		{
			Transform childComponent = base.GetChildComponent<Transform>("Collect" + i);
			// Child names count from 1 and the array from 0, so Collect1 fills slot 0 and Collect6
			// fills slot 5.
			this.m_lbls[i - 1] = childComponent.FindComponent<UILabel>("Label");
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		for (int i = 0; i < 6; i++)
		{
			this.m_lbls[i].text = "0";
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
	}

	private UILabel[] m_lbls = new UILabel[6];
}
