/*
 * Loads the tutorial table from the "Ftue" config into FtueMap, keyed as "stage_typeId". It tracks
 * load state and which sequence is current. The first instance registers itself as Instance and
 * starts loading. LoadStageFtue picks the current sequence for the current stage, skipping ones
 * whose stored finished stage has been reached. HasFtue then decides whether it should play, and
 * FinishedFtue marks it done in memory and in DB.
 */
using System.Collections.Generic;
using UnityEngine;

public class FtueManager : BaseManager
{
    public static FtueManager Instance;
    /// <summary>
    /// This starts at Waiting, the first enum member, so the first InitFtue begins an asynchronous
    /// read.
    /// </summary>
    private LoadingProgress loadingProgress;
    private ConfigOperator m_config;
    private FtueProgress m_ftueProgress;

    public FtueManager()
    {
        // Later constructions while Instance is set neither register nor load.
        if (Instance == null)
        {
            Instance = this;
            this.InitFtue();
        }
    }

    public FtueProgress CurrentFtue
    {
        get
        {
            return this.m_ftueProgress;
        }
    }

    public Dictionary<string, FtueProgress> FtueMap { get; set; }

    public override void Reload()
    {
        // Instance is cleared first so that the new object registers itself and loads again from
        // Waiting.
        Instance = null;
        new FtueManager();
    }

    public bool InitFtue()
    {
        this.m_config = new ConfigOperator("Ftue");
        // A pending reload reads synchronously and finishes within the call.
        if (this.loadingProgress == LoadingProgress.NeedReload)
        {
            this.FtueMap = this.m_config.ReadAs<Dictionary<string, FtueProgress>>();
            foreach (FtueProgress progress in this.FtueMap.Values)
            {
                // With StageAvailableCount 5, a sequence with triggerStage 3 is marked finished,
                // but one with triggerStage 5 is not.
                if (progress.triggerStage < LocalUser.Current.StageAvailableCount)
                {
                    progress.finished = true;
                }
            }
            this.loadingProgress = LoadingProgress.Finished;
            return true;
        }
        if (this.loadingProgress == LoadingProgress.Waiting)
        {
            this.loadingProgress = LoadingProgress.Loading;
            // FtueMap stays unset until this callback runs. Callers can poll IsLoadingFinished
            // before they use it.
            this.m_config.ReadAsyncAs<Dictionary<string, FtueProgress>>(delegate (object obj) {
                this.FtueMap = (Dictionary<string, FtueProgress>) obj;
                foreach (FtueProgress progress in this.FtueMap.Values)
                {
                    if (progress.triggerStage < LocalUser.Current.StageAvailableCount)
                    {
                        progress.finished = true;
                    }
                }
                this.loadingProgress = LoadingProgress.Finished;
            });
            return true;
        }
        // While Loading or Finished, nothing is read again.
        return false;
    }

    public static void SetNeedReload()
    {
        // Requires Instance to exist. The next InitFtue call will then read synchronously.
        Instance.loadingProgress = LoadingProgress.NeedReload;
    }

    public static bool IsNeedReload()
    {
        return (Instance.loadingProgress == LoadingProgress.NeedReload);
    }

    public static bool IsLoadingFinished()
    {
        return ((Instance != null) && (Instance.loadingProgress == LoadingProgress.Finished));
    }

    public bool CurrentIs(FtueType type)
    {
        return ((this.CurrentFtue != null) && (this.CurrentFtue.ftueType == type));
    }

    public void FinishedFtue()
    {
        if (this.CurrentFtue != null)
        {
            this.CurrentFtue.finished = true;
            this.SetFtueFinishedStage(this.CurrentFtue.ftueType, this.CurrentFtue.triggerStage);
        }
    }

    public void SetFtueFinishedStage(FtueType type, int state)
    {
        // The key is built from the numeric type, e.g. "FtueType_2".
        DB.SetInt("FtueType_" + type.ToInt(), state);
    }

    public void ClearFtue()
    {
        this.m_ftueProgress = null;
    }

    public int GetFtueFinishedStage(FtueType type)
    {
        // With UseFTUE set, every type reads as finished stage 0, so stored progress never hides a
        // sequence.
        if (GlobalVars.UseFTUE)
        {
            return 0;
        }
        if (DB.HasKey("FtueType_" + type.ToInt()))
        {
            return DB.GetInt("FtueType_" + type.ToInt());
        }
        return 0;
    }

    public bool HasFtue()
    {
        if (this.CurrentFtue == null)
        {
            return false;
        }
        if (GlobalVars.UseFTUE)
        {
            return true;
        }
        if (this.CurrentFtue.finished)
        {
            return false;
        }
        // Sequences flagged checkNet, when online, play only after a successful cloud login.
        // Offline mode skips the check.
        if (this.CurrentFtue.checkNet && !GameEnviroment.Instance.OffLineMode)
        {
            return (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess);
        }
        return true;
    }

    public bool StageHasFtueData(int stage, FtueType type)
    {
        return (this.GetFtueData(stage, type) != null);
    }

    public void LoadStageFtue(FtueType type)
    {
        if (GlobalVars.UseFTUE)
        {
            this.m_ftueProgress = null;
        }
        // The current sequence is kept if it is unfinished and of the requested type.
        if (((this.m_ftueProgress == null) || this.m_ftueProgress.finished) || (this.m_ftueProgress.ftueType != type))
        {
            this.m_ftueProgress = this.GetFtueData(GlobalVars.CurStageNum, type);
        }
        // With a stored finished stage of 4 and triggerStage 3, the sequence is dropped.
        if (!GlobalVars.UseFTUE && ((this.m_ftueProgress != null) && (this.GetFtueFinishedStage(type) >= this.m_ftueProgress.triggerStage)))
        {
            this.m_ftueProgress = null;
        }
    }

    private FtueProgress GetFtueData(int stage, FtueType type)
    {
        int typeId = type.ToInt();
        // Stage 12 with type id 1 looks up "12_1". This needs FtueMap to be loaded.
        if (this.FtueMap.ContainsKey(stage + "_" + typeId))
        {
            return this.FtueMap[stage + "_" + typeId];
        }
        return null;
    }

    public void OnPress(string uiwindowname)
    {
        // The window name is not used. The press always goes to UIFTUENew.
        UIWindowManager.Singleton.GetUIWindow<UIFTUENew>().OnFtuePress();
    }

    public void ChangeUIParent(bool toNgui = false)
    {
        UIFTUENew ftueWindow = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
        Transform centerAnchor = null;
        // Reparents the tutorial window under the CenterAnchor of either the UI root or the
        // game-area root. It then resets scale and position so the window sits at that anchor's
        // centre.
        if (toNgui)
        {
            centerAnchor = GameObject.Find("NGUIRootUI").transform.FindComponent<Transform>("CenterAnchor");
            ftueWindow.mUIObject.transform.parent = centerAnchor;
            NGUITools.MarkParentAsChanged(ftueWindow.mUIObject);
        }
        else
        {
            centerAnchor = GameObject.Find("NGUIRootGameArea").transform.FindComponent<Transform>("CenterAnchor");
            ftueWindow.mUIObject.transform.parent = centerAnchor;
            NGUITools.MarkParentAsChanged(ftueWindow.mUIObject);
        }
        ftueWindow.mUIObject.transform.localScale = new Vector3(1f, 1f, 1f);
        ftueWindow.mUIObject.transform.localPosition = Vector3.zero;
    }

    public enum LoadingProgress
    {
        Waiting,
        Loading,
        Finished,
        NeedReload
    }
}
