/*
 * Keeps the player's pet roster, challenge loadout, pet points and in-game pet effects, and
 * persists them to DB as comma-separated strings and int arrays. Construction builds the
 * item-to-pet maps, parses the tab- or space-separated "PetData" text into PetsList, seeds a
 * default roster on first run, then loads saved pets and unlocks any pets the finished stage count
 * already allows. Unlock, level-up and loadout methods change MyPets or PetsUsedInChallenge and
 * then call Save, which rewrites all three DB keys. During a game, LoadPetsForGame indexes the
 * chosen pets by collect color so that CollectPowerInGame and the related lookups can charge them
 * and grant temporary items. Point spending and earning are tallied per GlobalVars.ResourceSource
 * until SubmitDataToAnalytics resets the tallies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PetManager : BaseManager
{
	/// <summary>
	/// Level cap shared by GetLevelUpNeed and CanLevelUpByPetPoint; at this level both report that
	/// no level-up is possible.
	/// </summary>
	public static readonly int MAX_LEVEL = 5;

	/// <summary>
	/// Three challenge slots, filled with PetEnum.None by ReadConfig; LoadSaved writes into them by
	/// index, so ReadConfig has to run first.
	/// </summary>
	public List<PetEnum> PetsUsedInChallenge = new List<PetEnum>();

	/// <summary>
	/// Each configured pet id repeated as many times as its weight, so a uniform pick from a
	/// filtered copy in DrawHidenPet becomes a weighted pick.
	/// </summary>
	private List<PetEnum> m_weightsIds;

	public List<PetData> PetsList;

	/// <summary>
	/// Owned pets keyed by id; only ids that have a PetsList entry are stored here.
	/// </summary>
	public Dictionary<PetEnum, PetObj> MyPets;

	public static bool IsWaittingServerCallback;

	/// <summary>
	/// Rebuilt by LoadPetsForGame; holds one selected pet per collect color for the current game.
	/// </summary>
	private Dictionary<TBlockColor, PetObj> m_petsCollectColorInGame = new Dictionary<TBlockColor, PetObj>();

	/// <summary>
	/// Indexed by a TBlockColor cast to int; a PetEnum.None entry means no score bonus for that
	/// color.
	/// </summary>
	private PetEnum[] m_petsScoreColorInGame = new PetEnum[54];

	private Dictionary<PurchasedItem, PetEnum> m_itemToPets = new Dictionary<PurchasedItem, PetEnum>();

	private Dictionary<PetEnum, PurchasedItem> m_petsToItem = new Dictionary<PetEnum, PurchasedItem>();

	public HashSet<PetEnum> NewPets = new HashSet<PetEnum>();

	/// <summary>
	/// Ids read from the saved "Pets" string that have no entry in PetsList; GetPetsMap adds them
	/// here instead of to MyPets.
	/// </summary>
	public HashSet<PetEnum> MyNoDataPets = new HashSet<PetEnum>();

	private int m_analyticsCounter;

	/// <summary>
	/// Per-source totals of pet points gained, summed by amount in AddPetPoint.
	/// </summary>
	private Dictionary<string, int> m_petsGetAnalyticsData = new Dictionary<string, int>();

	/// <summary>
	/// Per-source counts of pet point spends, raised by one per successful UsePetPoint call.
	/// </summary>
	private Dictionary<string, int> m_petsConsumeAnalyticsData = new Dictionary<string, int>();

	/// <summary>
	/// Scratch list used by SubmitDataToAnalytics, since a dictionary's values cannot be changed
	/// while its Keys collection is being enumerated.
	/// </summary>
	private List<string> m_tmp = new List<string>();

	public static PetManager Singleton { get; set; }

	public PetManager()
	{
		// Only one instance may exist; a second construction while Singleton is set throws, which
		// is why Reload clears Singleton before constructing.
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

	/// <summary>
	/// No range check: color must cast to an index inside the 54-entry array.
	/// </summary>
	public void AddPetScoreColorMapping(TBlockColor color, PetEnum pet)
	{
		m_petsScoreColorInGame[(int)color] = pet;
	}

	/// <summary>
	/// Order matters: the item maps and PetsList must exist before the default roster is seeded,
	/// and LoadSaved must run before UnlockNormalPet checks MyPets.
	/// </summary>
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
		// First run only: seed "Pets" with every configured pet whose openStage the player has
		// already passed, each at level 1, e.g. ids 1 and 2 give "1,1,2,1".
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
			// Nothing is written when no pet qualifies, so the key stays absent and this seeding
			// runs again on the next creation.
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

	/// <summary>
	/// Recomputes the stored level total only while it is zero, which covers a total that was never
	/// computed.
	/// </summary>
	public void InitStage2()
	{
		if (LocalUser.Current.GameStatistics.PetTotalLevel == 0)
		{
			SumPetLevel();
		}
	}

	/// <summary>
	/// Each usable line needs at least eleven whitespace-separated fields: id, a field not read
	/// here, comma-separated exps, comma-separated golds, type, rarity, unlock rule, power need,
	/// collect color, challenge flag and weight.
	/// </summary>
	private void ReadConfig()
	{
		string config = ResourceManager.Singleton.LoadTextFile("PetData");
		if (config != string.Empty)
		{
			using (StringReader stringReader = new StringReader(config))
			{
				string line;
				while ((line = stringReader.ReadLine()) != null)
				{
					// Any line containing "//" anywhere is skipped whole, not only from the marker
					// onward.
					if (line.Contains("//"))
					{
						continue;
					}
					if (string.IsNullOrEmpty(line))
					{
						continue;
					}
					string[] fields = line.Split(new string[2] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length > 0)
					{
						PetData petData = new PetData();
						int petId = fields[0].ToInt();
						petData.id = (PetEnum)petId;
						petData.name = Localization.Get("PetName" + petId);
						List<int> exps = new List<int>();
						string[] expValues = fields[2].Split(',');
						foreach (string exp in expValues)
						{
							exps.Add(exp.ToInt());
						}
						petData.exps = exps;
						List<int> golds = new List<int>();
						string[] goldValues = fields[3].Split(',');
						foreach (string gold in goldValues)
						{
							golds.Add(gold.ToInt());
						}
						petData.golds = golds;
						petData.type = (PetType)fields[4].ToInt();
						petData.rarity = fields[5].ToInt();
						// The unlock field is a prefix plus one separator character plus a number;
						// each Substring offset is the prefix length plus one, e.g. "stage" is 5
						// letters so the number starts at 6.
						if (fields[6].StartsWith("stage"))
						{
							petData.openStage = fields[6].Substring(6, fields[6].Length - 6).ToInt();
						}
						else if (fields[6].StartsWith("gold"))
						{
							petData.unlock = new PetUnlock();
							petData.unlock.condition = PetUnlock.PetUnlockCondition.Gold;
							petData.unlock.param = fields[6].Substring(5, fields[6].Length - 5).ToInt();
							// Pets unlocked by gold, pet points or challenge rank get openStage
							// 9999 so the stage-based unlocks in OnCreate and UnlockNormalPet pass
							// over them unless that many stages are finished.
							petData.openStage = 9999;
						}
						else if (fields[6].StartsWith("petpoint"))
						{
							petData.unlock = new PetUnlock();
							petData.unlock.condition = PetUnlock.PetUnlockCondition.PetPoint;
							petData.unlock.param = fields[6].Substring(9, fields[6].Length - 9).ToInt();
							petData.openStage = 9999;
						}
						else if (fields[6].StartsWith("challengerank"))
						{
							petData.unlock = new PetUnlock();
							petData.unlock.condition = PetUnlock.PetUnlockCondition.ChallengeRank;
							petData.unlock.param = fields[6].Substring(14, fields[6].Length - 14).ToInt();
							petData.openStage = 9999;
						}
						else
						{
							petData.openStage = fields[6].ToInt();
						}
						petData.needPowerPoint = fields[7].ToInt();
						petData.collectColor = (TBlockColor)fields[8].ToInt();
						petData.canUseInChallenge = fields[9].ToInt();
						petData.weight = fields[10].ToInt();
						// A weight of 3 appends the id three times; a weight of 0 or less appends
						// nothing, so the pet is never drawn.
						for (int k = 0; k < petData.weight; k++)
						{
							m_weightsIds.Add(petData.id);
						}
						PetsList.Add(petData);
					}
				}
			}
		}
		// Added after parsing even when the config text is empty, so the three slots always exist.
		for (int j = 0; j < 3; j++)
		{
			PetsUsedInChallenge.Add(PetEnum.None);
		}
	}

	private void LoadSaved()
	{
		// Reads "id,level" pairs; ids missing from the config go into MyNoDataPets.
		MyPets = GetPetsMap(DB.GetString("Pets"), MyNoDataPets);
		string petsInChallenge = DB.GetString("PetsInChallenge");
		// Saved slot ids overwrite the preset slots in order, so the string is expected to hold at
		// most three ids.
		if (!string.IsNullOrEmpty(petsInChallenge))
		{
			int slot = 0;
			string[] petIds = petsInChallenge.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < petIds.Length; i++)
			{
				PetsUsedInChallenge[slot] = (PetEnum)petIds[i].ToInt();
				slot++;
			}
		}
		else if (LocalUser.Current.ChallengeTakePetCount >= 1 && LocalUser.Current.FinishedStageCount >= 40)
		{
			PetsUsedInChallenge[0] = PetEnum.Pet_Bear;
		}
	}

	/// <summary>
	/// Every pair is written with a trailing comma, e.g. "1,3,2,1,"; GetPetsMap drops the empty
	/// entries, so this and the seeded form both parse.
	/// </summary>
	public void Save()
	{
		string petsStr = string.Empty;
		foreach (KeyValuePair<PetEnum, PetObj> myPet in MyPets)
		{
			petsStr = petsStr + (int)myPet.Key + "," + myPet.Value.level + ",";
		}
		DB.SetString("Pets", petsStr);
		string petsInChallengeStr = string.Empty;
		foreach (PetEnum item in PetsUsedInChallenge)
		{
			if (petsInChallengeStr.Length > 0)
			{
				petsInChallengeStr += ",";
			}
			petsInChallengeStr += (int)item;
		}
		DB.SetString("PetsInChallenge", petsInChallengeStr);
		SaveNewPets();
	}

	/// <summary>
	/// Stored separately under "PetsNew" so the set can be saved without rewriting the roster.
	/// </summary>
	public void SaveNewPets()
	{
		PetEnum[] newPets = NewPets.ToArray();
		int[] newPetIds = new int[newPets.Length];
		for (int i = 0; i < newPets.Length; i++)
		{
			newPetIds[i] = (int)newPets[i];
		}
		DB.SetIntArray("PetsNew", newPetIds);
	}

	/// <summary>
	/// Takes fields two at a time as id and level, so an odd trailing field is ignored;
	/// Convert.ToInt32 throws on non-numeric text. An id already in the map would make Add throw.
	/// </summary>
	public Dictionary<PetEnum, PetObj> GetPetsMap(string petStr, HashSet<PetEnum> myNoDataPets = null)
	{
		Dictionary<PetEnum, PetObj> petsMap = new Dictionary<PetEnum, PetObj>();
		if (string.IsNullOrEmpty(petStr))
		{
			return petsMap;
		}
		string[] fields = petStr.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < fields.Length / 2; i++)
		{
			PetObj petObj = new PetObj();
			int petId = Convert.ToInt32(fields[i * 2]);
			petObj.level = Convert.ToInt32(fields[i * 2 + 1]);
			petObj.petData = GetPetData((PetEnum)petId);
			if (petObj.petData != null)
			{
				petsMap.Add((PetEnum)petId, petObj);
			}
			else if (myNoDataPets != null)
			{
				myNoDataPets.Add((PetEnum)petId);
			}
		}
		return petsMap;
	}

	/// <summary>
	/// Merges the server roster with the local one and replaces MyPets; Save and SumPetLevel are
	/// passed as the second delegate so they come after the new map is built.
	/// </summary>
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

	/// <summary>
	/// Keeps the higher level per pet across both sources, e.g. server "3,2," plus a local pet 3 at
	/// level 4 gives "3,4,". The SortedDictionary writes ids in ascending order, and a repeated id
	/// in the server string makes Add throw.
	/// </summary>
	public string GetBetterPetStr(string serverPets)
	{
		string result = string.Empty;
		SortedDictionary<PetEnum, int> sortedDictionary = new SortedDictionary<PetEnum, int>();
		if (!string.IsNullOrEmpty(serverPets))
		{
			string[] fields = serverPets.Split(new string[1] { "," }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < fields.Length / 2; i++)
			{
				int key = Convert.ToInt32(fields[i * 2]);
				int level = Convert.ToInt32(fields[i * 2 + 1]);
				sortedDictionary.Add((PetEnum)key, level);
			}
		}
		foreach (PetObj myPet in MyPets.Values)
		{
			if (sortedDictionary.ContainsKey(myPet.petData.id))
			{
				sortedDictionary[myPet.petData.id] = Math.Max(myPet.level, sortedDictionary[myPet.petData.id]);
			}
			else
			{
				sortedDictionary.Add(myPet.petData.id, myPet.level);
			}
		}
		foreach (PetEnum petId in sortedDictionary.Keys)
		{
			result = result + (int)petId + "," + sortedDictionary[petId] + ",";
		}
		return result;
	}

	public PurchasedItem GetItemByPet(PetEnum petid)
	{
		if (m_petsToItem.ContainsKey(petid))
		{
			return m_petsToItem[petid];
		}
		return PurchasedItem.None;
	}

	/// <summary>
	/// The indexer throws KeyNotFoundException for items without a pet, unlike GetItemByPet, which
	/// returns None.
	/// </summary>
	public PetObj GetPetByItem(PurchasedItem item)
	{
		return GetPetObj(m_itemToPets[item]);
	}

	/// <summary>
	/// Finds the last PetsList entry already open by stage, then grants every open, unowned pet
	/// whose id lies between Pet_Goat and that entry's id. Saves whenever an open pet exists, even
	/// if nothing new was added, and returns that last open pet.
	/// </summary>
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
			PetData candidate = PetsList.FirstOrDefault((PetData p) => p.id == petid);
			if (candidate != null && !MyPets.ContainsKey(petid) && candidate.openStage <= LocalUser.Current.FinishedStageCount)
			{
				PetObj petObj = new PetObj();
				petObj.level = 1;
				petObj.petData = candidate;
				MyPets.Add(petid, petObj);
				NewPets.Add(petid);
			}
		}
		Save();
		return GetPetObj(petData.id);
	}

	/// <summary>
	/// No ownership check: MyPets.Add throws if the pet is already owned. The data lookup yields
	/// null when the id is not configured.
	/// </summary>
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

	/// <summary>
	/// Draws one unowned pet with positive weight, in proportion to weight: weights 3 and 1 give
	/// chances of 3/4 and 1/4. Returns null when every weighted pet is owned.
	/// </summary>
	public PetObj DrawHidenPet()
	{
		List<PetEnum> weightedIds = new List<PetEnum>();
		foreach (PetData item in PetsList.Where((PetData p) => p.weight > 0))
		{
			if (!MyPets.ContainsKey(item.id))
			{
				weightedIds.AddRange(m_weightsIds.Where((PetEnum p) => p == item.id));
			}
		}
		if (weightedIds.Count == 0)
		{
			return null;
		}
		// Seeded with the current clock second, so draws within the same second of different
		// minutes use the same seed.
		MyRandom myRandom = new MyRandom(DateTime.Now.Second);
		PetEnum petEnum = weightedIds[myRandom.Next(0, weightedIds.Count)];
		PetObj petObj = new PetObj();
		petObj.level = 1;
		// Looks up data by position, so this relies on PetsList holding the pet with id n at index
		// n - 1.
		petObj.petData = PetsList[(int)petEnum - 1];
		MyPets.Add(petEnum, petObj);
		NewPets.Add(petEnum);
		Save();
		return petObj;
	}

	/// <summary>
	/// Does nothing until at least one tallied spend or gain has happened. Counts above zero are
	/// reset to zero but their keys are kept, and the resource source is cleared afterwards.
	/// </summary>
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
		// Sets the source so the pet point spend below is tallied under "Pet".
		GlobalVars.ResourceSource = "Pet";
		PetObj value = null;
		if (MyPets.TryGetValue(pet, out value))
		{
			GetLevelUpNeed(pet, out var needGold, out var needPoint, out var _);
			// When points fall short, the shortfall is paid in coins one for one; if ConsumeCoins
			// fails nothing changes except the level total refresh below.
			if (needGold > 0)
			{
				if (PaymentManager.GetInstance().ConsumeCoins(needGold))
				{
					TDGAItem.OnPurchase(PurchasedItem.Item_PetUpdate.ToString(), 1, needGold);
					TDGAItem.OnUse(PurchasedItem.Item_PetUpdate.ToString(), 1);
					CheckPetLevelUpChallengeChance(value);
					// Gold has covered the gap, so every point the player holds is spent.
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

	/// <summary>
	/// Raises the level with no cost and no cap check, and does not refresh the level total.
	/// </summary>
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
		int totalLevel = 0;
		foreach (PetObj value in MyPets.Values)
		{
			totalLevel += value.level;
		}
		LocalUser.Current.GameStatistics.PetTotalLevel = totalLevel;
	}

	/// <summary>
	/// Cost of the next level from exps[level - 1], e.g. level 2 uses exps[1]. If that is 50 and
	/// the player has 30 points, needPoint and needGold are both 20; with 60 points, needPoint is
	/// 50 and needGold is 0. All outputs stay 0 when the pet is not owned or at MAX_LEVEL.
	/// </summary>
	public void GetLevelUpNeed(PetEnum pet, out int needGold, out int needPoint, out int basePoint)
	{
		PetObj value = null;
		needGold = 0;
		needPoint = 0;
		basePoint = 0;
		if (MyPets.TryGetValue(pet, out value))
		{
			if (value.level >= MAX_LEVEL)
			{
				return;
			}
			double needExp = value.petData.exps[value.level - 1];
			basePoint = (int)needExp;
			if (LocalUser.Current.PetPoint < needExp)
			{
				needPoint = (int)needExp - LocalUser.Current.PetPoint;
				needGold = needPoint;
			}
			else
			{
				needPoint = (int)needExp;
				needGold = 0;
			}
		}
	}

	/// <summary>
	/// Same split as GetLevelUpNeed, applied to the fixed spin cost from CapsConfig.
	/// </summary>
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

	/// <summary>
	/// Maps progress to a rate in quarter bands with truncated bounds: total 100 and current 30 is
	/// above 25 and at most 50, so 0.75. Current at or above total returns 0.
	/// </summary>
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

	/// <summary>
	/// No change when the pet is already in a slot or all three slots are taken.
	/// </summary>
	public void UseInChallenge(PetEnum pet)
	{
		if (!PetsUsedInChallenge.Contains(pet))
		{
			int emptySlot = PetsUsedInChallenge.FindIndex((PetEnum p) => p == PetEnum.None);
			if (emptySlot != -1)
			{
				PetsUsedInChallenge[emptySlot] = pet;
				Save();
			}
		}
	}

	/// <summary>
	/// Assumes the three slots created in ReadConfig exist.
	/// </summary>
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

	/// <summary>
	/// Resets the charge of each selected pet and indexes it by collect color. Two selected pets
	/// with the same collect color would make Add throw.
	/// </summary>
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

	/// <summary>
	/// The pet must be in a slot; IndexOf returns -1 otherwise and the indexer throws.
	/// </summary>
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

	/// <summary>
	/// Adds count to the pet charging on this color, clamped to its need. Returns true only on the
	/// call that fills it and when an item is mapped to the pet, granting one temporary item; later
	/// calls return false because NeedCollectPower fails once full.
	/// </summary>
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
				// With no mapped item FirstOrDefault yields the default pair, so only a key other
				// than None grants anything.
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

	/// <summary>
	/// True only for an initiative pet on this color that is still below its need.
	/// </summary>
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

	/// <summary>
	/// The item must have a mapped pet, or the indexer throws.
	/// </summary>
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

	/// <summary>
	/// Clears only the waiting flag; the collected power is left as it is.
	/// </summary>
	public void UseCollectedPowerInGame(PurchasedItem itemid)
	{
		PetEnum petid = m_itemToPets[itemid];
		PetObj petObj = m_petsCollectColorInGame.FirstOrDefault((KeyValuePair<TBlockColor, PetObj> p) => p.Value.petData.id == petid).Value;
		if (petObj != null)
		{
			petObj.waitingToUseItem = false;
		}
	}

	/// <summary>
	/// Each level above 1 lowers the need by 20, e.g. need 100 at level 3 gives 100 - 40 = 60.
	/// </summary>
	public int GetNeedPower(PetObj pet)
	{
		return pet.petData.needPowerPoint - (pet.level - 1) * 20;
	}

	/// <summary>
	/// Persists the new slot count before asking the challenge list window to refresh.
	/// </summary>
	public void UnlockPetPosition()
	{
		LocalUser.Current.ChallengeTakePetCount++;
		DB.SetInt("ChallengeTakePetCount", LocalUser.Current.ChallengeTakePetCount);
		UIWindowManager.Singleton.GetUIWindow<UIChallengeList>().RefreshPetPosition();
	}

	/// <summary>
	/// Returns null for pets not owned, since TryGetValue leaves the out value at its default.
	/// </summary>
	public PetObj GetPetObj(PetEnum pet)
	{
		PetObj value;
		if (!MyPets.TryGetValue(pet, out value))
		{
			return value;
		}
		return value;
	}

	/// <summary>
	/// The slot must hold an owned pet, or petObj is null and the type check throws.
	/// </summary>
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

	/// <summary>
	/// Formats the localized skill template, with "@" turned into a newline, for the owned level
	/// and the next one; a pet not owned shows its level-1 value for both. Pirate at level 3 gives
	/// step 2, so 0.1 + 0.1 = "20%". The pet must be configured, as petData is read without a null
	/// check.
	/// </summary>
	public void GetPetSkillDescription(PetEnum petid, out string skillcurrent, out string skillnext)
	{
		skillcurrent = string.Empty;
		skillnext = string.Empty;
		PetData petData = GetPetData(petid);
		int curStep = 0;
		int nextStep = 1;
		PetObj petObj = GetPetObj(petid);
		if (petObj != null)
		{
			curStep = Math.Max(0, petObj.level - 1);
			nextStep = curStep + 1;
		}
		string petUnlockInfo = Localization.GetPetUnlockInfo(petid.ToInt());
		petUnlockInfo = petUnlockInfo.Replace("@", "\n");
		switch (petData.id)
		{
		case PetEnum.Pet_Goat:
			skillcurrent = string.Format(petUnlockInfo, 1 + curStep);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, 1 + nextStep);
			}
			break;
		case PetEnum.Pet_Bear:
		case PetEnum.Pet_Octopus:
		case PetEnum.Pet_Duck:
		case PetEnum.Pet_Crocodile:
			// Mirrors GetNeedPower, so the shown value matches the actual charge need at that
			// level.
			skillcurrent = string.Format(petUnlockInfo, petData.needPowerPoint - curStep * 20);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, petData.needPowerPoint - nextStep * 20);
			}
			break;
		case PetEnum.Pet_Joke:
			skillcurrent = string.Format(petUnlockInfo, 1 + curStep);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, 1 + nextStep);
			}
			break;
		case PetEnum.Pet_Rabbit:
			skillcurrent = string.Format(petUnlockInfo, 1 + curStep);
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, 1 + nextStep);
			}
			break;
		case PetEnum.Pet_Pirate:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + curStep * 0.05).ToString("0%"));
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, (0.1 + nextStep * 0.05).ToString("0%"));
			}
			break;
		case PetEnum.Pet_Anole1:
		case PetEnum.Pet_Anole2:
		case PetEnum.Pet_Anole3:
		case PetEnum.Pet_Anole4:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + curStep * 0.1).ToString("0%"));
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, (0.1 + nextStep * 0.1).ToString("0%"));
			}
			break;
		case PetEnum.Pet_Anole5:
			skillcurrent = string.Format(petUnlockInfo, (0.2 + curStep * 0.2).ToString("0%"));
			if (petObj == null)
			{
				skillnext = skillcurrent;
			}
			else
			{
				skillnext = string.Format(petUnlockInfo, (0.2 + nextStep * 0.2).ToString("0%"));
			}
			break;
		}
	}

	/// <summary>
	/// Same values as the other overload but for a given level, and the next-level text is always
	/// computed.
	/// </summary>
	public void GetPetSkillDescription(PetEnum petid, int petlevel, out string skillcurrent, out string skillnext)
	{
		skillcurrent = string.Empty;
		skillnext = string.Empty;
		PetData petData = GetPetData(petid);
		int curStep = Math.Max(0, petlevel - 1);
		int nextStep = curStep + 1;
		string petUnlockInfo = Localization.GetPetUnlockInfo(petid.ToInt());
		petUnlockInfo = petUnlockInfo.Replace("@", "\n");
		switch (petData.id)
		{
		case PetEnum.Pet_Goat:
			skillcurrent = string.Format(petUnlockInfo, 1 + curStep);
			skillnext = string.Format(petUnlockInfo, 1 + nextStep);
			break;
		case PetEnum.Pet_Bear:
		case PetEnum.Pet_Octopus:
		case PetEnum.Pet_Duck:
		case PetEnum.Pet_Crocodile:
			skillcurrent = string.Format(petUnlockInfo, petData.needPowerPoint - curStep * 20);
			skillnext = string.Format(petUnlockInfo, petData.needPowerPoint - nextStep * 20);
			break;
		case PetEnum.Pet_Joke:
			skillcurrent = string.Format(petUnlockInfo, 1 + curStep);
			skillnext = string.Format(petUnlockInfo, 1 + nextStep);
			break;
		case PetEnum.Pet_Rabbit:
			skillcurrent = string.Format(petUnlockInfo, 1 + curStep);
			skillnext = string.Format(petUnlockInfo, 1 + nextStep);
			break;
		case PetEnum.Pet_Pirate:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + curStep * 0.05).ToString("0%"));
			skillnext = string.Format(petUnlockInfo, (0.1 + nextStep * 0.05).ToString("0%"));
			break;
		case PetEnum.Pet_Anole1:
		case PetEnum.Pet_Anole2:
		case PetEnum.Pet_Anole3:
		case PetEnum.Pet_Anole4:
			skillcurrent = string.Format(petUnlockInfo, (0.1 + curStep * 0.1).ToString("0%"));
			skillnext = string.Format(petUnlockInfo, (0.1 + nextStep * 0.1).ToString("0%"));
			break;
		case PetEnum.Pet_Anole5:
			skillcurrent = string.Format(petUnlockInfo, (0.2 + curStep * 0.2).ToString("0%"));
			skillnext = string.Format(petUnlockInfo, (0.2 + nextStep * 0.2).ToString("0%"));
			break;
		}
	}

	/// <summary>
	/// Adds ten percent of the base per pet level, truncated: base 50 at level 3 gives (int)(15) +
	/// 50 = 65. Colors without a mapped pet, or mapped to a pet not owned, return the base
	/// unchanged.
	/// </summary>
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

	/// <summary>
	/// Returns false and changes nothing when the player has too few points; otherwise deducts,
	/// persists and counts one spend under the current source if one is set.
	/// </summary>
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

	/// <summary>
	/// Always adds and persists; the analytics tally is skipped when no source is set.
	/// </summary>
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
		if (value.level >= MAX_LEVEL)
		{
			return false;
		}
		// Uses the same exps index as GetLevelUpNeed, so the two agree on cost.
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

	/// <summary>
	/// A lower rank number qualifies: a pet with param 10 unlocks at rank 10 or better. Each unlock
	/// saves on its own.
	/// </summary>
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

	/// <summary>
	/// One extra chance per goat level, e.g. level 3 gives 3.
	/// </summary>
	public int GetPetExtraChallengeChance(int level)
	{
		return 0 + level;
	}

	/// <summary>
	/// Passive pets count whenever owned; other pets only while in a challenge slot.
	/// </summary>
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

	/// <summary>
	/// Each goat level-up grants one challenge item, tallied under the "Pet" source.
	/// </summary>
	public void CheckPetLevelUpChallengeChance(PetObj pet)
	{
		if (pet.petData.id == PetEnum.Pet_Goat)
		{
			GlobalVars.ResourceSource = "Pet";
			GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Challenge, 1, 0);
		}
	}

	/// <summary>
	/// Rabbit level times 60, e.g. level 2 gives 120; 0 when the rabbit is not owned.
	/// </summary>
	public int GetReduceHeartInterval()
	{
		PetObj petObj = Singleton.GetPetObj(PetEnum.Pet_Rabbit);
		if (petObj != null)
		{
			return petObj.level * 60;
		}
		return 0;
	}

	/// <summary>
	/// Fills both directions so lookups work by item or by pet; adding an item or pet twice throws.
	/// </summary>
	private void AddItemPetRelation(PurchasedItem item, PetEnum pet)
	{
		m_petsToItem.Add(pet, item);
		m_itemToPets.Add(item, pet);
	}
}
