/*
 * A developer panel whose buttons each read a text input or flip a flag, then overwrite player
 * progress, currency, scores or global switches. Most handlers save the change through DB, and the
 * stage button also uploads user data to the cloud. All click handlers are wired once in OnCreate.
 * OnShow only brings three toggle sprites in line with GlobalVars and the stored "organic" key,
 * and OnHide starts the map tutorial when the tutorial flag is on. State is shared through the
 * LocalUser.Current, GlobalVars and DB singletons, not through instance fields.
 */
using System;
using UnityEngine;

public class UIDevelopControl : UIWindow
{
	public UIDevelopControl()
	{
	}

	public override void OnCreate()
	{
		base.OnCreate();
		this.m_adTrans = base.GetChildComponent<Transform>("AdPanel");
		base.AddChildComponentMouseClick("CancelBtn", delegate
		{
			LoginState.Instance.ClosePopUpWindow(true, false);
		});
		base.AddChildComponentMouseClick("OKBtn4", delegate
		{
			UIInput stageInput = base.GetChildComponent<UIInput>("StageTxt1");
			UIInput starInput = base.GetChildComponent<UIInput>("StarNum");
			// Both the stage field and the star field must be filled; otherwise the click does
			// nothing and the panel stays open.
			if (!string.IsNullOrEmpty(stageInput.value) && !string.IsNullOrEmpty(starInput.value))
			{
				// Stars are capped at 3. A typed stage N means N-1 finished stages, so input 5
				// gives 4 finished stages and makes stage 5 available.
				int stars = Math.Min(3, starInput.value.ToInt());
				int stage = stageInput.value.ToInt() - 1;
				// A typed stage of 13 or lower (stage value 12 or less) also resets the three
				// gift-guide keys.
				if (stage <= 12)
				{
					DB.SetInt("GiftGuidStage", 4);
					DB.SetInt("GiftGuidProgress", 0);
					DB.SetInt("GetGiftGuidReward", 0);
				}
				// The finished count is clamped to the total stage count. When every stage is
				// finished there is no next stage, so the available count equals the finished
				// count instead of finished + 1.
				LocalUser.Current.FinishedStageCount = Math.Min(CapsConfig.TotalStageCount, stage);
				if (LocalUser.Current.FinishedStageCount == CapsConfig.TotalStageCount)
				{
					LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount;
				}
				else
				{
					LocalUser.Current.StageAvailableCount = LocalUser.Current.FinishedStageCount + 1;
				}
				// From here on, stage holds the available stage, which is the target for the map
				// lookup and scroll below.
				stage = LocalUser.Current.StageAvailableCount;
				// Every finished stage gets a fixed score of 99999 and the entered star count.
				// Every later stage is zeroed, so no results remain beyond the new progress.
				for (int i = 0; i < CapsConfig.TotalStageCount; i++)
				{
					if (i < LocalUser.Current.FinishedStageCount)
					{
						LocalUser.Current.StageScores[i] = 99999;
						LocalUser.Current.StageStars[i] = stars;
					}
					else
					{
						LocalUser.Current.StageScores[i] = 0;
						LocalUser.Current.StageStars[i] = 0;
					}
				}
				// StageFTUEFinished is set to the finished count, and then the score and star
				// arrays and both counts are written to DB.
				LocalUser.Current.StageFTUEFinished = LocalUser.Current.FinishedStageCount;
				DB.SetIntArray("StageScores", LocalUser.Current.StageScores);
				DB.SetIntArray("StageStars", LocalUser.Current.StageStars);
				DB.SetInt("StageAvailableCount", LocalUser.Current.StageAvailableCount);
				DB.SetInt("FinishedStageCount", LocalUser.Current.FinishedStageCount);
				GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
				CloudLoginManager.Instance.CurrentUser.ClearCustomerData(false);
				CloudLoginManager.Instance.UploadUserData(null, null);
				// The map area is looked up for the available stage. The map then switches to that
				// area and scrolls to the stage.
				int mapAreaIndex = MapController.Instance.GetMapAreaIndex(stage);
				ArchivementManager.Instance.RefreshArchivement();
				MapController.Instance.ChangeMapArea(mapAreaIndex, true);
				MapController.Instance.MoveToStage(stage, null);
				// Only the stage field is cleared; the star field keeps its text.
				stageInput.value = string.Empty;
				LoginState.Instance.ClosePopUpWindow(true, false);
			}
		});
		base.AddChildComponentMouseClick("OKBtn1", delegate
		{
			UIInput areaInput = base.GetChildComponent<UIInput>("StageTxt");
			if (!string.IsNullOrEmpty(areaInput.value))
			{
				// The area number is clamped to the range 1 to TotalStageCount/40, with each area
				// taken as 40 stages. With 200 stages, input 9 becomes 5, which shows area index 4
				// and scrolls to stage 161.
				int mapArea = areaInput.value.ToInt();
				if (mapArea <= 1)
				{
					mapArea = 1;
				}
				int mapAreaCount = CapsConfig.TotalStageCount / 40;
				if (mapAreaCount < mapArea)
				{
					mapArea = mapAreaCount;
				}
				MapController.Instance.ChangeMapArea(mapArea - 1, true);
				MapController.Instance.MoveToStage((mapArea - 1) * 40 + 1, null);
			}
		});
		base.AddChildComponentMouseClick("OKBtn2", delegate
		{
			UIInput input = base.GetChildComponent<UIInput>("GoldTxt");
			if (!string.IsNullOrEmpty(input.value))
			{
				// Adds the typed number of coins and clears the field, so a second click grants
				// nothing until a new value is typed.
				PaymentManager.GetInstance().AddCoins(input.value.ToInt(), true);
				input.value = string.Empty;
			}
		});
		base.AddChildComponentMouseClick("OKBtn3", delegate
		{
			UIInput input = base.GetChildComponent<UIInput>("PetPointTxt");
			if (!string.IsNullOrEmpty(input.value))
			{
				PetManager.Singleton.AddPetPoint(input.value.ToInt());
				input.value = string.Empty;
			}
		});
		base.AddChildComponentMouseClick("OKBtn5", delegate
		{
			UIInput input = base.GetChildComponent<UIInput>("HardScoreTxt");
			if (!string.IsNullOrEmpty(input.value))
			{
				// Overwrites the hard-level score instead of adding to it.
				LocalUser.Current.HardScore = input.value.ToInt();
				DB.SetFloat("HardScore", LocalUser.Current.HardScore);
				input.value = string.Empty;
			}
		});
		base.AddChildComponentMouseClick("OKBtn6", delegate
		{
			UIInput input = base.GetChildComponent<UIInput>("AdSpaceTxt");
			if (!string.IsNullOrEmpty(input.value))
			{
				// Changes the full-screen ad interval in GlobalVars only; unlike most other
				// fields, this value is not written to DB.
				GlobalVars.ShowFullScreenADInterval = input.value.ToInt();
				input.value = string.Empty;
			}
		});
		base.AddChildComponentMouseClick("TestABtn", delegate
		{
			// Selects variant A: stores ABTest 0, switches to the normal load mode and reloads the
			// current stage data with that mode before closing.
			GlobalVars.ABTest = 0;
			DB.SetInt("ABTest", GlobalVars.ABTest);
			GlobalVars.StageMode = EditStageLoadMode.Normal;
			GlobalVars.CurStageData = StageData.CreateStageData();
			GlobalVars.CurStageData.LoadCurrentStage();
			LoginState.Instance.ClosePopUpWindow(true, false);
		});
		base.AddChildComponentMouseClick("TestBBtn", delegate
		{
			// Same steps as TestABtn but for variant B. Here the mode is set before the DB write,
			// which does not change the outcome.
			GlobalVars.ABTest = 1;
			GlobalVars.StageMode = EditStageLoadMode.TestB;
			DB.SetInt("ABTest", GlobalVars.ABTest);
			GlobalVars.CurStageData = StageData.CreateStageData();
			GlobalVars.CurStageData.LoadCurrentStage();
			LoginState.Instance.ClosePopUpWindow(true, false);
		});
		base.AddChildComponentMouseClick("FtueOpen", delegate
		{
			// Flips the tutorial flag. The flag only acts when the panel hides, where OnHide
			// starts the map tutorial if it is on.
			GlobalVars.UseFTUE = !GlobalVars.UseFTUE;
			if (GlobalVars.UseFTUE)
			{
				base.GetChildComponent<UIButton>("FtueOpen").normalSprite = "BtnCheck";
			}
			else
			{
				base.GetChildComponent<UIButton>("FtueOpen").normalSprite = "BtnCheckDisable";
			}
		});
		base.AddChildComponentMouseClick("OKBtn7", delegate
		{
			UIInput input = base.GetChildComponent<UIInput>("MissionTxt");
			int missionId = input.value.ToInt();
			MissionManager.Instance.ChangeMission(missionId);
		});
		base.AddChildComponentMouseClick("ClearDataBtn", delegate
		{
			// One callback only closes the panel. The other clears the cloud user, and only in
			// that clear's completion callback deletes every DB key, saves and quits the
			// application.
			UIMessageBox.ShowConfirm("清除服务器进程?", true, delegate
			{
				LoginState.Instance.ClosePopUpWindow(true, false);
			}, delegate
			{
				CloudStore.Instance.CurrentUser.Clear(delegate
				{
					DB.DeleteAll();
					DB.Save();
					Application.Quit();
				}, null);
			}, "取消", "确认", "通知");
		});
		base.AddChildComponentMouseClick("OKBtn8", delegate
		{
			UIInput input = base.GetChildComponent<UIInput>("ChallengeDay");
			DateTime dateTime = DateTime.MinValue;
			// Logs the challenge stage string for the parsed date; text that does not parse is
			// ignored.
			if (DateTime.TryParse(input.value, out dateTime))
			{
				Debug.Log(ChallengeManager.GetChallengeStageStr(dateTime));
			}
		});
		base.AddChildComponentMouseClick("OpenAutoJumpBtn", delegate
		{
			GlobalVars.AutoJumpStage = !GlobalVars.AutoJumpStage;
			if (GlobalVars.AutoJumpStage)
			{
				base.GetChildComponent<UIButton>("OpenAutoJumpBtn").normalSprite = "switch-on";
			}
			else
			{
				base.GetChildComponent<UIButton>("OpenAutoJumpBtn").normalSprite = "switch-off";
			}
		});
		base.AddChildComponentMouseClick("SetOrganic", delegate
		{
			// Toggles the stored organic key between 0 and 1, where any value other than 1 counts
			// as off. It then reads the key back from DB to choose the sprite.
			int organic = DB.GetInt("organic");
			if (organic == 1)
			{
				DB.SetInt("organic", 0);
			}
			else
			{
				DB.SetInt("organic", 1);
			}
			organic = DB.GetInt("organic");
			if (organic == 1)
			{
				base.GetChildComponent<UIButton>("SetOrganic").normalSprite = "switch-on";
			}
			else
			{
				base.GetChildComponent<UIButton>("SetOrganic").normalSprite = "switch-off";
			}
		});
	}

	public override void OnShow()
	{
		base.OnShow();
		// Each time the panel opens, the three toggle sprites are set to match the current flag
		// values.
		if (GlobalVars.UseFTUE)
		{
			base.GetChildComponent<UIButton>("FtueOpen").normalSprite = "Radio_Open";
		}
		else
		{
			base.GetChildComponent<UIButton>("FtueOpen").normalSprite = "Radio_Close";
		}
		if (GlobalVars.AutoJumpStage)
		{
			base.GetChildComponent<UIButton>("OpenAutoJumpBtn").normalSprite = "switch-on";
		}
		else
		{
			base.GetChildComponent<UIButton>("OpenAutoJumpBtn").normalSprite = "switch-off";
		}
		int organic = DB.GetInt("organic");
		if (organic == 1)
		{
			base.GetChildComponent<UIButton>("SetOrganic").normalSprite = "switch-on";
		}
		else
		{
			base.GetChildComponent<UIButton>("SetOrganic").normalSprite = "switch-off";
		}
	}

	public override void OnHide()
	{
		base.OnHide();
		// The tutorial start waits until the panel hides, so turning FtueOpen on and closing the
		// panel starts the map tutorial.
		if (GlobalVars.UseFTUE)
		{
			MapController.Instance.StartMapFtue();
		}
	}

	private Transform m_adTrans;

	private TelviDor.AdPlatform m_currentAdPlatform;
}
