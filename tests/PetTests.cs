// Pets — unlocked by clearing their stage, shown and levelled up from the profile, charged by block
// colours in a level.
using Xunit;

public class PetTests
{
	[Fact]
	public void ClearingStageFourUnlocksTheGoatWhichLevelsUpWithPetPoints()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(3);
		try
		{
			DB.DeleteKey("Pets");
			PetManager.Singleton.Reload();
			Assert.Empty(PetManager.Singleton.MyPets);
			GlobalVars.AutoJumpStage = true;
			Assert.True(GameSession.TapMap("Stage4"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));
			Assert.True(GameSession.Click<UIStageInfo>("PlayBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIRetry>() != null, 1500));
			GlobalVars.AutoJumpStage = false;
			Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
			Assert.True(ActivityPlay.WaitForPopUp<UIUnlockPet>(500));
			Assert.Equal(new[] { PetEnum.Pet_Goat }, PetManager.Singleton.MyPets.Keys);
			Assert.True(GameSession.Click<UIUnlockPet>("OKBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIUnlockPet>() == null, 100));

			PetManager.Singleton.AddPetPoint(50 - LocalUser.Current.PetPoint);
			int tickets = GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge);
			Assert.True(GameInput.Click("MyInfoBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIUserInfo>() != null, 100));
			Assert.True(GameSession.Click<UIUserInfo>("PetCard1"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPetList>() != null, 100));
			Assert.Equal("Lv 1", GameSession.Label<UIPetList>("PetLevel"));
			Assert.Equal("奖励型技能", GameSession.Label<UIPetList>("PetType"));
			Assert.True(GameSession.Click<UIPetList>("LevelUpBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Label<UIPetList>("PetLevel") == "Lv 2", 100));
			Assert.Equal(2, PetManager.Singleton.GetPetObj(PetEnum.Pet_Goat).level);
			Assert.Equal(30, LocalUser.Current.PetPoint);
			Assert.Equal(tickets + 1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge));
			Assert.Equal("1,2,", DB.GetString("Pets"));

			Assert.True(GameSession.Click<UIPetList>("CancelBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPetList>() == null, 100));
			Assert.True(GameSession.Click<UIUserInfo>("CancelBtn"));
		}
		finally
		{
			GlobalVars.AutoJumpStage = false;
			GameSession.SetStageProgress(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	[Fact]
	public void LevelUpPaysTheShortfallInCoinsAndAChargingPetFillsFromItsColour()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(11);
		DB.DeleteKey("Pets");
		PetManager pets = PetManager.Singleton;
		pets.Reload();
		pets = PetManager.Singleton;
		Assert.Equal(new[] { PetEnum.Pet_Goat, PetEnum.Pet_Bear }, pets.MyPets.Keys);

		pets.AddPetPoint(15 - LocalUser.Current.PetPoint);
		PaymentManager.GetInstance().AddCoins(100, false);
		int coins = LocalUser.Current.Coins;
		pets.GetLevelUpNeed(PetEnum.Pet_Bear, out int needGold, out int needPoint, out int basePoint);
		Assert.Equal(new[] { 5, 5, 20 }, new[] { needGold, needPoint, basePoint });
		pets.LevelUp(PetEnum.Pet_Bear);
		Assert.Equal(2, pets.GetPetObj(PetEnum.Pet_Bear).level);
		Assert.Equal(coins - 5, LocalUser.Current.Coins);
		Assert.Equal(0, LocalUser.Current.PetPoint);

		pets.UseInChallenge(PetEnum.Pet_Bear);
		pets.UseInChallenge(PetEnum.Pet_Goat);
		pets.LoadPetsForGame();
		GameUserItemManager.Instance.ClearTemporaryPetItem();
		Assert.False(pets.NeedCollectPower(TBlockColor.None));
		Assert.False(pets.CollectPowerInGame(TBlockColor.Purple, 79));
		Assert.True(pets.CollectPowerInGame(TBlockColor.Purple, 5));
		Assert.Equal(80, pets.GetPetObj(PetEnum.Pet_Bear).collectPower);
		Assert.False(pets.NeedCollectPower(TBlockColor.Purple));
		Assert.Equal(1, GameUserItemManager.Instance.GetItemCountByItemType(PurchasedItem.ItemInGame_Hammer, GameUserItemManager.UserItemType.PetItem));
		GameUserItemManager.Instance.ClearTemporaryPetItem();
		pets.UnLoadPetsForGame();
		pets.DischargeInChallenge(PetEnum.Pet_Bear);
		pets.DischargeInChallenge(PetEnum.Pet_Goat);
		GameSession.SetStageProgress(saved);
	}

	// A hidden pet drawn with coins for the missing pet points is paid once: its buttons stay off while the
	// draw plays, so a second tap doesn't pay again.
	[Fact]
	public void AHiddenPetDrawnWithCoinsIsPaidOnceForADoubleTap()
	{
		GameSession.EnterMap();
		int saved = GameSession.SetStageProgress(11);
		DB.DeleteKey("Pets");
		PetManager.Singleton.Reload();
		PetManager pets = PetManager.Singleton;
		try
		{
			pets.AddPetPoint(50 - LocalUser.Current.PetPoint);
			PaymentManager.GetInstance().AddCoins(1000, false);
			int coins = LocalUser.Current.Coins;
			Assert.True(GameInput.Click("MyInfoBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIUserInfo>() != null, 100));
			Assert.True(GameSession.Click<UIUserInfo>("PetCard1"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPetList>() != null, 100));
			// The cards list the pets that stages unlock first and the two hidden pets last.
			Assert.True(GameInput.Click("Pet(Clone)", 6));
			Assert.Equal("隐藏宠物伙伴", GameSession.Label<UIPetList>("PetName"));
			Assert.True(GameSession.Click<UIPetList>("LevelUpGoldBtn"));
			GameSession.Click<UIPetList>("LevelUpGoldBtn");
			Assert.True(GameSession.StepUntil(() => pets.MyPets.Count > 2, 100));
			GameSession.Step(50);
			Assert.Equal(coins - 50, LocalUser.Current.Coins);
			Assert.Equal(3, pets.MyPets.Count);

			Assert.True(GameSession.Click<UIPetList>("CancelBtn"));
			Assert.True(GameSession.StepUntil(() => GameSession.Window<UIPetList>() == null, 100));
			Assert.True(GameSession.Click<UIUserInfo>("CancelBtn"));
		}
		finally
		{
			DB.DeleteKey("Pets");
			PetManager.Singleton.Reload();
			GameSession.SetStageProgress(saved);
		}
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	// Arriving at some stages the map shows a guide and drops the pop-ups queued before it (the riddle
	// guide at the stage after riddle 1 opens), so the bear's pop-up comes on the stage after its own.
	[Fact]
	public void TheBearPopsUpOnTheMapAfterItsStageIsWon()
	{
		GameSession.EnterMap();
		int saved = LocalUser.Current.FinishedStageCount;
		int stage = PetManager.Singleton.PetsList.Find(p => p.id == PetEnum.Pet_Bear).openStage;
		ActivityPlay.Progress(stage - 1);
		DB.DeleteKey("Pets");
		PetManager.Singleton.Reload();
		Assert.Equal(new[] { PetEnum.Pet_Goat }, PetManager.Singleton.MyPets.Keys);
		ActivityPlay.OpenStage(stage);
		ActivityPlay.PlayAndWin();
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(ActivityPlay.WaitForPopUp<UIUnlockPet>(), "no pet pop-up");
		Assert.Equal(new[] { PetEnum.Pet_Goat, PetEnum.Pet_Bear }, PetManager.Singleton.MyPets.Keys);
		Assert.True(GameSession.Click<UIUnlockPet>("OKBtn"));
		GameSession.SetStageProgress(saved);
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
