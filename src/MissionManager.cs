/*
 * Loads mission rows from the "Mission" text resource into a map keyed by ID, then restores the
 * current mission ID and its event counter from DB so that one mission is current at a time. Game
 * code reports events through InvokeMission, InvokeMissionCumulative or InvokeMissionOnce. A
 * matching event either raises the stored counter or re-reads progress derived from user state,
 * and reaching the target marks the mission finished and posts an in-game notice. StartNewMission
 * moves to the next ID with a fresh counter. After each change of mission a SkipOfflineMission
 * loop steps past mission types the current environment can't run. The constructor registers the
 * static Instance and throws if one already exists, so Reload clears it before building a new one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MissionManager:BaseManager
{
	/// <summary>
	/// Mission definitions keyed by ID; filled only by Init.
	/// </summary>
	private Dictionary<int,MissionData> m_missionMap = new Dictionary<int, MissionData>();
	/// <summary>
	/// Highest ID read by Init; used to decide whether the stored mission ID still has a row.
	/// </summary>
	private int m_MaxMissionID;
	
	/// <summary>
	/// Event-counted progress, persisted under "CurMissionProgress"; mission types whose progress
	/// is read from user state ignore it in GetMissionProgress.
	/// </summary>
	private int m_curMissionProgress;
	/// <summary>
	/// Once true, every Invoke method returns false until another mission becomes current.
	/// </summary>
	private bool m_curMissionFinished;
	/// <summary>
	/// Null when no row is left, either past the last ID or after skipping to an ID with no row.
	/// </summary>
	private MissionData m_curMission;
	
	
	public MissionManager ()
	{
		if (Instance == null) {
			Instance = this;
			Init ();
		} else {
			throw new Exception ();
		}
	}
	
	public override void Reload ()
	{
		// The constructor throws while Instance is set, so it has to be cleared first; the new
		// object assigns itself and runs Init again.
		Instance = null;
		new MissionManager ();
	}
	
		
	public static MissionManager Instance {
		get;
		set;
	}
	
	/// <summary>
	/// If missionID has no row, m_curMission is left as it was while the stored ID changes; the
	/// event counter is not reset here.
	/// </summary>
	public void ChangeMission(int missionID)
	{
		LocalUser.Current.CurMission = missionID;
		if (m_missionMap.ContainsKey(LocalUser.Current.CurMission)) {
			m_curMission = m_missionMap [LocalUser.Current.CurMission];
		}

		// Each call moves at most one ID, and the next ID may also be a skipped type, so the loop
		// runs until a mission is kept or none remains.
		while (SkipOfflineMission()) {}

		// A null mission gives false.
		m_curMissionFinished = m_curMission != null && GetCurMissionProgress () >= GetCurMissionTargetProgress ();

		DB.SetInt("CurMission", LocalUser.Current.CurMission);
	}
	
	public MissionData CurMission
	{
		get{
			return m_curMission;
		}
	}
	
	/// <summary>
	/// The numbers match the Type column of the mission file and are compared as ints with
	/// MissionData.Type.
	/// </summary>
	public enum MissionCase
	{
		CollectColorsInStage=0,
		CollectColors=1,
		FinishStageWithStar=2,
		FinishStage=3,
		UseItem=4,
		Challenge=5,
		FinishChallengeStage=6,
		GetStars=7,
		UpgragePet=8,
		UnlockPet=9,
		UsePetSkill=10,
		FriendsCount=11,
		RiddleStageClear=12,
		RiddleBoxOpen=13,
		RiddleSubLevelPass=14,
        ChallengeRankByDay = 15,
	}
	
	public enum MissionJumpTo
	{
		None,
		Stage,
		Challenge,
		UserInfo,
		Social
	}
	
	/// <summary>
	/// One mission row: Values[0] is usually the target, and Values[1] and Values[2] are
	/// type-specific parameters such as a stage, colour, pet or item.
	/// </summary>
	public class MissionData
	{
		public int ID;
		public int Type;
		public int[] Values;
		public GameRewards Rewards;
	}
	
	/// <summary>
	/// Lines starting with "//" and empty lines are skipped; a repeated ID makes Dictionary.Add
	/// throw.
	/// </summary>
	public void Init()
	{
		string missionRawStr = ResourceManager.Singleton.LoadTextFile("Mission");
		if (missionRawStr != string.Empty) {
			using (System.IO.StringReader reader = new System.IO.StringReader (missionRawStr)) {
				string line = reader.ReadLine();
				while (line != null) {
					if (line.StartsWith ("//")) {
						line = reader.ReadLine ();
					} else if (string.IsNullOrEmpty (line)) {
						line = reader.ReadLine ();
					} else {
						// Tabs and spaces both separate columns, so no column can contain a space;
						// for example "5\t3\t10|2" yields ["5","3","10|2"].
						string[] vals = line.Split (new string[]{"\t", " "}, StringSplitOptions.RemoveEmptyEntries);
						if (vals.Length > 0) {
							MissionData data = ReadMissionData (vals);
							m_missionMap.Add (data.ID, data);
							if (data.ID > m_MaxMissionID) {
								m_MaxMissionID = data.ID;
							}
						}

						line = reader.ReadLine ();
					}
				}
			}
		}

	    // The analytics begin event for mission 0 is sent only when no mission has ever been
	    // saved.
	    if (!DB.HasKey("CurMission"))
	    {
			TDGAMission.OnBegin( string.Format("Mission{0:D3}", 0));
	    }

		LocalUser.Current.CurMission = DB.GetInt("CurMission");
		m_curMissionProgress = DB.GetInt("CurMissionProgress");
		if (LocalUser.Current.CurMission <= m_MaxMissionID) {
			m_curMission = m_missionMap [LocalUser.Current.CurMission];
		}

		// Same skip loop as in ChangeMission; when the loop leaves m_curMission null,
		// m_curMissionFinished keeps its default false.
		while (SkipOfflineMission()) {}

		if (m_curMission != null) {
			if (GetCurMissionProgress () < GetCurMissionTargetProgress ()) {
				m_curMissionFinished = false;
			} else {
				m_curMissionFinished = true;
			}
		}
	}
	
	/// <summary>
	/// Example: ["12","0","30,4,2"] gives ID 12 and Type 0 (CollectColorsInStage) with Values
	/// {30,4,2}: target 30, stage 4 and colour 2, as read by the jump and icon code. Rewards are
	/// set only when a fourth column exists. Non-numeric text makes Convert.ToInt32 throw.
	/// </summary>
	public static MissionData ReadMissionData(string[] values)
	{
		if (values.Length > 0) {
			MissionData data = new MissionData ();
			int id = Convert.ToInt32 (values [0]);
			data.ID = id;
			data.Type = Convert.ToInt32 (values [1]);
			string[] missionValues = values[2].Split(new char[]{',','|'});
			data.Values = new int[missionValues.Length];
			for (int i=0; i<data.Values.Length; i++) {
				data.Values[i] = Convert.ToInt32(missionValues[i]);
			}
			if (values.Length>3) {
				data.Rewards = CapsConfig.TranslateStrToRewards(values[3]);
			}
			return data;
		}
		return null;
	}
	
	/// <summary>
	/// Reports the current ID as completed to analytics, then moves to ID+1, resets the counter and
	/// persists both. It returns false when the next ID has no row or skipping leaves none.
	/// Otherwise it returns true, posting a notice at once if derived progress already meets the
	/// target.
	/// </summary>
	public bool StartNewMission()
	{
	    TDGAMission.OnCompleted( string.Format("Mission{0:D3}", LocalUser.Current.CurMission));

		LocalUser.Current.CurMission++;
		m_curMissionProgress = 0;
		DB.SetInt("CurMission", LocalUser.Current.CurMission);
	    DB.SetInt("CurMissionProgress", m_curMissionProgress);
		if (m_missionMap.TryGetValue(LocalUser.Current.CurMission,out m_curMission)){
			while (SkipOfflineMission()) {}
			if (m_curMission == null)
				return false;
	        TDGAMission.OnBegin (string.Format ("Mission{0:D3}", LocalUser.Current.CurMission));
			if (GetCurMissionProgress()<GetCurMissionTargetProgress()){
				m_curMissionFinished = false;
			}else{
				InGameNoticeManager.Instance.AddMission ();
				m_curMissionFinished = true;
			}
			return true;
		}
		else {
			m_curMission = null;
			return false;
		}
	}
	
	/// <summary>
	/// Used for types whose progress is read from user state: the event is only a trigger to
	/// re-check progress. It returns true only on the change to finished.
	/// </summary>
	public bool InvokeMission(MissionCase invokeCase)
	{
		if (!MissionAvailable ())
			return false;
		if (m_curMissionFinished)
			return false;
		if ((int)invokeCase != m_curMission.Type)
			return false;

		if (GetCurMissionProgress() >= GetCurMissionTargetProgress()) {
			m_curMissionFinished = true;
			InGameNoticeManager.Instance.AddMission();
			return true;
		}
		else
			return false;
	}
	
	/// <summary>
	/// Example: Type 4 (UseItem) with Values {5,7}; each InvokeMissionCumulative(UseItem, 1, 7)
	/// adds 1, and the fifth call reaches 5, finishes the mission and returns true.
	/// </summary>
	public bool InvokeMissionCumulative(MissionCase invokeCase, int count=1, int value1=0, int value2=0)
	{
		if (!MissionAvailable ())
			return false;
		if (m_curMissionFinished)
			return false;

		if (IsMatchMission (m_curMission, invokeCase, value1, value2))
			return AddCurMissionProgress (count);

		return false;
	}
	
	/// <summary>
	/// 用于计算累积类mission
	/// </summary>
	/// <returns><c>true</c>, if match mission was ised, <c>false</c> otherwise.</returns>
	/// <param name="missionData">Mission data.</param>
	/// <param name="invokeCase">Invoke case.</param>
	/// <param name="value1">Value1.</param>
	/// <param name="value2">Value2.</param>
	public static bool IsMatchMission(MissionData missionData, MissionCase invokeCase, int value1, int value2)
	{
		// Values[1] and Values[2] act as filters only when present. {10} matches any value1, while
		// {10,3} needs value1 == 3.
		return (missionData != null) && 
			(int)invokeCase == missionData.Type &&
				(missionData.Values.Length <= 1 || missionData.Values[1] == value1) &&
				(missionData.Values.Length <= 2 || missionData.Values[2] == value2);
	}

	/// <summary>
	/// count is treated as a best value reached at once, so progress rises to it instead of adding
	/// to it. Example: progress 4 with count 3 changes nothing; count 9 adds 5.
	/// </summary>
	public bool InvokeMissionOnce(MissionCase invokeCase, int count=1, int value1=0, int value2=0)
	{
		if (!MissionAvailable ())
			return false;
		if (m_curMissionFinished)
			return false;

		if (IsMatchMission (m_curMission, invokeCase, value1, value2)) {
			// A count at or below the current progress adds nothing and returns false.
			int newPogress = Mathf.Max(count, m_curMissionProgress);
			if (newPogress > m_curMissionProgress) {
				return AddCurMissionProgress (newPogress - m_curMissionProgress);
			}
		}

		return false;
	}

	/// <summary>
	/// Callers have already checked that m_curMission is not null. The counter is saved on every
	/// call and is compared with Values[0].
	/// </summary>
	private bool AddCurMissionProgress(int count)
	{
		m_curMissionProgress += count;
		DB.SetInt("CurMissionProgress", m_curMissionProgress);

		if (m_curMissionProgress >= m_curMission.Values[0]) {
			m_curMissionFinished = true;
			// The counter itself is not clamped. For example, 8 + 5 against a target of 10 stores
			// 13, while the user's progress is set to 10.
			LocalUser.Current.CurMissionProgress = m_curMission.Values[0];
			InGameNoticeManager.Instance.AddMission();
			return true;
		} else {
			return false;
		}
	}

	public bool MissionAvailable()
	{
		return m_curMission != null;
	}
	
	public string GetCurMissionTitle()
	{
		// Keys are the prefix plus the ID, e.g. "TxtMissionTitle12"; these getters need a current
		// mission.
		return Localization.Get("TxtMissionTitle" + m_curMission.ID);
	}
	
	public string GetCurMissionContent()
	{
		return Localization.Get("TxtMissionContent"+m_curMission.ID);
	}

	public string GetCurMissionDiscribe()
	{
		return Localization.Get("TxtMissionDiscribe"+m_curMission.ID);
	}
	
	public GameRewards GetCurMissionReward()
	{
		return m_curMission.Rewards;
	}
	
	public int GetCurMissionID()
	{
		return LocalUser.Current.CurMission;
	}
	
	public int GetCurMissionTargetProgress()
	{
		return GetMissionTargetProgress(m_curMission);
	}
	
	/// <summary>
	/// UnlockPet and RiddleStageClear use fixed targets because their Values[0] holds a pet ID or a
	/// riddle index rather than a count.
	/// </summary>
	public static int GetMissionTargetProgress(MissionData mission)
	{
		if (mission.Type == (int)MissionCase.UnlockPet)
			return 1;
		if (mission.Type == (int)MissionCase.RiddleStageClear)
			return 3;

		return mission.Values[0];
	}

	public int GetCurMissionProgress()
	{
		if (m_curMission == null)
			return 0;
		return GetMissionProgress (m_curMission, m_curMissionProgress);
	}
	
	/// <returns>The mission progress.</returns>
	/// <param name="mission">Mission.</param>
	/// <param name="missionProgress">Mission progress.</param>
	public static int GetMissionProgress(MissionData mission, int missionProgress)
	{
		switch (mission.Type) {
		case (int)MissionCase.CollectColorsInStage:
				return missionProgress;
		case (int)MissionCase.CollectColors:
				return missionProgress;

		case (int)MissionCase.FinishStageWithStar:
				// Example: Values {3,5} reads StageStars[4], the stars on stage 5, against target
				// 3; stage numbers are 1-based.
				return LocalUser.Current.StageStars[mission.Values[1]-1];

		case (int)MissionCase.FinishStage:
				return LocalUser.Current.FinishedStageCount;
				
		case (int)MissionCase.UseItem:
				return missionProgress;

		case (int)MissionCase.Challenge:
				return missionProgress;

		case (int)MissionCase.FinishChallengeStage:
				return missionProgress;

		case (int)MissionCase.GetStars:
				return LocalUser.Current.TotalStar;

		case (int)MissionCase.UpgragePet:
				{
					// Progress is the level of the pet in Values[1]; a missing pet gives 0.
					PetObj pet = PetManager.Singleton.GetPetObj((PetEnum)mission.Values[1]);
					if (pet==null)
						return 0;
					return pet.level;
				}

		case (int)MissionCase.UnlockPet:
				{
					PetObj pet = PetManager.Singleton.GetPetObj((PetEnum)mission.Values[0]);
					if (pet == null)
						return 0;
					// Any level above zero counts as unlocked.
					if (pet.level > 0)
						return 1;
					else
						return 0;
				}

		case (int)MissionCase.UsePetSkill:
				return missionProgress;

		case (int)MissionCase.FriendsCount:
				if (CloudLoginManager.Instance.CurrentUser.Friends == null)
					return 0;
				return CloudLoginManager.Instance.CurrentUser.Friends.Count;
		case (int) MissionCase.RiddleStageClear:
				if (LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
					return 0;
				else{
					int index = mission.Values[0];
					// Values[0] is a 1-based riddle index; an index out of range gives 0.
					if (index < 1 || index > LocalUser.Current.RiddleProgress.Length)
						return 0;
					else
						return LocalUser.Current.RiddleProgress[index-1];
				}
		case (int) MissionCase.RiddleBoxOpen:
			if (LocalUser.Current == null || LocalUser.Current.RiddleRewardProgress == null)
				return 0;
			else {
				// Counts entries at or above Values[1]. Example: {2,5,1} with Values[1] = 2 gives
				// 2.
				int targetIndex = mission.Values[1];
				int count = 0;
				for (int i = 0; i < LocalUser.Current.RiddleRewardProgress.Length; i++) {
					if (LocalUser.Current.RiddleRewardProgress [i] >= targetIndex)
						count++;
				}
				return count;
			}
		case (int) MissionCase.RiddleSubLevelPass:
			if (LocalUser.Current == null || LocalUser.Current.RiddleProgress == null)
				return 0;
			else {
				int count = 0;
				// Progress is the sum over all riddle entries.
				for (int i = 0; i < LocalUser.Current.RiddleProgress.Length; i++) {
					count += LocalUser.Current.RiddleProgress [i];
				}
				return count;
			}
        case (int)MissionCase.ChallengeRankByDay:
            return missionProgress;
        
            
		default:
				return missionProgress;
		}
	}
	
	/// <summary>
	/// Colour and pet icons come from the parameter columns; types with no case here, such as
	/// ChallengeRankByDay, return an empty string.
	/// </summary>
	public string GetCurMissionIconName()
	{
		switch (m_curMission.Type) {
		case (int)MissionCase.CollectColorsInStage:
				return "UISingle:" + GameUitil.CollectColorToIcon (((TBlockColor)m_curMission.Values [2]), true);

		case (int)MissionCase.CollectColors:
				return "UISingle:" + GameUitil.CollectColorToIcon (((TBlockColor)m_curMission.Values [1]), true);

		case (int)MissionCase.FinishStageWithStar:
				return "UIBoard:IconStar";

		case (int)MissionCase.FinishStage:
				return "UISingle:pic-userdetails-levels";

		case (int)MissionCase.UseItem:
				// The PurchasedItem enum name becomes the sprite name.
				return "UISingle:"+(PurchasedItem)m_curMission.Values[1];

		case (int)MissionCase.Challenge:
				return "UIBoard:Campain";

		case (int)MissionCase.FinishChallengeStage:
				return "UIBoard:Campain";


		case (int)MissionCase.GetStars:
				return "UIBoard:IconStar";

		case (int)MissionCase.UpgragePet:
				{
					return "UIBackground:Block"+m_curMission.Values[1];
				}

		case (int)MissionCase.UnlockPet:
				{
					return "UIBackground:Block"+m_curMission.Values[0];
				}

		case (int)MissionCase.UsePetSkill:
				return "UIBackground:Block"+m_curMission.Values[1];

		case (int)MissionCase.FriendsCount:
				return "UIBoard:mail";

		case (int) MissionCase.RiddleStageClear:
				return "UIRiddle:Riddle4";

		case (int) MissionCase.RiddleBoxOpen:
				return "UIRiddle:Riddle4";

		case (int) MissionCase.RiddleSubLevelPass:
				return "UIRiddle:Riddle4";


		default:
				return string.Empty;
		}
	}
	
	/// <summary>
	/// stageNumber defaults to 1. A stage jump is returned only when that stage is within
	/// StageAvailableCount; for example stage 12 with 10 available gives None.
	/// </summary>
	public MissionJumpTo GetCurMissionJumpTo(out int stageNumber)
	{
		stageNumber = 1;
		switch (m_curMission.Type) {
		case (int)MissionCase.CollectColorsInStage:
				stageNumber = m_curMission.Values [1];
				if (LocalUser.Current.StageAvailableCount < stageNumber)
					return MissionJumpTo.None;
				return MissionJumpTo.Stage;

		case (int)MissionCase.CollectColors:
				return MissionJumpTo.None;

		case (int)MissionCase.FinishStageWithStar:
				stageNumber = m_curMission.Values [1];
				if (LocalUser.Current.StageAvailableCount < stageNumber)
					return MissionJumpTo.None;
				return MissionJumpTo.Stage;

		case (int)MissionCase.FinishStage:
				// FinishStage uses its target count as the stage to open.
				stageNumber = m_curMission.Values [0];
				if (LocalUser.Current.StageAvailableCount < stageNumber)
					return MissionJumpTo.None;
				return MissionJumpTo.Stage;

		case (int)MissionCase.UseItem:
				return MissionJumpTo.None;

		case (int)MissionCase.Challenge:
				return MissionJumpTo.Challenge;

		case (int)MissionCase.FinishChallengeStage:
				return MissionJumpTo.Challenge;

		case (int)MissionCase.GetStars:
				return MissionJumpTo.None;

		case (int)MissionCase.UpgragePet:
				return MissionJumpTo.UserInfo;

		case (int)MissionCase.UnlockPet:
				return MissionJumpTo.UserInfo;

		case (int)MissionCase.UsePetSkill:
				return MissionJumpTo.Challenge;

		case (int)MissionCase.FriendsCount:
				return MissionJumpTo.Social;
        
		default:
				return MissionJumpTo.None;
		}
	}

	public bool CurrentIsRiddleMission()
	{
        MissionCase caseType = (MissionCase)m_curMission.Type;
        return caseType == MissionCase.RiddleBoxOpen || caseType == MissionCase.RiddleStageClear || caseType == MissionCase.RiddleSubLevelPass;

	}

	/// <summary>
	/// Each call advances at most one ID and returns true only when it did. Challenge, pet and
	/// friend types are skipped when offline or when challenges are off, and riddle types are
	/// skipped when riddle stages are off. The ID is not written to DB here.
	/// </summary>
	private bool SkipOfflineMission()
	{
		if (GameEnviroment.Instance.OffLineMode || !GameEnviroment.Instance.UseChallenge){
			if (m_curMission != null) {
                MissionCase caseType = (MissionCase)m_curMission.Type;
                if (caseType == MissionCase.Challenge || caseType == MissionCase.UpgragePet || caseType == MissionCase.UnlockPet ||
                    caseType == MissionCase.FinishChallengeStage || caseType == MissionCase.UsePetSkill || caseType == MissionCase.FriendsCount)
                {
                    LocalUser.Current.CurMission += 1;
                    if (m_missionMap.ContainsKey(LocalUser.Current.CurMission))
                    {
                        m_curMission = m_missionMap[LocalUser.Current.CurMission];
                    }
                    else {
                        // With no row the mission becomes null, and the next call returns false
                        // because both checks need a mission.
                        m_curMission = null;
                    }
					return true;
				}
			}
		}

		if (!GameEnviroment.Instance.EnableRiddleStage && m_curMission != null){
            MissionCase caseType = (MissionCase)m_curMission.Type;
            if (caseType == MissionCase.RiddleBoxOpen || caseType == MissionCase.RiddleStageClear || caseType == MissionCase.RiddleSubLevelPass)
            {
				LocalUser.Current.CurMission += 1;
				if (m_missionMap.ContainsKey(LocalUser.Current.CurMission)){
					m_curMission = m_missionMap [LocalUser.Current.CurMission];
				}
				else {
					m_curMission = null;
				}
				return true;
			}
		}

		return false;
	}
}
