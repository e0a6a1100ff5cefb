/*
 * Game-wide state shared by the windows, the states and the match-3 logic: where the player is in
 * the app and which stage is played, the settings and counters that Match3Application loads from
 * DB, the cameras, the clocks, the ad adapter, the stage editor's current tool, and the steps that
 * move the player between the map and a game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GlobalVars
{
	private const string STARTER_STEP = "StarterStep";

	public static TAppFlow CurAppFlow;

	/// <summary>
	/// The flow that BackToMap or GotoMap left.
	/// </summary>
	public static TAppFlow LastFlow;

	public static int CurStageNum;

	public static StageData CurStageData;

	public static int JumpStageNum;

	public static int CurBlockerIndex;

	public static PurchasedItem UsingItem;

	public static PurchasedItem FreeStartStageItem = PurchasedItem.None;

	public static PurchasedItem[] StartStageItem = { PurchasedItem.None, PurchasedItem.None, PurchasedItem.None };

	/// <summary>
	/// Where the items granted next come from, for the item analytics.
	/// </summary>
	public static string ResourceSource = string.Empty;

	public static System.Random Seed = new System.Random();

	public static bool InitFinished;

	public static bool IsLoading;

	public static bool LockBackButton;

	public static bool LowMemMode;

	public static bool UseMusic;

	public static bool UseSFX;

	public static int UsePush;

	public static bool UseFTUE;

	public static bool InMapFTUE;

	public static bool UseLevelCommmet;

	public static bool DeveloperMode;

	public static bool AutoJumpStage;

	public static bool VersionUp;

	public static bool HasNewVersion;

	public static bool ArriveNewLevel;

	public static bool NoMoreHeartState;

	public static bool ShutDownSocialConnecting;

	public static int NeedPlayArearTip;

	public static int NeedSaveUserInfo;

	public static int HasComment;

	public static int ABTest;

	public static int UserCode;

	public static int TotalFailedCount;

	public static int LastClientVersionNumber;

	public static int LocalTotalStageCount;

	public static int JoinChallengeDays;

	public static int JoinChallengeTimes;

	public static int LastInvitedFriendsDay;

	public static int GiveFacebookGold;

	public static int LoginTryCount;

	public static float LoginStartTime;

	public static float StartLoadingChallenge;

	/// <summary>
	/// Least seconds between two full-screen ads; a server flag of the same name overrides it.
	/// </summary>
	public static int ShowFullScreenADInterval = 30;

	public static AdsAdapter Ads;

	public static TDGAAccount TDAccount;

	public static GameObject cameraGame;

	public static GameObject cameraMap;

	public static GameObject cameraUI;

	// Stage editor state (GameLogic.Tap reads it when a grid cell is clicked in edit mode).
	public static bool EditStageMode;

	public static EditStageLoadMode StageMode;

	public static TEditState EditState;

	public static string EditStageModeStr = string.Empty;

	public static string EditGridModeStr = string.Empty;

	public static long EditingGrid;

	public static TBlockColor EditingColor;

	public static TSpecialBlock EditingSpecial;

	public static BigGridData EditingBigGrid;

	public static Portal EditingPortal = new Portal();

	public static List<TDirection> EditDir = new List<TDirection>();

	public static bool IsEditingBirth;

	public static List<TSpecialBlock> EditExtendSpecialBirth = new List<TSpecialBlock>();

	public static bool ShowFlagInfo;

	public static bool ShowXYInfo;

	/// <summary>
	/// The furthest funnel step reached, kept in DB; -1 before the first.
	/// </summary>
	public static StarterStep m_curStarterStep
	{
		get { return (StarterStep)DB.GetInt(STARTER_STEP, -1); }
	}

	public static DateTime TimeNow
	{
		get { return DateTime.Now; }
	}

	public static DateTime TimeUtcNow
	{
		get { return DateTime.UtcNow; }
	}

	/// <summary>
	/// The server's UTC clock as the logged-in user last saw it; local UTC before any login.
	/// </summary>
	public static DateTime ServerTime
	{
		get
		{
			if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.CurrentUser != null)
			{
				return CloudLoginManager.Instance.CurrentUser.ServerTime;
			}
			return DateTime.UtcNow;
		}
	}

	/// <summary>
	/// Days on which the game was played (one login day each).
	/// </summary>
	public static int PlayDays
	{
		get { return BaseApplication.TotalLoginCount; }
	}

	public static string GetDeviceId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static void RefreshADInterval()
	{
		ShowFullScreenADInterval = ServerFlag.Instance.GetIntFlag("ShowFullScreenADInterval", ShowFullScreenADInterval);
	}

	/// <summary>
	/// True while a festival activity runs; endDate is then its last day.
	/// </summary>
	public static bool IsFestival(out DateTime endDate)
	{
		FestivalActivity activity = FestivalManager.Instance != null ? FestivalManager.Instance.CurrentActivity : null;
		if (activity != null && activity.IsActive)
		{
			endDate = activity.endDate;
			return true;
		}
		endDate = DateTime.MinValue;
		return false;
	}

	/// <summary>
	/// Reports a funnel step the first time the player gets that far; earlier steps reached later
	/// are not reported again. The step reached is kept in DB.
	/// </summary>
	public static void InvokeStarterStep(StarterStep step)
	{
		if (step <= m_curStarterStep)
		{
			return;
		}
		DB.SetInt(STARTER_STEP, (int)step);
		string mission = string.Format("Starter_{0:D3}_{1}", (int)step + 1, step);
		TDGAMission.OnBegin(mission);
		TDGAMission.OnCompleted(mission);
	}

	/// <summary>
	/// For a player who is past the funnel already: no step is reported any more.
	/// </summary>
	public static void FinishAllStarterStep()
	{
		DB.SetInt(STARTER_STEP, (int)StarterStep.StartChallenge);
	}

	/// <summary>
	/// Leaves a game for the map: the login state, which shows the map, takes over next frame.
	/// </summary>
	public static void BackToMap()
	{
		LastFlow = CurAppFlow;
		CurAppFlow = TAppFlow.Map;
		BaseApplication.BaseSingleton.ChangeStateNextFrame((int)StateEnum.Map);
	}

	/// <summary>
	/// BackToMap under the loading screen; once it is shown, the map tells the story of an area that
	/// has just been reached (MapUI.ShowMapStory), as after the portal to the next area. The map is
	/// entered even when a loading asked for next (FestivalManager.ShowFestivalMap) takes this one's
	/// place.
	/// </summary>
	public static void GotoMap()
	{
		BackToMap();
		UILoading.ShowLoading(() => UILoading.HideLoading(MapUI.Instance.ShowMapStory));
	}

	/// <summary>
	/// Leaves the map for a game: the reverse of MapController.Show.
	/// </summary>
	public static void EnterGame()
	{
		HideMap();
		cameraGame.SetActive(true);
	}

	/// <summary>
	/// First step of logging out to the login screen: the map goes away.
	/// </summary>
	public static void BackToLoginUIStep1()
	{
		HideMap();
	}

	/// <summary>
	/// Second step of logging out to the login screen: the map's pop-ups go away.
	/// </summary>
	public static void BackToLoginUIStep2()
	{
		LoginState.Instance.CloseAllPopUpWindow();
	}

	private static void HideMap()
	{
		if (MapController.Instance == null)
		{
			return;
		}
		MapController.Instance.DeActiveMap();
		MapController.Instance.HideMapObj();
		if (cameraMap != null)
		{
			cameraMap.GetComponent<Camera>().enabled = false;
		}
	}
}
