/*
 * Keeps the game's achievement progress. At construction it parses the definition table into
 * ArchivementList and an id-keyed dictionary. It then seeds the local store with a default
 * progress string if none exists, restores saved progress, builds the color lookup, and sets
 * isInitFinished last. Gameplay feeds block counts in through AddEatBlock, and RefreshArchivement
 * compares current statistics with each achievement's current target to mark reached ones as
 * claimable. GetArchivementReward moves up one tier, pays the reward and saves. Progress strings
 * take the form id,progress,getNum,state joined by slashes, and Save, GetArchivementStr,
 * LoadLocalSave and LoadServerData all share that form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static GameRewards;
using UnityEngine;

public class ArchivementManager : BaseManager
{
    /// <summary>
    /// Set to true only in the final completion callback of InitArchivement, after the saved
    /// progress has been applied.
    /// </summary>
    public static bool isInitFinished;
    /// <summary>
    /// Block counts for the current stage, one slot per color, where slot i holds color i+1. Stays
    /// empty until LoadLocalSave appends its zeros.
    /// </summary>
    public List<int> m_eatBlocksInStage = new List<int>();
    /// <summary>
    /// Achievements in table order. This order fixes the order of entries in saved strings and the
    /// order used when counting claimable achievements.
    /// </summary>
    public List<ArchivementData> ArchivementList = new List<ArchivementData>();
    /// <summary>
    /// Recomputed at the end of every RefreshArchivement as the number of entries in CanGetReward
    /// state, including those that were already claimable.
    /// </summary>
    public int CanGetRewardAchivementCount;

    /// <summary>
    /// Keyed by the integer achievement id. Built while parsing the table, so any id absent from
    /// the table is ignored by every loader.
    /// </summary>
    private Dictionary<int, ArchivementData> m_archivement = new Dictionary<int, ArchivementData>();
    /// <summary>
    /// Maps a block color value to its achievement. Filled in LoadLocalSave only for entries whose
    /// Color is not None.
    /// </summary>
    private Dictionary<int, ArchivementData> m_colorToArchivement = new Dictionary<int, ArchivementData>();
    /// <summary>
    /// Set when RefreshArchivement makes something claimable. Update consumes it to save at a
    /// later, quieter moment.
    /// </summary>
    private bool m_needUploadData;

    /// <summary>
    /// Singleton constructor: the first instance registers itself and starts loading, and any
    /// second construction throws. This is why Reload clears Instance before it constructs a new
    /// one.
    /// </summary>
    public ArchivementManager()
    {
        if (Instance == null)
        {
            Instance = this;
            InitArchivement();
        }
        else
        {
            throw new Exception();
        }
    }

    public static ArchivementManager Instance { get; set; }

    /// <summary>
    /// Discards the current instance and builds a fresh one, which parses the table and reads the
    /// store again.
    /// </summary>
    public override void Reload()
    {
        Instance = null;
        isInitFinished = false;
        new ArchivementManager();
    }

    /// <summary>
    /// Zeroes each slot but keeps the list length, so color indexing stays valid between stages.
    /// </summary>
    public void ClearStageRecord()
    {
        for (var index = 0; index < m_eatBlocksInStage.Count; index++) m_eatBlocksInStage[index] = 0;
    }

    /// <summary>
    /// Color value c updates slot c-1, so an uninitialized list or a color of 0 makes the index go
    /// out of range. The stage-once mission receives the running stage total after this addition,
    /// not the increment. Lifetime statistics and the optional activity manager receive only the
    /// increment.
    /// </summary>
    public void AddEatBlock(TBlockColor color, int count = 1)
    {
        m_eatBlocksInStage[(int) color - 1] = m_eatBlocksInStage[(int) color - 1] + count;
        MissionManager.Instance.InvokeMissionCumulative(MissionManager.MissionCase.CollectColors, count, (int) color);
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal) MissionManager.Instance.InvokeMissionOnce(MissionManager.MissionCase.CollectColorsInStage, m_eatBlocksInStage[(int) color - 1], GlobalVars.CurStageNum, (int) color);
        LocalUser.Current.GameStatistics.AddEatBlock(color, count);
        if (ActivityManager.Singleton != null) ActivityManager.Singleton.AddEatBlock(color, count);
    }

    /// <summary>
    /// Two chained RunAsync calls. The first parses the table and builds a default progress string.
    /// Its callback writes that string only when no "ArchivementData" key exists, so existing saves
    /// are never overwritten. It then loads whatever is stored. Loading must run after parsing
    /// because LoadLocalSave looks ids up in m_archivement.
    /// </summary>
    public void InitArchivement()
    {
        var defaultStr = (string) null;
        var archivementContent = ResourceManager.Singleton.LoadTextFile("Archivement");
        BaseApplication.BaseSingleton.RunAsync(() => { defaultStr = LoadLocalArchivementString(archivementContent); }, () =>
        {
            if (!DB.HasKey("ArchivementData")) DB.SetString("ArchivementData", defaultStr);
            var savedStr = DB.GetString("ArchivementData");
            BaseApplication.BaseSingleton.RunAsync(() => { LoadLocalSave(savedStr); }, () => { ArchivementManager.isInitFinished = true; });
        });
    }

    /// <summary>
    /// Reads the table line by line and returns a default save string for the parsed entries, with
    /// each entry's initial progress, getNum and state.
    /// </summary>
    public string LoadLocalArchivementString(string archivementContent)
    {
        using (var input = new StringReader(archivementContent))
        {
            var line = input.ReadLine();
            var defaultStr = string.Empty;
            while (line != null)
            {
                // Any line that contains "//" anywhere is skipped, not only lines that start with
                // it.
                if (line.Contains("//"))
                {
                    line = input.ReadLine();
                }
                else if (string.IsNullOrEmpty(line))
                {
                    line = input.ReadLine();
                }
                else
                {
                    // Tabs and spaces both separate fields, and runs of them collapse, so no field
                    // can contain a space.
                    var fields = line.Split(new[]
                    {
                        "\t",
                        " "
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // Field 0 is never read. A kept line needs at least nine fields or the
                    // indexing below throws.
                    if (fields.Length > 0)
                    {
                        var archivementData = new ArchivementData();
                        archivementData.id = (ArchivementIDEnum) fields[1].ToInt();
                        // In offline mode these four achievements are left out entirely, so they
                        // appear in neither the list, the dictionary nor the save string.
                        if (GameEnviroment.Instance.OffLineMode && (archivementData.id == ArchivementIDEnum.StartChallengeCount || archivementData.id == ArchivementIDEnum.PassChallengeCount || archivementData.id == ArchivementIDEnum.SentimentCount || archivementData.id == ArchivementIDEnum.PetTotalLevelUp))
                        {
                            line = input.ReadLine();
                            continue;
                        }

                        // Targets come from a comma list, so "10,50,100" gives three tiers with
                        // indexes 0 to 2. The last index is the finishing tier everywhere else in
                        // this class.
                        archivementData.targets = fields[2].Split(',').Select(TypeExtend.ToInt).ToList();
                        archivementData.showProgress = fields[3].ToInt() == 1;
                        archivementData.rewards = CapsConfig.TranslateStrToRewards(fields[4]);
                        archivementData.targetImg = fields[5];
                        archivementData.type = (ArchivementType) fields[6].ToInt();
                        archivementData.order = fields[7].ToInt();
                        archivementData.Color = (TBlockColor) fields[8].ToInt();
                        ArchivementList.Add(archivementData);
                        // Dictionary.Add throws if two table lines share an id.
                        m_archivement.Add((int) archivementData.id, archivementData);
                        if (defaultStr.Length > 0) defaultStr += "/";
                        defaultStr = defaultStr + (int) archivementData.id + "," + archivementData.currentProgress + "," + archivementData.getNum + "," + (int) archivementData.state;
                    }

                    line = input.ReadLine();
                }
            }

            return defaultStr;
        }
    }

    /// <summary>
    /// Applies a saved string on top of the parsed defaults. Entries whose id is not in the table
    /// are dropped.
    /// </summary>
    public void LoadLocalSave(string archivementStr)
    {
        if (!string.IsNullOrEmpty(archivementStr))
        {
            var entries = archivementStr.Split(new string[1] {"/"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in entries)
            {
                var fields = entry.Split(',');
                ArchivementData archivementData;
                if (m_archivement.TryGetValue(fields[0].ToInt(), out archivementData))
                {
                    archivementData.currentProgress = fields[1].ToInt();
                    // If the saved progress is past the last tier, it is clamped and marked
                    // Finished. Example: 3 targets and a saved progress of 5 give progress 2,
                    // Finished.
                    if (archivementData.currentProgress > (archivementData.targets.Count - 1))
                    {
                        archivementData.currentProgress = (archivementData.targets.Count - 1);
                        archivementData.state = ArchivementState.Finished;
                    }
                    else
                    {
                        var savedState = (ArchivementState) fields[3].ToInt();
                        // A Finished state saved for a tier below the last is rolled back to
                        // Collecting. Otherwise the numerically larger of the saved and current
                        // state is kept.
                        if (savedState == ArchivementState.Finished && archivementData.currentProgress != (archivementData.targets.Count - 1))
                            archivementData.state = ArchivementState.Collecting;
                        else
                            archivementData.state = (ArchivementState) Math.Max(fields[3].ToInt(), ((int) archivementData.state));
                    }

                    archivementData.getNum = fields[2].ToInt();
                }
            }
        }

        // Runs even when the save string is empty. The color map and the 53 stage slots exist only
        // after this, so calling the method a second time would add duplicates.
        foreach (var colorArchivement in ArchivementList.Where(p => p.Color != TBlockColor.None))
            m_colorToArchivement.Add((int) colorArchivement.Color, colorArchivement);
        for (var index = 1; index < 54; ++index) m_eatBlocksInStage.Add(0);
    }

    /// <summary>
    /// Merges server progress into local progress, then rechecks and saves. An empty string changes
    /// nothing and skips both steps.
    /// </summary>
    public void LoadServerData(string dataStr)
    {
        if (!string.IsNullOrEmpty(dataStr))
        {
            var entries = dataStr.Split(new string[1] {"/"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in entries)
            {
                var fields = entry.Split(',');
                ArchivementData archivementData;
                if (m_archivement.TryGetValue(fields[0].ToInt(), out archivementData))
                {
                    var localProgress = archivementData.currentProgress;
                    var serverProgress = fields[1].ToInt();
                    var serverState = (ArchivementState) fields[3].ToInt();
                    var localState = archivementData.state;
                    // On the same tier, differing states resolve to the larger numeric value, and
                    // matching states keep the larger getNum. Otherwise the state of whichever
                    // side is further ahead wins. Example: local 1/Collecting and server
                    // 2/CanGetReward give 2/CanGetReward.
                    if (serverProgress == localProgress)
                    {
                        if (serverState != localState)
                            archivementData.state = (ArchivementState) Math.Max(((int) serverState), ((int) localState));
                        else
                            archivementData.getNum = Math.Max(archivementData.getNum, fields[2].ToInt());
                    }
                    else if (serverProgress > localProgress)
                    {
                        archivementData.state = serverState;
                    }
                    else
                    {
                        archivementData.state = localState;
                    }

                    // Progress never goes backwards, and anything beyond the last tier is clamped
                    // and finished, as on local load.
                    archivementData.currentProgress = Math.Max(localProgress, serverProgress);
                    if (archivementData.currentProgress > (archivementData.targets.Count - 1))
                    {
                        archivementData.currentProgress = (archivementData.targets.Count - 1);
                        archivementData.state = ArchivementState.Finished;
                    }
                }
            }

            RefreshArchivement();
            Save();
        }
    }

    public ArchivementData GetArchivementById(ArchivementIDEnum id)
    {
        // Uses the indexer, so an id missing from the table, such as one skipped offline, throws
        // KeyNotFoundException.
        return m_archivement[(int) id];
    }

    /// <summary>
    /// Copies current statistics into getNum and turns Collecting entries into CanGetReward once
    /// getNum reaches the target of the current tier. It does nothing unless login succeeded or
    /// offline mode is on, and the statistics exist.
    /// </summary>
    public void RefreshArchivement()
    {
        if ((CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess && !GameEnviroment.Instance.OffLineMode) || LocalUser.Current.GameStatistics == null)
            return;
        // Statistics index i pairs with color i+1, matching the stage slots. The assignment inside
        // the condition updates getNum even when the state is not Collecting. Example: target list
        // [100,500] at progress 1 with 520 eaten marks the entry claimable. Color achievements
        // raise no in-game notice.
        for (var index = 0; index < LocalUser.Current.GameStatistics.TotalEatSomeBlocks.Count; ++index)
        {
            var color = index + 1;
            ArchivementData archivementData = null;
            m_colorToArchivement.TryGetValue(color, out archivementData);
            if (archivementData != null && (archivementData.getNum = LocalUser.Current.GameStatistics.TotalEatSomeBlocks[index]) >= archivementData.targets[archivementData.currentProgress] && archivementData.state == ArchivementState.Collecting)
            {
                archivementData.state = ArchivementState.CanGetReward;
                m_needUploadData = true;
            }
        }

        // Each block below follows one pattern: look the id up, copy one statistic into getNum,
        // compare it with the current tier's target, and on reaching it mark the entry claimable,
        // post a notice and flag a save.
        ArchivementData archivement = null;
        if (m_archivement.ContainsKey(0))
        {
            archivement = m_archivement[0];
            archivement.getNum = LocalUser.Current.FinishedStageCount;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(1))
        {
            archivement = m_archivement[1];
            archivement.getNum = LocalUser.Current.TotalStar;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(2))
        {
            archivement = m_archivement[2];
            archivement.getNum = LocalUser.Current.GameStatistics.ContinuousLoginCount;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(14))
        {
            archivement = m_archivement[14];
            archivement.getNum = LocalUser.Current.GameStatistics.ChallengeStageFinished[5];
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(16))
        {
            archivement = m_archivement[16];
            archivement.getNum = LocalUser.Current.GameStatistics.PetTotalLevel;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(15))
        {
            archivement = m_archivement[15];
            archivement.getNum = LocalUser.Current.GameStatistics.TotalSentiment;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(13))
        {
            archivement = m_archivement[13];
            // Sums every ChallengeStageFinished entry, where the block above read only element 5.
            var challengeStarts = LocalUser.Current.GameStatistics.ChallengeStageFinished;
            archivement.getNum = 0;
            for (var index = 0; index < challengeStarts.Count; ++index) archivement.getNum += challengeStarts[index];
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(19))
        {
            archivement = m_archivement[19];
            // Enumerable.Max needs StageScores to hold at least one element.
            archivement.getNum = LocalUser.Current.StageScores.Max();
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(20))
        {
            archivement = m_archivement[20];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxCombo;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(17))
        {
            archivement = m_archivement[17];
            // A boolean statistic becomes 0 or 1, so a target of 1 is reached once HasPayment is
            // true.
            archivement.getNum = LocalUser.Current.GameStatistics.HasPayment ? 1 : 0;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(18))
        {
            archivement = m_archivement[18];
            archivement.getNum = LocalUser.Current.GameStatistics.HasPayment ? 1 : 0;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(21))
        {
            archivement = m_archivement[21];
            archivement.getNum = LocalUser.Current.GameStatistics.TotalCostGold;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(29))
        {
            archivement = m_archivement[29];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxUseHammerInGame;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(27))
        {
            archivement = m_archivement[27];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatBottle;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(25))
        {
            archivement = m_archivement[25];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatCage;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(24))
        {
            archivement = m_archivement[24];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatColorBomb;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(23))
        {
            archivement = m_archivement[23];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatCream;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(22))
        {
            archivement = m_archivement[22];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatIce;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(26))
        {
            archivement = m_archivement[26];
            archivement.getNum = LocalUser.Current.GameStatistics.MaxOneStepEatTimeBomb;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        if (m_archivement.ContainsKey(28))
        {
            archivement = m_archivement[28];
            archivement.getNum = LocalUser.Current.GameStatistics.LeftZeroStepInGame;
            if (archivement.getNum >= archivement.targets[archivement.currentProgress] && archivement.state == ArchivementState.Collecting)
            {
                archivement.state = ArchivementState.CanGetReward;
                InGameNoticeManager.Instance.AddAchivement(archivement);
                m_needUploadData = true;
            }
        }

        // The count is rebuilt from the full list each time, so it also covers entries that became
        // claimable during earlier refreshes or loads.
        CanGetRewardAchivementCount = 0;
        for (var index = 0; index < ArchivementList.Count; ++index)
            if (ArchivementList[index].state == ArchivementState.CanGetReward)
                CanGetRewardAchivementCount++;
    }

    /// <summary>
    /// Saving is deferred until no loading is in progress and the map screen is active, so claims
    /// flagged during a stage are written afterwards.
    /// </summary>
    public void Update()
    {
        if (!GlobalVars.IsLoading && GlobalVars.CurAppFlow == TAppFlow.Map && m_needUploadData)
        {
            Save();
            m_needUploadData = false;
        }
    }

    /// <summary>
    /// Returns the tier index being claimed before any advance. Below the last tier, the state
    /// returns to Collecting and progress moves up one; at the last tier it becomes Finished.
    /// Example with 3 targets: progress 0 returns 0 and leaves progress 1, while progress 2 returns
    /// 2 and finishes. The refresh afterwards can make the next tier claimable at once.
    /// </summary>
    private int RefreshArchivementState(ArchivementIDEnum id)
    {
        var archivementData = m_archivement[(int) id];
        var currentProgress = archivementData.currentProgress;
        if (archivementData.currentProgress >= archivementData.targets.Count - 1)
            archivementData.state = ArchivementState.Finished;
        else
            archivementData.state = ArchivementState.Collecting;
        if (archivementData.state == ArchivementState.Collecting) ++archivementData.currentProgress;
        RefreshArchivement();
        return currentProgress;
    }

    /// <summary>
    /// Only a CanGetReward entry pays out. The reward list is indexed by tier, so it needs at least
    /// as many items as there are targets. The method saves locally and then calls UploadUserData
    /// after paying.
    /// </summary>
    public bool GetArchivementReward(ArchivementIDEnum id, out RewardValue reward)
    {
        var archivementById = GetArchivementById(id);
        if (archivementById.state == ArchivementState.CanGetReward)
        {
            var rewardindex = RefreshArchivementState(id);
            AddReward(id, rewardindex);
            reward = archivementById.rewards.Items[rewardindex];
            Save();
            CloudLoginManager.Instance.UploadUserData();
            return true;
        }

        reward = null;
        return false;
    }

    private void AddReward(ArchivementIDEnum id, int rewardindex)
    {
        // ResourceSource is set before any payout so the currency changes that follow can read the
        // source.
        GlobalVars.ResourceSource = "Achievement";
        var archivementData = m_archivement[(int) id];
        var rewardValue = archivementData.rewards.Items[rewardindex];
        // Only Gold and PetPoint are paid here. Any other reward type is still returned to the
        // caller but grants nothing in this method.
        switch (rewardValue.Type)
        {
            case GameRewardType.Gold:
                PaymentManager.GetInstance().AddCoins(rewardValue.Value, true);
                TDGAVirtualCurrency.OnReward(rewardValue.Value, "Archivement");
                break;
            case GameRewardType.PetPoint:
                PetManager.Singleton.AddPetPoint(rewardValue.Value);
                break;
        }
    }

    /// <summary>
    /// Writes the same string that GetArchivementStr builds to the store key that InitArchivement
    /// reads.
    /// </summary>
    public void Save()
    {
        var archivementStr = string.Empty;
        foreach (var archivementData in ArchivementList)
        {
            if (archivementStr.Length > 0) archivementStr += "/";
            archivementStr = archivementStr + (int) archivementData.id + "," + archivementData.currentProgress + "," + archivementData.getNum + "," + (int) archivementData.state;
        }

        DB.SetString("ArchivementData", archivementStr);
    }

    public string GetArchivementStr()
    {
        var archivementStr = string.Empty;
        foreach (var archivementData in ArchivementList)
        {
            if (archivementStr.Length > 0) archivementStr += "/";
            archivementStr = archivementStr + (int) archivementData.id + "," + archivementData.currentProgress + "," + archivementData.getNum + "," + (int) archivementData.state;
        }

        return archivementStr;
    }
}
