/*
 * Sets up the match-3 application shell. Init starts tracking and crash reporting, puts the
 * loading panel under the UI root and then runs the base initialization. LoadLocalData,
 * EnterLoading and OnLoadingSteps hook into the base loading sequence, and config tables load at
 * set step numbers. Until loading finishes, DoUpdate only animates the loading head.
 * OnApplicationPause stops music on pause; on resume it picks music by the current app flow and
 * may show a delayed interstitial ad outside gameplay.
 */
#define STANDARD_ADS
using UnityEngine;
using UnityEngine.Analytics;
using System;

public class CookyApplication : Match3Application
{
	public Rect cameraRect;    
    private string wakeUp = string.Empty;
    public CookyApplication()
    {
    }
    
	public override void Init()
    {
        Kochava.Tracker.Config.SetLogLevel(Kochava.DebugLogLevel.trace);
        Kochava.Tracker.Config.SetAppGuid(GameEnviroment.Instance.KochavaAppKey);
        Kochava.Tracker.Initialize();

        BuglyInitor.Init();
		
		Timer.StartTicker(1);
		
		// 加载UI画布
		GameObject rootUI = GameObject.Find("NGUIRootUI");
		
		Timer.LogTick(1, "Loading Step 1");        
        string weatherPanelStr = "LoadingPanel";
        UnityEngine.Object mainPrefeb1 = Resources.Load("UIPerfab/" + weatherPanelStr);
        Timer.LogTick(1, "Loading Step 2");
        // The panel is created and parented to the UI root before base.Init runs, so it is already
        // in the scene during the base initialization.
        GameObject newPanel = GameObject.Instantiate(mainPrefeb1) as GameObject;
        newPanel.transform.parent = rootUI.transform;
		newPanel.transform.localPosition = Vector3.zero;
		newPanel.transform.localScale = Vector3.one;
        newPanel.name = weatherPanelStr;
        
        Timer.LogTick(1, "Loading Step 3");
        base.Init();
		
		AnalyticsEvent.debugMode = true; 
		
		// The map is indexed first by the current skin, then by the editor channel; the result is
		// only logged here.
		GameEnviroment.AnalyticsItem item = GameEnviroment.Instance.m_unityAnalyticsMap[GameEnviroment.Instance.CurSkin][GameEnviroment.Instance.EditorChannel];
		Debug.Log ("Unity Project:" + item.Name + "  id:" + item.Id);

		if (GameEnviroment.Instance.HoldingBannerInGame) {
			GameObject btmAnchor = GameObject.Find ("NGUIRootUI/BottomAnchor");
			Transform tfBanner = UIToolkits.FindChild (btmAnchor.transform, "BannerBar");
			if (tfBanner != null) {
				tfBanner.gameObject.SetActive (true);
				UISprite banner = tfBanner.FindChild<UISprite> ("BannerBar"); 
				// The banner takes 7% of the screen height. For example, a 1920-pixel screen gives
				// a height of 134 and a local y of -134.4.
				banner.height = (int)(0.07f * Screen.height);
				banner.transform.LocalPositionY (-0.07f * Screen.height);
			}
		}

	}

    public override void LoadLocalData()
    {
        base.LoadLocalData();
        // All three start-stage item slots are cleared on every local-data load.
        for (int i = 0; i < 3; i++)
        {
            GlobalVars.StartStageItem[i] = PurchasedItem.None;
        }
        LocalUser.Current.LukyDrawWithGoldCount = DB.GetInt("LukyDrawWithGoldCount");

        // The HasKey check keeps the first time coins fell below 100, so later loads never
        // overwrite that timestamp.
        if (DB.GetInt("Coins") < 100 && !DB.HasKey("LowCoinsTime"))
        {
            DB.SetLong("LowCoinsTime", GlobalVars.TimeNow.Ticks);
        }
    }   

	public override void EnterLoading()
    {
		base.EnterLoading();
		new CookyHudManager();
	}
	
	public override void OnLoadingSteps(int step)
    {
		base.OnLoadingSteps(step);
        // Only steps 1, 4 and 6 do extra work here; all other steps fall through to the base
        // handling alone.
        switch (step)
        {
            case 1:
                Debug.Log("GA Game Version step 2:" + GameEnviroment.Instance.GAVersion);
                new CookyNotification();
                CapsConfig.Instance.LoadHardScores();
                break;
            case 4:
                CapsConfig.Instance.LoadBigGridsData();
                CapsConfig.Instance.LoadHardLevel();
                CapsConfig.Instance.LoadGameDifficultys();
                CapsConfig.Instance.LoadLevelMap();
                CapsConfig.Instance.LoadPayScores();
                CapsConfig.Instance.LoadFailedTime();
                break;
            case 6:
                if (GameEnviroment.Instance.HoldingBannerInGame && GlobalVars.Ads.HasBuyRemoveAds)
                {
                }
                break;
        }
	}

	protected override void OnProgressed(float progress)
	{
		// The head moves along the bar from LoadingProgress, which is read as 0 to 100, not from
		// the progress argument. For example, 50 on a 400-long bar gives loadingStartX + 200.
		m_loadingHead.transform.LocalPositionX (loadingStartX + LoadingProgress/100.0f * loadingBarLength);

    }
	protected override void DoUpdate()
	{
		if(!m_bLoadingFinished)
		{
			float t = 3000 *Time.realtimeSinceStartup;
			// The angle is (-720 * progress - 3000 * seconds) / 100 degrees. That is a constant
			// spin of -30 degrees per second plus -7.2 degrees per progress point.
			m_loadingHead.transform.localRotation = Quaternion.Euler(0, 0,(-720*LoadingProgress-t)/100f);
			return;
		}
		base.DoUpdate();
        if (RiddleManager.Singleton != null)
        {
			RiddleManager.Singleton.Update();
		}       
	}

    void OnRate()
    {
    }

    void OnPromptForRating()
    {
    }
		       
    public override void OnApplicationPause(bool bPause)
    { 
        // Pause events are ignored until initialization has finished.
        if (!GlobalVars.InitFinished)
            return;
        base.OnApplicationPause(bPause);
		if(bPause){
			if (GlobalVars.UseMusic)
			{
				AudioController.StopMusic();
			}
			return;
		}
            
			if (GlobalVars.UseMusic)
            {
				if (GlobalVars.CurAppFlow == TAppFlow.ChallengeScreen)
                {
					AudioController.PlayMusic("ChallengeUI");
				}
                else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
                {
					if(GameLogic.Singleton!=null)
						GameLogic.Singleton.PlayMusic();
				}
                else if (UIWindowManager.Singleton != null && UIWindowManager.Singleton.IsVisible<UIComic>())
                {	
                    AudioController.PlayMusic("StartComic");
				}
                else
                {
					AudioController.PlayMusic("MapMusic");
				}
			}
			
            // The resume ad needs the server flag OpenWeakUpAds set to 1 and an app flow outside
            // the three game modes.
            if(ServerFlag.Instance != null && ServerFlag.Instance.GetIntFlag("OpenWeakUpAds", 0) == 1 && GlobalVars.CurAppFlow != TAppFlow.GameMode_Challenge && GlobalVars.CurAppFlow != TAppFlow.GameMode_Normal && GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
            {
                // wakeUp is a field that is never reset here, so once set it stays "wakeUp" for
                // every later resume.
                if(GameEnviroment.Instance.OpenUpltvCloud){ wakeUp = "wakeUp"; }
				// Remove-ads is checked again inside the callback, half a second later, so the ad
				// decision uses the state at that moment.
				Timer.AddDelayFunc(0.5f,()=>{ 
                    if (!GlobalVars.Ads.HasBuyRemoveAds)
                    {
					if (GlobalVars.Ads.ShowInsertAD(false, wakeUp))
					{
						if(GameEnviroment.Instance.EnableGA)
                            AnalyticsEvent.Custom("Ads:WakeUp");
					}
                    else if (!GlobalVars.Ads.HasBuyRemoveAds && GameEnviroment.Instance.EnableGA)
                    {
						AnalyticsEvent.Custom("Ads:WakeUpFailed");
                    }
					}
				});
            } 
        } 

    }
