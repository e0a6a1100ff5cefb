using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PetManager : BaseManager
{
	public static readonly int MAX_LEVEL = 5;

	public List<PetEnum> PetsUsedInChallenge = new List<PetEnum>();

	private List<PetEnum> m_weightsIds;

	public List<PetData> PetsList;

	public Dictionary<PetEnum, PetObj> MyPets;

	public static bool IsWaittingServerCallback;

	private Dictionary<TBlockColor, PetObj> m_petsCollectColorInGame = new Dictionary<TBlockColor, PetObj>();

	private PetEnum[] m_petsScoreColorInGame = new PetEnum[54];

	private Dictionary<PurchasedItem, PetEnum> m_itemToPets = new Dictionary<PurchasedItem, PetEnum>();

	private Dictionary<PetEnum, PurchasedItem> m_petsToItem = new Dictionary<PetEnum, PurchasedItem>();

	public HashSet<PetEnum> NewPets = new HashSet<PetEnum>();

	public HashSet<PetEnum> MyNoDataPets = new HashSet<PetEnum>();

	private int m_analyticsCounter;

	private Dictionary<string, int> m_petsGetAnalyticsData = new Dictionary<string, int>();

	private Dictionary<string, int> m_petsConsumeAnalyticsData = new Dictionary<string, int>();

	private List<string> m_tmp = new List<string>();

	public static PetManager Singleton { get; set; }

	public PetManager()
	{
		if (Singleton == null)
		{
			Singleton = this;
			OnCreate();
			return;
		}
		throw new Exception();
	}

	public override void Reload()
	{
		Singleton = null;
		new PetManager();
	}

	public void AddPetScoreColorMapping(TBlockColor color, PetEnum pet)
	{
		m_petsScoreColorInGame[(int)color] = pet;
	}

	private void OnCreate()
	{
		m_weightsIds = new List<PetEnum>();
		PetsList = new List<PetData>();
		AddItemPetRelation(PurchasedItem.ItemInGame_Hammer, PetEnum.Pet_Bear);
		AddItemPetRelation(PurchasedItem.ItemInGame_Rainbow, PetEnum.Pet_Octopus);
		AddItemPetRelation(PurchasedItem.ItemInGame_Resort, PetEnum.Pet_Duck);
		AddItemPetRelation(PurchasedItem.ItemInGame_Exchange, PetEnum.Pet_Crocodile);
		AddItemPetRelation(PurchasedItem.ItemPreGame_PlusStep, PetEnum.Pet_Joke);
		ReadConfig();
		if (!DB.HasKey("Pets"))
		{
			string value = string.Empty;
			foreach (PetData pets in PetsList)
			{
				if (pets.openStage <= LocalUser.Current.FinishedStageCount)
				{
					if (value.Length > 0)
					{
						value += ",";
					}
					value = value + pets.id.ToInt() + ",1";
				}
			}
			if (!string.IsNullOrEmpty(value))
			{
				DB.SetString("Pets", value);
			}
		}
		LoadSaved();
		if (DB.HasKey("PetsNew"))
		{
			int[] intArray = DB.GetIntArray("PetsNew");
			for (int j = 0; j < intArray.Length; j++)
			{
				NewPets.Add((PetEnum)intArray[j]);
			}
		}
		UnlockNormalPet();
	}

	public void InitStage2()
	{
		if (LocalUser.Current.GameStatistics.PetTotalLevel == 0)
		{
			SumPetLevel();
		}
	}

	private void ReadConfig()
	{
		string text = ResourceManager.Singleton.LoadTextFile("PetData");
		if (text != string.Empty)
		{
			using (StringReader stringReader = new StringReader(text))
			{
				string text2;
				while ((text2 = stringReader.ReadLine()) != null)
				{
					if (text2.Contains("//"))
					{
						continue;
					}
					if (string.IsNullOrEmpty(text2))
					{
						continue;
					}
					string[] array = text2.Split(new string[2] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
					if (array.Length > 0)
					{
						PetData petData = new PetData();
						int @int = array[0].ToInt();
						petData.id = (PetEnum)@int;
						petData.name = Localization.Get("PetName" + @int);
						List<int> list = new List<int>();
						string[] array2 = array[2].Split(',');
						foreach (string text3 in array2)
						{
							list.Add(text3.ToInt());
						}
						petData.exps = list;
						List<int> list2 = new List<int>();
						string[] array3 = array[3].Split(',');
						foreach (string text4 in array3)
						{
							list2.Add(text4.ToInt());
						}
						petData.golds = list2;
						petData.type = (PetType)array[4].ToInt();
						petData.rarity = array[5].ToInt();
						if (array[6].StartsWith("stage"))
						{
							petData.openStage = array[6].Substring(6, array[6].Length - 6).ToInt();
						}
						else if (array[6].StartsWith("gold"))
						{
							petData.unlock = new PetUnlock();
							petData.unlock.condition = PetUnlock.PetUnlockCondition.Gold;
							petData.unlock.param = array[6].Substring(5, array[6].Length - 5).ToInt();
							petData.openStage = 9999;
						}
						else if (array[6].StartsWith("petpoint"))
						{
							petData.unlock = new PetUnlock();
							petData.unlock.condition = PetUnlock.PetUnlockCondition.PetPoint;
							petData.unlock.param = array[6].Substring(9, array[6].Length - 9).ToInt();
							petData.openStage = 9999;
						}
						else if (array[6].StartsWith("challengerank"))
						{
							petData.unlock = new PetUnlock();
							petData.unlock.condition = PetUnlock.PetUnlockCondition.ChallengeRank;
							petData.unlock.param = array[6].Substring(14, array[6].Length - 14).ToInt();
							petData.openStage = 9999;
						}
						else
						{
							petData.openStage = array[6].ToInt();
						}
						petData.needPowerPoint = array[7].ToInt();
						petData.collectColor = (TBlockColor)array[8].ToInt();
						petData.canUseInChallenge = array[9].ToInt();
						petData.weight = array[10].ToInt();
						for (int k = 0; k < petData.weight; k++)
						{
							m_weightsIds.Add(petData.id);
						}
						PetsList.Add(petData);
					}
				}
			}
		}
		for (int j = 0; j < 3; j++)
		{
			PetsUsedInChallenge.Add(PetEnum.None);
		}
	}

	private void LoadSaved()
	{
		MyPets = GetPetsMap(DB.GetString("Pets"), MyNoDataPets);
		string @string = DB.GetString("PetsInChallenge");
		if (!string.IsNullOrEmpty(@string))
		{
			int num = 0;
			string[] array = @string.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < array.Length; i++)
			{
				PetsUsedInChallenge[num] = (PetEnum)array[i].ToInt();
				num++;
			}
		}
		else if (LocalUser.Current.ChallengeTakePetCount >= 1 && LocalUser.Current.FinishedStageCount >= 40)
		{
			PetsUsedInChallenge[0] = PetEnum.Pet_Bear;
		}
	}

	public void Save()
	{
		string text = string.Empty;
		foreach (KeyValuePair<PetEnum, PetObj> myPet in MyPets)
		{
			text = text + (int)myPet.Key + "," + myPet.Value.level + ",";
		}
		DB.SetString("Pets", text);
		string text2 = string.Empty;
		foreach (PetEnum item in PetsUsedInChallenge)
		{
			if (text2.Length > 0)
			{
				text2 += ",";
			}
			text2 += (int)item;
		}
		DB.SetString("PetsInChallenge", text2);
		SaveNewPets();
	}

	public void SaveNewPets()
	{
		PetEnum[] array = NewPets.ToArray();
		int[] array2 = new int[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array2[i] = (int)array[i];
		}
		DB.SetIntArray("PetsNew", array2);
	}

	public Dictionary<PetEnum, PetObj> GetPetsMap(string petStr, HashSet<PetEnum> myNoDataPets = null)
	{
		Dictionary<PetEnum, PetObj> dictionary = new Dictionary<PetEnum, PetObj>();
		if (string.IsNullOrEmpty(petStr))
		{
			return dictionary;
		}
		string[] array = petStr.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < array.Length / 2; i++)
		{
			PetObj petObj = new PetObj();
			int num = Convert.ToInt32(array[i * 2]);
			petObj.level = Convert.ToInt32(array[i * 2 + 1]);
			petObj.petData = GetPetData((PetEnum)num);
			if (petObj.petData != null)
			{
				dictionary.Add((PetEnum)num, petObj);
			}
			else if (myNoDataPets != null)
			{
				myNoDataPets.Add((PetEnum)num);
			}
		}
		return dictionary;
	}

	public void LoadServerPets(string petstr)
	{
		if (!string.IsNullOrEmpty(petstr))
		{
			BaseApplication.BaseSingleton.RunAsync(delegate
			{
				string betterPetStr = GetBetterPetStr(petstr);
				MyPets = GetPetsMap(betterPetStr);
			}, delegate
			{
				Save();
				SumPetLevel();
			});
		}
	}

	public string GetBetterPetStr(string serverPets)
	{
		string text = string.Empty;
		SortedDictionary<PetEnum, int> sortedDictionary = new SortedDictionary<PetEnum, int>();
		if (!string.IsNullOrEmpty(serverPets))
		{
			string[] array = serverPets.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < array.Length / 2; i++)
			{
				int key = Convert.ToInt32(array[i * 2]);
				int value = Convert.ToInt32(array[i * 2 + 1]);
				sortedDictionary.Add((PetEnum)key, value);
			}
		}
		foreach (PetObj value in MyPets.Values)
		{
			if (sortedDictionary.ContainsKey(value.petData.id))
			{
				sortedDictionary[value.petData.id] = Math.Max(value.level, sortedDictionary[value.petData.id]);
			}
			else
			{
				sortedDictionary.Add(value.petData.id, value.level);
			}
		}
		foreach (PetEnum key2 in sortedDictionary.Keys)
		{
			text = text + (int)key2 + "," + sortedDictionary[key2] + ",";
		}
		return text;
	}

	public PurchasedItem GetItemByPet(PetEnum petid)
	{
		if (m_petsToItem.ContainsKey(petid))
		{
			return m_petsToItem[petid];
		}
		return PurchasedItem.None;
	}

	public PetObj GetPetByItem(PurchasedItem item)
	{
		return GetPetObj(m_itemToPets[item]);
	}

	public PetObj UnlockNormalPet()
	{
		PetData petData = PetsList.LastOrDefault((PetData p) => p.openStage <= LocalUser.Current.FinishedStageCount);
		if (petData == null)
		{
			return null;
		}
		for (int i = PetEnum.Pet_Goat.ToInt(); i <= petData.id.ToInt(); i++)
		{
			PetEnum petid = (PetEnum)i;
			PetData petData2 = PetsList.FirstOrDefault((PetData p) => p.id == petid);
			if (petData2 != null && !MyPets.ContainsKey(petid) && petData2.openStage <= LocalUser.Current.FinishedStageCount)
			{
				PetObj petObj = new PetObj();
				petObj.level = 1;
				petObj.petData = petData2;
				MyPets.Add(petid, petObj);
				NewPets.Add(petid);
			}
		}
		Save();
		return GetPetObj(petData.id);
	}

	public void UnlockPet(PetEnum petid)
	{
		PetObj value = new PetObj
		{
			level = 1,
			petData = PetsList.FirstOrDefault((PetData p) => p.id == petid)
		};
		MyPets.Add(petid, value);
		NewPets.Add(petid);
		Save();
	}

	public PetObj DrawHidenPet()
	{
		List<PetEnum> list = new List<PetEnum>();
		foreach (PetData item in PetsList.Where((PetData p) => p.weight > 0))
		{
			if (!MyPets.ContainsKey(item.id))
			{
				list.AddRange(m_weightsIds.Where((PetEnum p) => p == item.id));
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		MyRandom myRandom = new MyRandom(DateTime.Now.Second);
		PetEnum petEnum = list[myRandom.Next(0, list.Count)];
		PetObj petObj = new PetObj();
		petObj.level = 1;
		petObj.petData = PetsList[(int)petEnum - 1];
		MyPets.Add(petEnum, petObj);
		NewPets.Add(petEnum);
		Save();
		return petObj;
	}

	public void SubmitDataToAnalytics()
	{
		if (m_analyticsCounter <= 0)
		{
			return;
		}
		foreach (string key in m_petsConsumeAnalyticsData.Keys)
		{
			if (m_petsConsumeAnalyticsData[key] > 0)
			{
				m_tmp.Add(key);
			}
		}
		foreach (string item in m_tmp)
		{
			m_petsConsumeAnalyticsData[item] = 0;
		}
		m_tmp.Clear();
		foreach (string key2 in m_petsGetAnalyticsData.Keys)
		{
			if (m_petsGetAnalyticsData[key2] > 0)
			{
				m_tmp.Add(key2);
			}
		}
		foreach (string item2 in m_tmp)
		{
			m_petsGetAnalyticsData[item2] = 0;
		}
		m_tmp.Clear();
		m_analyticsCounter = 0;
		GlobalVars.ResourceSource = string.Empty;
	}

	public void LevelUp(PetEnum pet)
	{
		GlobalVars.ResourceSource = "Pet";
		PetObj value = null;
		if (MyPets.TryGetValue(pet, out value))
		{
			GetLevelUpNeed(pet, out var needGold, out var needPoint, out var _);
			if (needGold > 0)
			{
				if (PaymentManager.GetInstance().ConsumeCoins(needGold))
				{
					TDGAItem.OnPurchase(PurchasedItem.Item_PetUpdate.ToString(), 1, needGold);
					TDGAItem.OnUse(PurchasedItem.Item_PetUpdate.ToString(), 1);
					CheckPetLevelUpChallengeChance(value);
					UsePetPoint(LocalUser.Current.PetPoint);
					value.level++;
					Save();
				}
			}
			else
			{
				CheckPetLevelUpChallengeChance(value);
				UsePetPoint(needPoint);
				value.level++;
				Save();
			}
			SumPetLevel();
		}
	}

	public void LevelUpWithoutGoldOrPetPoint(PetEnum pet)
	{
		PetObj value = null;
		if (MyPets.TryGetValue(pet, out value))
		{
			CheckPetLevelUpChallengeChance(value);
			value.level++;
			Save();
		}
	}

	private void SumPetLevel()
	{
		int num = 0;
		foreach (PetObj value in MyPets.Values)
		{
			num += value.level;
		}
		LocalUser.Current.GameStatistics.PetTotalLevel = num;
	}

	public void GetLevelUpNeed(PetEnum pet, out int needGold, out int needPoint, out int basePoint)
	{
		PetObj value = null;
		needGold = 0;
		needPoint = 0;
		basePoint = 0;
		if (MyPets.TryGetValue(pet, out value))
		{
			if (value.level >= 5)
			{
				return;
			}
			double num = value.petData.exps[value.level - 1];
			basePoint = (int)num;
			if (LocalUser.Current.PetPoint < num)
			{
				needPoint = (int)num - LocalUser.Current.PetPoint;
				needGold = needPoint;
			}
			else
			{
				needPoint = (int)num;
				needGold = 0;
			}
		}
	}

	public void GetSpinPetNeed(out int needGold, out int needPoint, out int basePoint)
	{
		needGold = 0;
		needPoint = 0;
		basePoint = 0;
		double petSpinNeedPoint = CapsConfig.PetSpinNeedPoint;
		basePoint = (int)petSpinNeedPoint;
		if (LocalUser.Current.PetPoint < petSpinNeedPoint)
		{
			needPoint = (int)petSpinNeedPoint - LocalUser.Current.PetPoint;
			needGold = needPoint;
		}
		else
		{
			needPoint = (int)petSpinNeedPoint;
			needGold = 0;
		}
	}

	public float GetLevelUpRate(int totalPoint, int curPoint)
	{
		if (curPoint <= (int)(totalPoint * 0.25))
		{
			return 1f;
		}
		if (curPoint <= (int)(totalPoint * 0.5) && curPoint > (int)(totalPoint * 0.25))
		{
			return 0.75f;
		}
		if (curPoint <= (int)(totalPoint * 0.75) && curPoint > (int)(totalPoint * 0.5))
		{
			return 0.5f;
		}
		if (curPoint < totalPoint && curPoint > (int)(totalPoint * 0.75))
		{
			return 0.25f;
		}
		return 0f;
	}

	public void UseInChallenge(PetEnum pet)
	{
		if (!PetsUsedInChallenge.Contains(pet))
		{
			int num = PetsUsedInChallenge.FindIndex((PetEnum p) => p == PetEnum.None);
			if (num != -1)
			{
				PetsUsedInChallenge[num] = pet;
				Save();
			}
		}
	}

	public int GetUsedIndexInChallenge(PetEnum pet)
	{
		for (int i = 0; i < 3; i++)
		{
			if (PetsUsedInChallenge[i] == pet)
			{
				return i;
			}
		}
		return -1;
	}

	public void UnLoadPetsForGame()
	{
		foreach (PetEnum item in PetsUsedInChallenge)
		{
			if (item != PetEnum.None && MyPets.ContainsKey(item))
			{
				MyPets[item].waitingToUseItem = false;
				MyPets[item].collectPower = 0;
			}
		}
	}

	public void LoadPetsForGame()
	{
		m_petsCollectColorInGame.Clear();
		foreach (PetEnum item in PetsUsedInChallenge)
		{
			if (item != PetEnum.None)
			{
				PetObj petObj = GetPetObj(item);
				if (petObj != null)
				{
					petObj.collectPower = 0;
					if (petObj.petData.collectColor != TBlockColor.None)
					{
						m_petsCollectColorInGame.Add(petObj.petData.collectColor, petObj);
					}
				}
			}
		}
	}

	public void DischargeInChallenge(PetEnum pet)
	{
		int index = PetsUsedInChallenge.IndexOf(pet);
		PetsUsedInChallenge[index] = PetEnum.None;
		Save();
	}

	public PetData GetPetData(PetEnum pet)
	{
		return PetsList.FirstOrDefault((PetData p) => p.id == pet);
	}

	public bool CollectPowerInGame(TBlockColor color, int count)
	{
		if (!NeedCollectPower(color))
		{
			return false;
		}
		if (m_petsCollectColorInGame.ContainsKey(color))
		{
			PetObj petObj = m_petsCollectColorInGame[color];
			if (petObj.petData.type != PetType.PetType_Initiative)
			{
				return false;
			}
			int needPower = GetNeedPower(petObj);
			petObj.collectPower = Math.Min(petObj.collectPower + count, needPower);
			if (petObj.collectPower == needPower)
			{
				PurchasedItem key = m_itemToPets.FirstOrDefault((KeyValuePair<PurchasedItem, PetEnum> p) => p.Value == petObj.petData.id).Key;
				if (key != PurchasedItem.None)
				{
					GameUserItemManager.Instance.AddTemporaryPetItem(key, 1);
					return true;
				}
			}
		}
		return false;
	}

	public bool NeedCollectPower(TBlockColor color)
	{
		if (color == TBlockColor.None)
		{
			return false;
		}
		if (m_petsCollectColorInGame.ContainsKey(color))
		{
			PetObj petObj = m_petsCollectColorInGame[color];
			if (petObj.petData.type == PetType.PetType_Initiative)
			{
				return petObj.collectPower < GetNeedPower(petObj);
			}
			return false;
		}
		return false;
	}

	public PetObj GetInGamePetByColor(TBlockColor color)
	{
		PetObj value = null;
		m_petsCollectColorInGame.TryGetValue(color, out value);
		return value;
	}

	public bool CanUseCollectedPowerInGameByItemId(PurchasedItem itemid)
	{
		PetEnum petid = m_itemToPets[itemid];
		PetObj petObj = m_petsCollectColorInGame.Values.FirstOrDefault((PetObj p) => p.petData.id == petid);
		if (petObj != null)
		{
			return petObj.collectPower >= GetNeedPower(petObj);
		}
		return false;
	}

	public void UseCollectedPowerInGame(PurchasedItem itemid)
	{
		PetEnum petid = m_itemToPets[itemid];
		PetObj petObj = m_petsCollectColorInGame.FirstOrDefault((KeyValuePair<TBlockColor, PetObj> p) => p.Value.petData.id == petid).Value;
		if (petObj != null)
		{
			petObj.waitingToUseItem = false;
		}
	}

	public int GetNeedPower(PetObj pet)
	{
		return pet.petData.needPowerPoint - (pet.level - 1) * 20;
	}

	public void UnlockPetPosition()
	{
		LocalUser.Current.ChallengeTakePetCount++;
		DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
		UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
	}

	public PetObj GetPetObj(PetEnum pet)
	{
		PetObj value;
		if (!MyPets.TryGetValue(pet, out value))
		{
			PetObj result = value;
			return result;
		}
		return value;
	}

	public string GetCurrentCollectTypeStr(int index)
	{
		PetObj petObj = GetPetObj(PetsUsedInChallenge[index]);
		if (petObj.petData.type == PetType.PetType_Initiative)
		{
			return Localization.Get("PetCollectType" + petObj.petData.collectColor.ToInt());
		}
		return string.Empty;
	}

	public string GetCurrentCollectPowerStr(int index)
	{
		PetObj petObj = GetPetObj(PetsUsedInChallenge[index]);
		if (petObj.petData.type == PetType.PetType_Initiative)
		{
			return string.Format(Localization.Get("PetHasCollect"), petObj.collectPower, GetNeedPower(petObj));
		}
		return string.Empty;
	}

	public void GetPetSkillDescription(PetEnum petid, out string skillcurrent, out string skillnext)
	{
		skillcurrent = string.Empty;
		skillnext = string.Empty;
		PetData petData = GetPetData(petid);
		int num = 0;
		int num2 = 1;
		PetObj petObj = GetPetObj(petid);
		if (petObj != null)
		{
			num = Math.Max(0, petObj.level - 1);
			num2 = num + 1;
		}
		string petUnlockInfo = Localization.GetPetUnlockInfo(petid.ToInt());
		petUnlockInfo = petUnlockInfo.Replace("@", "\n");
		switch (petData.id)
		{
		case PetEnum.Pet_Goat:
		{
			int num3 = 1;
			skillcurrent = string.Format(petUnlockInfo, num3 + num);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, num3 + num2);
			}
			break;
		}
		case PetEnum.Pet_Bear:
		case PetEnum.Pet_Octopus:
		case PetEnum.Pet_Duck:
		case PetEnum.Pet_Crocodile:
			skillcurrent = string.Format(petUnlockInfo, petData.needPowerPoint - num * 20);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, petData.needPowerPoint - num2 * 20);
			}
			break;
		case PetEnum.Pet_Joke:
			skillcurrent = string.Format(petUnlockInfo, 1 + num);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, 1 + num2);
			}
			break;
		case PetEnum.Pet_Rabbit:
			skillcurrent = string.Format(petUnlockInfo, 1 + num);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, 1 + num2);
			}
			break;
		case PetEnum.Pet_Pirate:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + (double)num * 0.05).ToString("0%"));
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, (0.1 + (double)num2 * 0.05).ToString("0%"));
			}
			break;
		case PetEnum.Pet_Anole1:
		case PetEnum.Pet_Anole2:
		case PetEnum.Pet_Anole3:
		case PetEnum.Pet_Anole4:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + (double)num * 0.1).ToString("0%"));
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, (0.1 + (double)num2 * 0.1).ToString("0%"));
			}
			break;
		case PetEnum.Pet_Anole5:
			skillcurrent = string.Format(petUnlockInfo, (0.2 + (double)num * 0.2).ToString("0%"));
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, (0.2 + (double)num2 * 0.2).ToString("0%"));
			}
			break;
		}
	}

	public void GetPetSkillDescription(PetEnum petid, int petlevel, out string skillcurrent, out string skillnext)
	{
		skillcurrent = string.Empty;
		skillnext = string.Empty;
		PetData petData = GetPetData(petid);
		int num = Math.Max(0, petlevel - 1);
		int num2 = num + 1;
		string petUnlockInfo = Localization.GetPetUnlockInfo(petid.ToInt());
		petUnlockInfo = petUnlockInfo.Replace("@", "\n");
		switch (petData.id)
		{
		case PetEnum.Pet_Goat:
			skillcurrent = string.Format(petUnlockInfo, 1 + num);
			skillnext = string.Format(petUnlockInfo, 1 + num2);
			break;
		case PetEnum.Pet_Bear:
		case PetEnum.Pet_Octopus:
		case PetEnum.Pet_Duck:
		case PetEnum.Pet_Crocodile:
			skillcurrent = string.Format(petUnlockInfo, petData.needPowerPoint - num * 20);
			skillnext = string.Format(petUnlockInfo, petData.needPowerPoint - num2 * 20);
			break;
		case PetEnum.Pet_Joke:
			skillcurrent = string.Format(petUnlockInfo, 1 + num);
			skillnext = string.Format(petUnlockInfo, 1 + num2);
			break;
		case PetEnum.Pet_Rabbit:
			skillcurrent = string.Format(petUnlockInfo, 1 + num);
			skillnext = string.Format(petUnlockInfo, 1 + num2);
			break;
		case PetEnum.Pet_Pirate:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + (double)num * 0.05).ToString("0%"));
			skillnext = string.Format(petUnlockInfo, (0.1 + (double)num2 * 0.05).ToString("0%"));
			break;
		case PetEnum.Pet_Anole1:
		case PetEnum.Pet_Anole2:
		case PetEnum.Pet_Anole3:
		case PetEnum.Pet_Anole4:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + (double)num * 0.1).ToString("0%"));
			skillnext = string.Format(petUnlockInfo, (0.1 + (double)num2 * 0.1).ToString("0%"));
			break;
		case PetEnum.Pet_Anole5:
			skillcurrent = string.Format(petUnlockInfo, (0.2 + (double)num * 0.2).ToString("0%"));
			skillnext = string.Format(petUnlockInfo, (0.2 + (double)num2 * 0.2).ToString("0%"));
			break;
		}
	}

	public int AddPetScore(TBlockColor color, int baseScore)
	{
		if (m_petsScoreColorInGame[(int)color] == PetEnum.None)
		{
			return baseScore;
		}
		PetEnum key = m_petsScoreColorInGame[(int)color];
		if (!MyPets.ContainsKey(key))
		{
			return baseScore;
		}
		return (int)(baseScore * MyPets[key].level * 0.1f) + baseScore;
	}

	public bool UsePetPoint(int point)
	{
		if (LocalUser.Current.PetPoint >= point)
		{
			LocalUser.Current.PetPoint -= point;
			DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
			LocalUser.Current.GameStatistics.TotalusePetPoint += point;
			if (!string.IsNullOrEmpty(GlobalVars.ResourceSource))
			{
				m_analyticsCounter++;
				if (m_petsConsumeAnalyticsData.ContainsKey(GlobalVars.ResourceSource))
				{
					m_petsConsumeAnalyticsData[GlobalVars.ResourceSource] += 1;
				}
				else
				{
					m_petsConsumeAnalyticsData.Add(GlobalVars.ResourceSource, 1);
				}
			}
			return true;
		}
		return false;
	}

	public void AddPetPoint(int point)
	{
		LocalUser.Current.PetPoint += point;
		DB.SetInt("PetPoint", LocalUser.Current.PetPoint);
		if (string.IsNullOrEmpty(GlobalVars.ResourceSource))
		{
			return;
		}
		m_analyticsCounter++;
		if (m_petsGetAnalyticsData.ContainsKey(GlobalVars.ResourceSource))
		{
			m_petsGetAnalyticsData[GlobalVars.ResourceSource] += point;
		}
		else
		{
			m_petsGetAnalyticsData.Add(GlobalVars.ResourceSource, point);
		}
	}

	public bool CanLevelUpByPetPoint(PetEnum pet)
	{
		PetObj value = null;
		if (!MyPets.TryGetValue(pet, out value))
		{
			return false;
		}
		if (value.level >= 5)
		{
			return false;
		}
		return LocalUser.Current.PetPoint >= value.petData.exps[value.level - 1];
	}

	public bool HasCanLevelUpPet()
	{
		foreach (PetObj value in MyPets.Values)
		{
			if (CanLevelUpByPetPoint(value.petData.id))
			{
				return true;
			}
		}
		return false;
	}

	public void OnChallengeRankChanged(int rank)
	{
		foreach (PetData pets in PetsList)
		{
			if (pets.unlock != null && pets.unlock.condition == PetUnlock.PetUnlockCondition.ChallengeRank && !MyPets.ContainsKey(pets.id) && rank <= pets.unlock.param)
			{
				UnlockPet(pets.id);
			}
		}
	}

	public int GetPetExtraChallengeChance()
	{
		PetObj petObj = Singleton.GetPetObj(PetEnum.Pet_Goat);
		if (petObj != null)
		{
			return GetPetExtraChallengeChance(petObj.level);
		}
		return 0;
	}

	public int GetPetExtraChallengeChance(int level)
	{
		return 0 + level;
	}

	public int GetPetExtraChallengeScore(PetEnum id)
	{
		PetObj petObj = Singleton.GetPetObj(id);
		if (petObj != null && (petObj.petData.type == PetType.PetType_Passive || PetsUsedInChallenge.Contains(id)))
		{
			return GetPetExtraChallengeScore(id, petObj.level);
		}
		return 0;
	}

	public int GetPetExtraChallengeScore(PetEnum id, int level)
	{
		if (id == PetEnum.Pet_Goat)
		{
			return level;
		}
		if (id == PetEnum.Pet_ChallengeScore)
		{
			return level * 2;
		}
		return 0;
	}

	public void CheckPetLevelUpChallengeChance(PetObj pet)
	{
		if (pet.petData.id == PetEnum.Pet_Goat)
		{
			GlobalVars.ResourceSource = "Pet";
			GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Challenge, 1, 0);
		}
	}

	public int GetReduceHeartInterval()
	{
		PetObj petObj = Singleton.GetPetObj(PetEnum.Pet_Rabbit);
		if (petObj != null)
		{
			return petObj.level * 60;
		}
		return 0;
	}

	private void AddItemPetRelation(PurchasedItem item, PetEnum pet)
	{
		m_petsToItem.Add(pet, item);
		m_itemToPets.Add(item, pet);
	}
}
