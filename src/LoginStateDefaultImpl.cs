/*
 * Runs popups, the HUD and camera blur for the login/map game state. Opening a window sets up FTUE
 * (first-time user experience) hooks, then picks a HUD item set and a blur mode from the window's
 * exact runtime type. Closing a window restores the HUD to suit the current app flow. DoInitState
 * prepares the current flow. Update counts frames and fades the loading panel out on the fourth;
 * DoDeInitState removes the panel early if it is still present. OnBackKey runs a chain of checks,
 * any of which may swallow the key, before it closes the top popup, closes a visible screen, or
 * asks the player to confirm quitting.
 */
using UnityEngine;
using System;

public class LoginStateDefaultImpl : LoginState
{
	/// <summary>
	/// Fetched on the first PopUpStoreUI call and reused on later calls.
	/// </summary>
	UIStore m_storeUI;
	/// <summary>
	/// Set in OnCreate and nulled only by the delayed step of RemoveLoadingPanel; Update and
	/// DoDeInitState skip removal while it is null.
	/// </summary>
	GameObject m_loadingPanel;


	static bool m_hasPopAdsDailyReward = false;

    public LoginStateDefaultImpl()
	{
		
	}


    /// <summary>
    /// If a newer version is flagged, shows a confirm box and returns without opening anything.
    /// Both buttons close the popup; the second also opens the URL stored under "NewVersionUrl".
    /// Otherwise closes other popups, hides the HUD, and shows either the pending challenge reward
    /// or the refreshed challenge list.
    /// </summary>
    public override void PopChallengeListUI()
    {
        if (GlobalVars.HasNewVersion)
        {
            UIMessageBox.ShowConfirm("需要更新到最新的版本开启挑战赛", false, delegate()
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
            }, delegate()
            {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true, false);
                // The URL is opened only when the key exists, so a missing key just closes the
                // box.
                if (DB.HasKey("NewVersionUrl"))
                {
                    Application.OpenURL(DB.GetString("NewVersionUrl"));
                }
            }, "取消", "更新","通知");
            return;
        }

        CloseAllPopUpWindow();

        HudManager.Instance.HideAllItem(false);

        // A pending reward takes priority, so the list is not shown on that call.
        if (ChallengeManager.CanGetChallengeReward())
        {
            BaseApplication.BaseSingleton.mCurGameState.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIChallengeReward>());
        }
        else
        {
            GlobalVars.StartLoadingChallenge = 0.0f;
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshList();
            UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().ShowWindow();
        }
    }

	/// <summary>
	/// With popsub true (the default) the store opens as a sub window; with false it goes through
	/// this class's PopUpWindow override, which also applies the HUD and blur rules.
	/// </summary>
	public override void PopUpStoreUI(UIStore.StoreTab tabIndex = UIStore.StoreTab.ITEM, bool popsub = true)
	{
        // Only the value 1 blocks the store; any other value lets it open.
        if (GameEnviroment.Instance.HideStore == 1)
        {
            UIMessageBox.Show("商店关闭", true, null, "通知");
            return;
        }
		if (m_storeUI == null)
		{
			m_storeUI = UIWindowManager.Singleton.GetUIWindow<UIStore>();
		}
		// The tab is applied on every call, even when the cached window is reused.
		m_storeUI.SetTab(tabIndex);
		if (!popsub)
			PopUpWindow(m_storeUI);
		else
			PopUpSubWindow(m_storeUI);
	}

	public override void PopUpStageInfo()
	{
		PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIStageInfo>());
	}
	public override void PopUpInviteFriend()
	{
	}

	/// <summary>
	/// Ignores a null window. Otherwise it may show an FTUE mask, registers a show callback, opens
	/// the window through the base class, and then sets HUD items and blur by type. In the riddle
	/// flow it darkens the screen and overrides the HUD again.
	/// </summary>
	public override void PopUpWindow(UIWindow pWindow)
	{
		if (pWindow == null)
			return;

		UIWindow ftuemask = null;

		// The mask appears only when the current FTUE has a pop-window step for this prefab name.
		if (FtueManager.Instance!=null && FtueManager.Instance.HasFtue() && FtueManager.Instance.CurrentFtue.HasPopWindowFtue(pWindow.prefabName))
        {
            ftuemask = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFTUEMask", UIWindowManager.Anchor.Center, false);
			ftuemask.ShowWindow();
        }

		// Registered before base.PopUpWindow so the callback is in place when the window shows.
		pWindow.SetShowWindowCallback(() =>
		{
            if (FtueManager.Instance!=null && FtueManager.Instance.HasFtue())
			{
                // Phase 0 fetches the steps tied to showing the window; ClosePopUpWindow asks for
                // phase 1 when a window hides.
                var items = FtueManager.Instance.CurrentFtue.GetWindowFtue(pWindow.prefabName, 0);

				if (items.Count > 0)
				{
					FtueManager.Instance.ChangeUIParent(true);
					var tmpUIFtue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
					tmpUIFtue.LoadFtueData(items);
					tmpUIFtue.SetShowWindowCallback(() =>
					{
						// The mask stays up until the FTUE window itself has shown.
						ftuemask.HideWindow(true);
					});
					tmpUIFtue.ShowFTUE();
				}
			}
		});

		base.PopUpWindow(pWindow);

		// Branches compare the exact runtime type, so a subclass of a listed window falls to the
		// final else.
		Type wType = pWindow.GetType();

        if (HudManager.Instance != null)
        {
            // Each branch passes a fixed set of eight flags to SetShowItem. Any type not listed
            // hides all HUD items.
            if (
			(wType == typeof(UIGetItem)) ||
			(wType == typeof(UINoMoreHearts))
			|| (wType == typeof(UINoticeAlert))
			)
            {
                HudManager.Instance.SetShowItem(true, true, false, false, false, false, false, false);
            }
			else if ((wType == typeof(UIPetList)) || (wType==typeof(UIChallengeReward)))
            {
                HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
            }
            else if (wType == typeof(UIWeekRankList))
            {
                HudManager.Instance.SetShowItem(false, false, false, true, false, false, false, false);
            }
			else if (wType == typeof(UIPiggyBreak))
			{
				HudManager.Instance.SetShowItem(true, false, false, false, false, false, false, false);
			}
            else if (wType == typeof(UISubscribeReward))
            {
                HudManager.Instance.SetShowItem(false, true, false, false, false, false, false, false);
			}
            else if (wType == typeof(UIChasingReward))
            {
			    HudManager.Instance.SetShowItem(true, true, false, false, false, false, true, false);
            }
            else if (wType == typeof(UICollectionReward))
            {
                HudManager.Instance.SetShowItem(false, true, false, false, false, false, true, false);
            }
            else if (wType == typeof(UIChristmasReward))
            {
                HudManager.Instance.SetShowItem(true, true, false, false, false, false, true, false);
            }
			else if (wType == typeof(UIBuyPetPosition))
			{
			    HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
            }
			else if (wType == typeof(UIArchivement))
			{
				HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
			}
			else if (wType == typeof(UIMission))
			{
				HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
			}
			else if (wType == typeof(UIDailyRewards))
			{
				HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
			}
			else if (wType == typeof(UIStore))
			{
				HudManager.Instance.SetShowItem(true, false, false, false, false, false, false, false);
			}
			else if (wType == typeof(UISocialLoginConnect))
			{
				HudManager.Instance.SetShowItem(true, false, false, false, false, false, false, false);
			}
			else if (wType == typeof(UIBaggage))
			{
				HudManager.Instance.SetShowItem(false, true, false, false, false, false, false, false);
			}
			else if (wType == typeof(UISocial))
			{
				HudManager.Instance.SetShowItem(false, false, false, false, false, false, false, false);
			}
			else if (wType == typeof(UIActivityDraw))
			{
				HudManager.Instance.SetShowItem(true, false, false, false, false, false, false, false);
			}
			else if (wType == typeof(UIDevelopControl))
			{
				HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
			}
            else if (wType == typeof(UIUnlockItem))
            {
                HudManager.Instance.SetShowItem(false, false, false, false, false, false, false, false);
            }
            else
            {
                HudManager.Instance.HideAllItem(false);
            }
        }

		// Set before the blur calls below so that opening the stage info window passes m_bFocus as
		// true.
		if (wType == typeof(UIStageInfo))
		{
			m_bFocus = true;
		}

		// Every branch except UINewItem passes m_bFocus as the second blur argument. UINewItem
		// only changes HUD items and makes no blur call.
		if (wType == typeof(UIComment))
		{
			CameraEffectManager.Singleton.BlurGameArea(false, m_bFocus, true);
		}
		else if (wType == typeof(UIFacebookConnect))
		{
			CameraEffectManager.Singleton.BlurGameArea(true, m_bFocus, false);
		}
		else if (wType == typeof(UIBlockerSelector))
		{
			CameraEffectManager.Singleton.BlurGameArea(false, m_bFocus, true);
		}
		else if (wType == typeof(UIRiddleRetry))
		{
			CameraEffectManager.Singleton.BlurGameArea(true, m_bFocus, false);
		}
		else if (wType == typeof(UIUnlockItem))
		{
			CameraEffectManager.Singleton.BlurGameArea(false, m_bFocus, false);
		}
		else if (wType == typeof(UIActivityDraw))
		{
			CameraEffectManager.Singleton.BlurGameArea(true, m_bFocus, false);
		}
        else if (wType == typeof(UINewItem))
        {
            HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
        }
        else if (wType == typeof(UIComic))
        {
            CameraEffectManager.Singleton.BlurGameArea(false, m_bFocus, false);
        }
		else
		{
			CameraEffectManager.Singleton.BlurGameArea(true, m_bFocus, true);
		}

		// Runs after the HUD block above, so in the riddle flow these choices replace whatever
		// that block chose.
		if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
		{
			UIRiddle.DarkScreen();

			if (wType == typeof(UINoMoreHearts))
			{
				HudManager.Instance.SetShowItem(true, true, false, false, false, false, false, false);
			}
			else if (wType == typeof(UIRiddleReduceTime))
			{
				HudManager.Instance.SetShowItem(true, false, false, false, false, false, false, false);
			}
            else if (wType == typeof(UIUnlockItem))
            {
                HudManager.Instance.SetShowItem(true, false, false, true, false, false, false, false);
            }
			else
            {
                HudManager.Instance.HideAllItem(false);
            }
		}
	}


	/// <summary>
	/// Acts only when a popup is current. Registers a hide callback for phase-1 FTUE steps, clears
	/// the blur, restores the HUD for the app flow, then does type-specific cleanup. Returns the
	/// base result, which OnBackKey treats as "nothing was closed" when false. The base call always
	/// receives false as its second argument.
	/// </summary>
	public override bool ClosePopUpWindow(bool bClose = true, bool bCloseAfterHide = true)
	{
		if (m_popUpWindow != null)
		{
			// This local copy keeps the callback tied to the window being closed, even if
			// m_popUpWindow is reassigned before the hide finishes.
			var tmpwindow = m_popUpWindow;
			m_popUpWindow.SetHideWindowCallback(() =>
			{
				if (FtueManager.Instance!=null && FtueManager.Instance.HasFtue())
			    {

                    var items = FtueManager.Instance.CurrentFtue.GetWindowFtue(tmpwindow.prefabName, 1);

                    if (items.Count > 0)
                    {
                        FtueManager.Instance.ChangeUIParent(true);
                        var tmpUIFtue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
                        tmpUIFtue.LoadFtueData(items);
                        tmpUIFtue.ShowFTUE();
                    }
				}
			});

			CameraEffectManager.Singleton.BlurGameArea(false, false, false);
			if (HudManager.Instance != null)
			{

				if ((GlobalVars.CurAppFlow == TAppFlow.Map))
				{
					// Map HUD items come back only once no sub windows remain open.
					if (SubWindowCount == 0)
					{
						HudManager.Instance.ShowMapItems();
					}
				}
				else if ((GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen))
				{
					HudManager.Instance.HideAllItem(false);
				}
				else if ((int)(GlobalVars.CurAppFlow) == 0)
				{
                   HudManager.Instance.HideAllItem(false);
				}
				else if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
				{
                    HudManager.Instance.HideAllItem(false);
				    UIRiddle.Back();
				}
                else if (GlobalVars.CurAppFlow == TAppFlow.TreeScreen)
                {
                    HudManager.Instance.SetShowItem(false, false, false, false, false, false, false, false);
                }
				else
                {
                    HudManager.Instance.JustShowMainMenu();
                }

				// Festival mode overrides whatever the flow branch chose.
				if (FestivalManager.Instance.isFestivalMode)
				{
					HudManager.Instance.HideAllItem(false);
				}
			}

			// m_popUpWindow still refers to the closing window here, because the base close runs
			// last.
			if (m_popUpWindow.GetType() == typeof(UIStageInfo))
			{
				m_bFocus = false;
			}
			if (m_popUpWindow.GetType() == typeof(UIBlockerSelector))
			{
				CameraEffectManager.Singleton.EndBlurRapid();
				if (GlobalVars.UseSFX)
					AudioController.Play("BoardOut");
			}
			if (m_popUpWindow.GetType() == typeof(UIComment))
			{
				CameraEffectManager.Singleton.EndBlurRapid();
				if (GlobalVars.UseSFX)
					AudioController.Play("BoardOut");
			}
		}

		// Called after the type checks above, since those read m_popUpWindow.
		return base.ClosePopUpWindow(bClose, false);
	}

	/// <summary>
	/// Registers this object as LoginState.Instance and looks up the loading panel by name. If no
	/// such object exists, the field stays null and no removal is ever attempted.
	/// </summary>
	public override void OnCreate()
	{
		base.OnCreate();

		LoginState.Instance = this;

		m_loadingPanel = GameObject.Find("LoadingPanel");
	}

	/// <summary>
	/// Loads map FTUE data and records the ShowLogin starter step before any flow-specific setup.
	/// </summary>
	public override void DoInitState()
	{
		base.DoInitState();

        if (FtueManager.Instance != null)
        {
            FtueManager.Instance.LoadStageFtue(FtueType.Map);
        }

        GlobalVars.InvokeStarterStep(StarterStep.ShowLogin);

		// In the map flow, the map init check runs before the map and its HUD items are shown. A
		// flow value of 0 leaves the HUD untouched.
		if (GlobalVars.CurAppFlow == TAppFlow.Map)
		{
			Initor.CheckMapInit();
			MapController.Instance.Show();
            HudManager.Instance.ShowMapItems();
		}
		else if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen)
		{
            HudManager.Instance.HideAllItem(true);
		}
        else if ((int)(GlobalVars.CurAppFlow) != 0)
        {
            HudManager.Instance.JustShowMainMenu();
        }

		if (FestivalManager.Instance.isFestivalMode)
		{
			HudManager.Instance.HideAllItem(false);
		}

		// Clears any leftover blur and restores normal game speed and focus, whatever state the
		// previous flow left behind.
		CameraEffectManager.Singleton.EndBlurRapid();
		CapsConfig.Instance.GameSpeed = 1.0f;
		m_bFocus = false;

        // Achievements are refreshed only when more than one stage is available.
        if (ArchivementManager.Instance != null && LocalUser.Current.StageAvailableCount > 1)
		{
            ArchivementManager.Instance.RefreshArchivement();
		}
	}

	/// <summary>
	/// The map controller is driven from here only in the map flow.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if (GlobalVars.CurAppFlow == TAppFlow.Map && MapController.Instance != null)
		{
		    MapController.Instance.Update();
		}

		// The field stays non-null for one second after removal starts, so the counter keeps
		// rising past 4. Because the check is for equality, removal triggers exactly once, on the
		// fourth frame.
		if (m_loadingPanel != null)
		{
			m_updateCount++;
			if (m_updateCount == 4)
			{
				RemoveLoadingPanel();
			}
		}
	}


	/// <summary>
	/// Removes the panel if the state is leaving before the fourth-frame removal in Update.
	/// </summary>
	public override void DoDeInitState()
	{
		base.DoDeInitState();

		if (m_loadingPanel != null)
		{
			RemoveLoadingPanel();
		}
	}
	/// <summary>
	/// Starts the alpha tween, then after one second destroys the panel, clears the application's
	/// loading head and bar references, unloads unused assets and nulls the field.
	/// </summary>
	protected override void RemoveLoadingPanel()
	{
		m_loadingPanel.GetComponent<TweenAlpha>().PlayForward();

		Timer.AddDelayFunc(1.0f, delegate
		{
			GameObject.Destroy(m_loadingPanel);
			Match3Application.Singleton.m_loadingHead = null;
            Match3Application.Singleton.m_loadingBar = null;
			Resources.UnloadUnusedAssets();
			m_loadingPanel = null;
		});
	}
	/// <summary>
	/// Each guard below returns without acting, and the first match wins, so their order decides
	/// which window handles the key. Some visible windows get their own back handling. If nothing
	/// intercepts, the top popup is closed, or failing that a visible screen is closed or a quit
	/// confirm is shown.
	/// </summary>
	override public void OnBackKey()
	{
		base.OnBackKey();

		#region 返回键屏蔽
		if (GlobalVars.IsLoading)
		{
			return;
		}
		//游戏未开始不对返回进行响应
		if (!Match3Application.Singleton.LoadingFinished)
		{
			return;
		}

		if (GlobalVars.LockBackButton)
		{
			return;
		}

		if (GlobalVars.CurAppFlow == TAppFlow.Map)
		{
            // In the map flow, the key is blocked during FTUE windows, the map FTUE, a notice
            // alert or a new-item window.
            if (UIWindowManager.Singleton.IsVisible<UIFTUENew>())
            {
                return;
            }

			if (GlobalVars.InMapFTUE)
			{
				return;
			}

            if (UIWindowManager.Singleton.IsVisible<UINoticeAlert>())
            {
                return;
            }

            if (UIWindowManager.Singleton.IsVisible<UINewItem>())
            {
                return;
            }
		}
		#endregion

		// An expanded main menu is collapsed first, and that uses up the key press.
		if (HudManager.Instance != null && HudManager.Instance.IsMainMuneShowingExtend)
		{
			HudManager.Instance.OnMainBtn();
			return;
		}

		if (UIWindowManager.Singleton.IsVisible<UIGift>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIGift>().OnBack();
			return;
		}

		// The social login window is checked only when its adapter has been created.
		if (SocialLoginManager.Instance.HasCreatedSocialLoginAdapter()
			&& UIWindowManager.Singleton.GetUIWindow<UISocialLoginConnect>().Visible)
		{
			return;
		}

		//绘本内点击返回键需屏蔽第一次back事件
		if (UIWindowManager.Singleton.IsVisible<UIStory>())
        {
            return;
        }
        //改名窗口返回至打开前一页
        if (UIWindowManager.Singleton.IsVisible<UIChangeName>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIChangeName>().OnBack();
            return;
        }
        #region 礼包引导菜单
		if (UIWindowManager.Singleton.IsVisible<UIGiftGuide>())
		{
			if (UIWindowManager.Singleton.GetUIWindow<UIGiftGuide>().NeedGetReward())
			{
				return;
			}
		}
        #endregion

		//特殊情况，礼包的时候不需要关闭窗口排除
		if (UIWindowManager.Singleton.IsVisible<UIStore>() && UIWindowManager.Singleton.IsVisible<UIGetItem>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIGetItem>().HideWindow(true);
		}

		//特殊情况，个人信息返回金币不关闭个人信息窗口
		if (UIWindowManager.Singleton.IsVisible<UIUserInfo>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIUserInfo>().OnBack();
			return;
		}

		if (UIWindowManager.Singleton.IsVisible<UIMessageBox>())
		{
			UIWindowManager.Singleton.GetUIWindow<UIMessageBox>().OnBackKey();
			return;
		}

		if (m_popUpWindow != null)
		{
			// Matches on the prefab name, so any popup whose name contains this text swallows the
			// key.
			if (m_popUpWindow.prefabName.Contains("UIDownloadProgress"))
			{
				return;
			}
		}

		if (UIWindowManager.Singleton.IsVisible<UITimeStage>())
		{
			// The time-stage window lets the key through only when OpenBackKey returns true.
			if (!UIWindowManager.Singleton.GetUIWindow<UITimeStage>().OpenBackKey())
				return;
		}

		if (UIWindowManager.Singleton.IsVisible<UINewVersion>())
		{
			return;
		}

        if (UIWindowManager.Singleton.IsVisible<UIComic>())
        {
            return;
        }

		// ClosePopUpWindow returns false when no popup was closed, and only then are the screens
		// below checked in order.
		if (!ClosePopUpWindow(true, true))
		{
			if (UIWindowManager.Singleton.IsVisible<UIChallengeList>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().OnBack();
            }
			else if (UIWindowManager.Singleton.IsVisible<UIHalloweenMap>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().OnClickClose();
            }
			else if (UIWindowManager.Singleton.IsVisible<UIChristmasMap>())
			{
				UIWindowManager.Singleton.GetUIWindow<UIChristmasMap>().OnClickClose();
			}
			else if (UIWindowManager.Singleton.IsVisible<UIRiddle>())
            {
                UIWindowManager.Singleton.GetUIWindow<UIRiddle>().HideWindow(true);
            }
			else if (UIWindowManager.Singleton.IsVisible<UIHalloweenMap>())
			{
				UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().HideWindow(true);
			}
			else
            {
				// Data is saved before the quit confirm is shown.
				DB.Save();
                PopUpWindow(UIWindowManager.Singleton.CreateWindow<UIQuitConfirm>());

                // The mission id uses the step's number plus one, padded to three digits: a
                // numeric value of 4 gives "Starter_005_ClickBack".
                if (GlobalVars.m_curStarterStep == StarterStep.ShowLogin)
                {
                    var uuid = string.Format("Starter_{0:D3}_{1}", 
                        (int)GlobalVars.m_curStarterStep + 1, "ClickBack");
					TDGAMission.OnBegin(uuid);
                }
			}
		}	
	}
}
