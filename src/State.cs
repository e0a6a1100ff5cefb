/*
 * Base of the app states (GameState, LoginState). BaseApplication calls OnCreate once when it
 * builds a state, InitState when it switches to it, DeInitState one frame after it switched away,
 * and Update, FixedUpdate, OnGUI and OnBackKey while it is current.
 *
 * A state also keeps its pop-up windows: m_popUpWindow is the one on top and m_popUpWindowStack
 * holds the windows it covers. PopUpWindow replaces every pop-up with the new one; PopUpSubWindow
 * opens the new one over the current one, which stays open beneath it. ClosePopUpWindow hides the
 * top window and makes the one beneath current again; the frame after the top one is hidden, the
 * one beneath is shown again (its OnShow refreshes it) unless the close went on to other pop-ups or
 * another state. While any pop-up is open the scene behind is blurred under the colour mask.
 * Leaving a state hides its pop-ups.
 */
using System;
using System.Collections.Generic;

public abstract class State
{
	protected UIWindow m_popUpWindow;

	protected Stack<UIWindow> m_popUpWindowStack = new Stack<UIWindow>();

	/// <summary>
	/// How many pop-ups lie beneath the top one.
	/// </summary>
	public int SubWindowCount
	{
		get { return m_popUpWindowStack.Count; }
	}

	public virtual void OnCreate()
	{
	}

	public void InitState()
	{
		DoInitState();
	}

	/// <summary>
	/// Hides the state's pop-ups and leaves the colour mask to the state that is current now.
	/// </summary>
	public void DeInitState()
	{
		HideAllPopUpWindows();
		DoDeInitState();
	}

	public virtual void DoInitState()
	{
	}

	public virtual void DoDeInitState()
	{
	}

	public virtual void Update()
	{
	}

	public virtual void FixedUpdate()
	{
	}

	public virtual void OnGUI()
	{
	}

	public virtual void OnBackKey()
	{
	}

	public virtual void OnLoadLevel()
	{
	}

	public abstract void PopUpStoreUI(UIStore.StoreTab tabindex = UIStore.StoreTab.ITEM, bool popsub = true);

	public abstract void PopUpStageInfo();

	public UIWindow GetPopUpWindow()
	{
		return m_popUpWindow;
	}

	/// <summary>
	/// Hides the open pop-ups other than pWindow and shows pWindow as the only one.
	/// </summary>
	public virtual void PopUpWindow(UIWindow pWindow)
	{
		while (m_popUpWindow != null)
		{
			UIWindow window = PopTopWindow();
			if (window != pWindow)
			{
				window.HideWindow();
			}
		}
		m_popUpWindow = pWindow;
		pWindow.ShowWindow();
		RefreshColorMask();
	}

	/// <summary>
	/// Shows pWindow over the current pop-up, which stays open beneath it.
	/// </summary>
	public void PopUpSubWindow(UIWindow pWindow)
	{
		if (m_popUpWindow != null && m_popUpWindow != pWindow)
		{
			m_popUpWindowStack.Push(m_popUpWindow);
		}
		m_popUpWindow = pWindow;
		pWindow.ShowWindow();
		RefreshColorMask();
	}

	/// <summary>
	/// Hides the top pop-up and makes the one beneath it current, shown again the frame after the top
	/// one is hidden if it is still the current one. With bClose the window is closed too
	/// (OnCloseWindow): after its hide effect with bCloseAfterHide, else at once. Returns false when no
	/// pop-up is open.
	/// </summary>
	public virtual bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
	{
		if (m_popUpWindow == null)
		{
			return false;
		}
		UIWindow window = PopTopWindow();
		UIWindow beneath = m_popUpWindow;
		Action showBeneath = () => Timer.AddDelayFunc(0f, () =>
		{
			if (beneath != null && m_popUpWindow == beneath && beneath.Visible && BaseApplication.BaseSingleton.mCurGameState == this)
			{
				beneath.ShowWindow();
			}
		});
		if (bClose && bCloseAfterHide)
		{
			window.HideWindow(() =>
			{
				window.OnCloseWindow();
				showBeneath();
			});
		}
		else
		{
			window.HideWindow(showBeneath);
			if (bClose)
			{
				window.OnCloseWindow();
			}
		}
		RefreshColorMask();
		return true;
	}

	/// <summary>
	/// Hides every pop-up without closing them.
	/// </summary>
	public void CloseAllPopUpWindow()
	{
		HideAllPopUpWindows();
		RefreshColorMask();
	}

	/// <summary>
	/// Blurs the scene behind the pop-ups and shows the colour mask while any pop-up is open, and
	/// takes both away when none is.
	/// </summary>
	public void RefreshColorMask()
	{
		if (CameraEffectManager.Singleton == null)
		{
			return;
		}
		if (m_popUpWindow != null)
		{
			CameraEffectManager.Singleton.BlurGameArea(true);
		}
		else
		{
			CameraEffectManager.Singleton.BlurGameArea(false, false, false);
		}
	}

	private void HideAllPopUpWindows()
	{
		while (m_popUpWindow != null)
		{
			PopTopWindow().HideWindow();
		}
	}

	private UIWindow PopTopWindow()
	{
		UIWindow window = m_popUpWindow;
		m_popUpWindow = m_popUpWindowStack.Count > 0 ? m_popUpWindowStack.Pop() : null;
		return window;
	}
}
