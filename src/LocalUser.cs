/*
 * Holds the player's saved progress, currencies, daily-reward and VIP state, and two adaptive
 * scores (difficulty and paying tendency) in one shared instance reached through Current. Fields
 * tagged with CloudSyncFlag carry a cloud key, and some carry upload and download modes; untagged
 * fields stay local. The score, VIP and sentiment methods change a field and then write it through
 * DB under a fixed key, so memory and storage move together. Days are packed as two-digit year *
 * 10000 + month * 100 + day, the form StartVIP, RestartVIP, GetVipDays and CanGetDailyReward all
 * read or write.
 */
using UnityEngine;
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

public class LocalUser
{
    /// <summary>
    /// GetHardLevel, GetPayLevel and InitStatisticsData read their inputs through this instance
    /// rather than through this, so calling them on another LocalUser still sees Current's fields.
    /// </summary>
    public static LocalUser Current = new LocalUser();
    [CloudSyncFlag(CloudKey = "HeadUrl", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string LocalHead = "1";
    [CloudSyncFlag(CloudKey = "Pets", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string Pets; //Pet,PetStar
    [CloudSyncFlag(CloudKey = "PetInChallenge", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string PetsInChallenge;
    [CloudSyncFlag(CloudKey = "Archivements", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public string ArchivementData;
    [CloudSyncFlag(CloudKey = "Sentiment", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public int Sentiment;
    [CloudSyncFlag(CloudKey = "TotalStar", UploadMode = CloudSyncMode.Customer, DownloadMode = CloudSyncMode.Customer)]
    public int TotalStar;
    public StatisticsData GameStatistics;

    /// <summary>
    /// Indexed by the integer value of HardScores; ChangeHardScore treats an entry of 0 as "first
    /// time" and increments it on each counted call, so it must be allocated large enough for every
    /// reason before use.
    /// </summary>
    public int[] HardScoresCountArray;//充值通牒次数上限
    public int IAPTest_UseCoinsIn1_15 = 0;
    public int IAPTest_UseCoinsIn16_30 = 0;
    public int IAPTest_UseCoinsIn31_40 = 0;
    public int IAPTest_FailedCount1_15 = 0;//1-15关使用金币而失败的次数
    public int IAPTest_FailedCount16_30 = 0;
    public int IAPTest_StepChange = 0;//当前关卡玩家最大血量变化
    public bool IAPTest_HideAd = false;//是否隐藏广告
    /// <summary>
    /// Indexed by the integer value of PayScores, with the same first-time and repeat rule as
    /// HardScoresCountArray, applied by ChangePayScore.
    /// </summary>
    public int[] PayScoresCountArray;//付费积分重复触发的次数
    /// <summary>
    /// From here on most tags give only a CloudKey and leave UploadMode and DownloadMode unset.
    /// </summary>
    [CloudSyncFlag(CloudKey = "FinishedStageCount")]
    public int FinishedStageCount = 0;
    [CloudSyncFlag(CloudKey = "AvailabeStage")]
    public int StageAvailableCount = 1;
    [CloudSyncFlag(CloudKey = "NeedMoveHeadToNextStage")]
    public int NeedMoveHeadToNextStage = 0;
    [CloudSyncFlag(CloudKey = "Stars")]
    public int[] StageStars;
    [CloudSyncFlag(CloudKey = "Scores")]
    public int[] StageScores;
    [CloudSyncFlag(CloudKey = "RiddleScores")]
    public int[] RiddleScores;
    [CloudSyncFlag(CloudKey = "RiddleStars")]
    public int[] RiddleStars;
    [CloudSyncFlag(CloudKey = "HasBuyGiftBags")]
    public int[] HasBuyGiftBags;
    [CloudSyncFlag(CloudKey = "HasBuyNewGiftBags")]
    public int[] HasBuyNewGiftBags;
    [CloudSyncFlag(CloudKey = "ChallengeTakePetCount")]
    public int ChallengeTakePetCount = 1;    //战斗时可用宠物的数量
    [CloudSyncFlag(CloudKey = "ChallengeReputation")]
    public int Reputation; //玩家的声望点数
    [CloudSyncFlag(CloudKey = "ChallengeFriendPoint", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
    public int PetPoint;
    [CloudSyncFlag(CloudKey = "LoginGotRewardCount")]
    public int LoginGotRewardCount = 0;
    [CloudSyncFlag(CloudKey = "CurrentMissionID")]
    public int CurMission = 0;
    [CloudSyncFlag(CloudKey = "CurMissionProgress")]
    public int CurMissionProgress = 0;
    [CloudSyncFlag(CloudKey = "VipStartDay")]
    public int VipStartDay = 0;
    [CloudSyncFlag(CloudKey = "VipRewardedDay")]
    public int VipRewardedDay = 0;
    [CloudSyncFlag(CloudKey = "VipGetRewardDay")]
    public int VipGetRewardDay = -1;//领取日期
    [CloudSyncFlag(CloudKey = "DailyRewardedDay")]
    public int DailyRewardedDay = 0;
    [CloudSyncFlag(CloudKey = "DailyGetRewardDay")]
    public int DailyGetRewardDay = -1;//领取日期
    [CloudSyncFlag(CloudKey = "RemoveAD")]
    public int RemoveADS = 0;
    [CloudSyncFlag(CloudKey = "Gold", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
    public int Coins = 0;
    [CloudSyncFlag(CloudKey = "Items", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseClient)]
    public string FreeItems;
    [CloudSyncFlag(CloudKey = "HasPassedChallenge")]
    public int[] HasPassedChallenge;

    [CloudSyncFlag(CloudKey = "displayName", UploadMode = CloudSyncMode.UseClient, DownloadMode = CloudSyncMode.UseServer)]
    public string DisplayName = "Anonymous User";
    /// <summary>
    /// Remaining sentiment actions; CanSentiment and SaveSentimentRecord refuse at 0, and
    /// SaveSentimentRecord spends one and stores it under SentimentChance.
    /// </summary>
    public int SentimentChance = 3;

    /// <summary>
    /// Both scores start at 15; ChangeHardScore keeps HardScore within 0 to 100, while
    /// ChangePayScore only stops PayScore going below 0.
    /// </summary>
    public float HardScore = 15f;
    public float PayScore = 15f;

    [CloudSyncFlag(CloudKey = "RiddleProgress")]
    public int[] RiddleProgress;

    [CloudSyncFlag(CloudKey = "RiddleRewardProgress")]
    public int[] RiddleRewardProgress;

    [CloudSyncFlag(CloudKey = "ActivityLevelRewardGet")]
    public int[] ActivityLevelRewardGet;
    [CloudSyncFlag(CloudKey = "ActivityLevelStartTime")]
    public int ActivityLevelStartTime;

    [CloudSyncFlag(CloudKey = "ActivityPhoneFareProgress")]
    public int ActivityPhoneFareProgress;

    [CloudSyncFlag(CloudKey = "LukyDrawWithGoldCount")]
    public int LukyDrawWithGoldCount;

    public int[] RiddleIsOpening;
    public int[] RiddleOpenCountDown;
    public int[] RiddleAskFriendCount;
    public string RiddleAskedHelpFriends;
    public int StageFTUEFinished;

    public int LastLoginToServerDay;
    public int LoginToServerCountToday;
    public int CurStageNum = 0;
    public long LastWatchChallengeVideoTick;
    public long LastWatchGiftTick;
    public long LastWatchFreeCoinsVideoTick;
    public long LastWatchHeartVideoTick;
    public int LastOpenChallengeUIDay;
    public int LastClickChallengeStartDay;

    public int TotalStep;

    public LocalUser()
    {

    }

    //在这里对分数调整
    public void ChangeHardScore(HardScores reason)
    {
        // With more than 12 available stages, reasons whose values are 2 through 18 are ignored
        // completely: no score change, no count increment and no save.
        if (StageAvailableCount > 12 && (int)reason >= 2 && (int)reason <= 18)
        {
            return;
        }

        // Any exception, such as a reason missing from HardScoresMap or an index past the end of
        // HardScoresCountArray, is logged with the reason, and the remaining steps are skipped.
        try
        {
            float scoreChange = 0;
            // The first occurrence of a reason uses val and later ones use valWhenRepeat; for
            // example, with val 5 and valWhenRepeat 1, three calls add 5, then 1, then 1.
            if (HardScoresCountArray[(int)reason] == 0)
            {
                scoreChange = CapsConfig.Instance.HardScoresMap[reason].val;
            }
            else
            {
                scoreChange = CapsConfig.Instance.HardScoresMap[reason].valWhenRepeat;
            }
            HardScore += scoreChange;
            // The occurrence count is incremented and saved even when the change is zero.
            HardScoresCountArray[(int)reason]++;
            DB.SetIntArray("HardScoresCountArray", HardScoresCountArray);
            // Clamping and saving HardScore happen only when the score actually moved; for
            // example, 98 plus 5 gives 103, which is stored as 100.
            if (scoreChange != 0)
            {
                if (HardScore > 100)
                {
                    HardScore = 100;
                }
                if (HardScore < 0)
                {
                    HardScore = 0;
                }

                DB.SetFloat("HardScore", HardScore);
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError("hard score reason = " + reason + "  " + e.ToString());
        }
    }

    /// <summary>
    /// The checks run in order: Easy is tested first, then the fixed 30 threshold for Master, then
    /// the configured Hard threshold. With example values EasyScore 10 and HardScore 20, a score
    /// below 10 is Easy, 30 or more is Master, 20 to 29.9 is Hard, and anything else is Normal.
    /// More than 100 available stages returns Normal before any score is read.
    /// </summary>
    public HardLevel GetHardLevel()
    {
        if (Current.StageAvailableCount > 100)
        {
            return HardLevel.Normal;//测试阶段
        }
        if (Current.HardScore < CapsConfig.Instance.HardScoresMap[HardScores.EasyScore].val)
        { 
            //easy
            return HardLevel.Easy;
        }
        if (Current.HardScore >= 30f)
        {
            //master
            return HardLevel.Master;
        }
        if (Current.HardScore >= CapsConfig.Instance.HardScoresMap[HardScores.HardScore].val)
        {
            //hard
            return HardLevel.Hard;
        }
        return HardLevel.Normal;
    }

	/// <summary>
	/// The bands are tested in order with a strict less-than, so a score equal to a threshold falls
	/// into the next band up; for example, with MiserScore 10, a PayScore of exactly 10 is not
	/// Miser.
	/// </summary>
	public PayLevel GetPayLevel()
	{
		if (Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.MiserScore].val)
		{
			return PayLevel.Miser;
		}
		
		if (Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.NormalScore].val)
		{
			return PayLevel.Normal;
		}
		
		if (Current.PayScore < CapsConfig.Instance.PayScoresMap[PayScores.PayTrendScore].val)
		{
			return PayLevel.PayTrender;
		}
		
		return PayLevel.Payer;
	}

    /// <summary>
    /// A nonzero payScore replaces the configured amount but still counts as an occurrence of
    /// reason, so a later configured call for that reason uses valWhenRepeat. A payScore of 0 means
    /// "use the config".
    /// </summary>
    public void ChangePayScore(PayScores reason,int payScore = 0)
    {
        try
        {

            float scoreChange = 0;
            if (payScore != 0)
            {
                scoreChange = payScore;
            }
            else
            {
                if (PayScoresCountArray[(int)reason] == 0)
                {
                    scoreChange = CapsConfig.Instance.PayScoresMap[reason].val;
                }
                else
                {
                    scoreChange = CapsConfig.Instance.PayScoresMap[reason].valWhenRepeat;
                }
            }

            PayScore += scoreChange;
            PayScoresCountArray[(int)reason]++;
            DB.SetIntArray("PayScoresCountArray", PayScoresCountArray);

            // Only the lower bound of 0 is enforced here; PayScore has no upper cap, unlike
            // HardScore.
            if (scoreChange != 0)
            {
                if (PayScore < 0)
                {
                    PayScore = 0;
                }
                DB.SetFloat("PayScore", PayScore); 
            }
        }catch (Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }



    /// <summary>
    /// Returns all three VIP fields to their no-VIP values; GetVipDays reads a VipStartDay of 0 as
    /// no VIP and returns -1.
    /// </summary>
    public void EndVIP()
    {
        VipStartDay = 0;
        DB.SetInt("VipStartDay", VipStartDay);
        VipRewardedDay = 0;
        DB.SetInt("VipRewardedDay", VipRewardedDay);
        VipGetRewardDay = -1;
        DB.SetInt("VipGetRewardDay", VipGetRewardDay);
    }

    public void StartVIP()
    {
        // Packs today's server date as two-digit year * 10000 + month * 100 + day, the form
        // RestartVIP and GetVipDays unpack.
        VipStartDay = GlobalVars.ServerTime.Year % 100 * 10000 + GlobalVars.ServerTime.Month * 100 + GlobalVars.ServerTime.Day;
        DB.SetInt("VipStartDay", VipStartDay);
        VipRewardedDay = 0;
        DB.SetInt("VipRewardedDay", VipRewardedDay);
        VipGetRewardDay = -1;
        DB.SetInt("VipGetRewardDay", VipGetRewardDay);
    }

    /// <summary>
    /// Moves the stored start forward in whole months. The loop stops at the first monthly
    /// anniversary at or after the current server time, and the step back of one month lands on the
    /// anniversary before it. Unpacking assumes the year is 2000 plus the stored two digits.
    /// AddMonths clamps to a month's last day, so a start on the 31st can settle on an earlier day
    /// after it passes a shorter month.
    /// </summary>
    public void RestartVIP()
    {
        int year = VipStartDay / 10000;
        int month = (VipStartDay % 10000) / 100;
        int day = VipStartDay % 100;
        DateTime startDay = new DateTime(2000 + year, month, day);
        while (startDay < GlobalVars.ServerTime)
        {
            startDay = startDay.AddMonths(1);
        }
        startDay = startDay.AddMonths(-1);
        VipStartDay = startDay.Year % 100 * 10000 + startDay.Month * 100 + startDay.Day;
        DB.SetInt("VipStartDay", VipStartDay);
    }

	/// <summary>
	/// Returns -1 when VipStartDay is 0, -2 once more than 30 whole days have passed since the
	/// start, and otherwise the whole days elapsed. TimeSpan.Days truncates, and startDay is taken
	/// at midnight.
	/// </summary>
	public int GetVipDays()
	{
        if (VipStartDay == 0)
        {
            return -1;
        }
		int year = VipStartDay / 10000;
		int month = (VipStartDay % 10000) / 100;
		int day = VipStartDay % 100;
		DateTime startDay = new DateTime(2000 + year, month, day);

        TimeSpan a = GlobalVars.ServerTime - startDay;
        if (a.Days > 30)
        {
            return -2;
        }
        return a.Days;
	}

    /// <summary>
    /// Any name containing "User" (case-sensitive) counts as default, including the "User" plus
    /// short id form that GetDisplayName builds and the initial "Anonymous User".
    /// </summary>
    public bool IsDefaultName()
    {
        if(DisplayName == null)
        {
            return true;
        }

        if (DisplayName.Contains("User"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// After a successful social login the name never needs changing, whatever it is.
    /// </summary>
    public bool NeedChangeName()
    {
        if (SocialLoginManager.Instance.CurrentLoginState == SocialLoginState.Success)
        {
            return false;
        }

        return IsDefaultName();
    }

    /// <summary>
    /// The placeholder User0 is replaced with User plus the stored short id once that key exists. A
    /// null or empty name becomes User0, which a later call can upgrade. The field itself is
    /// rewritten, not just the returned value.
    /// </summary>
    public string GetDisplayName()
    {
        if (DisplayName == "User0" && DB.HasKey("UserShortId"))
        {
            DisplayName = "User" + DB.GetString("UserShortId");
        }
        if (string.IsNullOrEmpty(DisplayName))
        {
            DisplayName = "User0";
        }
        return DisplayName;
    }

    /// <summary>
    /// Reads the comma-separated account list stored under HasSetSentiment. An account already in
    /// the list is refused, and while chances remain, an empty list allows any account.
    /// </summary>
    public bool CanSentiment(string otherUserAccount)
    {
        if (SentimentChance == 0)
        {
            return false;
        }
        string sentimentUsers = DB.GetString("HasSetSentiment");
        string[] users = sentimentUsers.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        if (users.Length < 1)
        {
            return true;
        }

        if (users.Contains(otherUserAccount))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only the first time a flag is checked while BaseApplication.LastLoginDay equals
    /// today's day of year, and it records the flag in EveryDayFlag. Later calls with the same flag
    /// return false. When the days differ, it returns false without recording anything. Only the
    /// day of year is compared, not the year.
    /// </summary>
    public bool CheckEveryDayFlag(string flag)
    {
        List<string> flags = DB.GetStringArray("EveryDayFlag").ToList();
        if (BaseApplication.LastLoginDay == GlobalVars.TimeNow.DayOfYear)
        {
            if (flags.Contains(flag))
            {
                return false;
            }
            else
            {
                flags.Add(flag);
                DB.SetStringArray("EveryDayFlag", flags.ToArray());
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when at least one purchase has been made or the stored organic value is 1.
    /// </summary>
    public bool IsHighRoiUser()
    {
        return PaymentManager.PurchaseCount > 0 
            || DB.GetInt("organic") == 1;
    }

    /// <summary>
    /// Compares the last claim day with yesterday, both packed as two-digit year, month and day,
    /// using server time, or local time in offline mode. If the last claim is yesterday or later,
    /// nothing can be claimed and the index stays at DailyRewardedDay. Any exception returns false
    /// with index 1.
    /// </summary>
    public bool CanGetDailyReward(out int rewardIndex)
    {
        bool bCanGetDailyReward = false;
        rewardIndex = 1;
        try
        {
            DateTime check = GameEnviroment.Instance.OffLineMode ? GlobalVars.TimeNow : GlobalVars.ServerTime;
            check = check.AddDays(-1);
            int dayoy = check.Year % 100 * 10000 + check.Month * 100 + check.Day;

            if (DailyGetRewardDay != dayoy)
            {
                if (dayoy <= DailyGetRewardDay)
                {
                    rewardIndex = DailyRewardedDay;
                    bCanGetDailyReward = false;
                    return bCanGetDailyReward;
                }
                // A gap of more than one day jumps to the next multiple of 7, for example 9 + (7 -
                // 2) = 14 and 7 + (7 - 0) = 14; a claim made yesterday instead continues at
                // DailyRewardedDay + 1 below.
                rewardIndex = DailyRewardedDay + (7 -( DailyRewardedDay % 7));
                bCanGetDailyReward = true;
                return bCanGetDailyReward;
            }
            rewardIndex = DailyRewardedDay + 1;
            bCanGetDailyReward = true;
            return bCanGetDailyReward;
        }
        catch (Exception)
        {
            return bCanGetDailyReward;
        }
    }


    /// <summary>
    /// Spends one chance and adds otherUserAccount to the comma-separated HasSetSentiment list;
    /// returns false when no chance remains or the account is already listed.
    /// </summary>
    public bool SaveSentimentRecord(string otherUserAccount)
    {
        if (SentimentChance == 0)
        {
            return false;
        }
        SentimentChance--;
        DB.SetInt("SentimentChance", SentimentChance);

        string sentimentUsers = DB.GetString("HasSetSentiment");
        string[] users = sentimentUsers.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        if (users.Length < 1)
        {
            DB.SetString("HasSetSentiment", otherUserAccount);
            return true;
        }

        if (users.Contains(otherUserAccount))
        {
            return false;
        }
        sentimentUsers = sentimentUsers + "," + otherUserAccount;
        DB.SetString("HasSetSentiment", sentimentUsers);
        return true;
    }

	/// <summary>
	/// Deserializes the stored statistics JSON, or starts a fresh object when the string is null or
	/// empty. In both cases a FinishedStage of 0 is filled from Current.FinishedStageCount. Timer
	/// ticker 0 brackets the work.
	/// </summary>
	public void InitStatisticsData(string statistics)
	{
		Timer.StartTicker (0);
		if (!string.IsNullOrEmpty (statistics))
		{
			GameStatistics = JsonConvert.DeserializeObject<StatisticsData> (statistics);
			if (GameStatistics.FinishedStage == 0)
			{
				GameStatistics.FinishedStage = Current.FinishedStageCount;
			}
		}
		else
		{
			GameStatistics = new StatisticsData ();
			GameStatistics.FinishedStage = Current.FinishedStageCount;
		}
		Timer.LogTick (0, "DeserializeObject GameStatistics");
	}

    /// <summary>
    /// Recomputes TotalStar from scratch, so repeated calls don't accumulate; StageStars must be
    /// non-null, while RiddleStars may be null.
    /// </summary>
    public void SumStars()
    {
        TotalStar = StageStars.Sum();
        if (RiddleStars != null)
        {
            TotalStar += RiddleStars.Sum();
        }
    }
}
