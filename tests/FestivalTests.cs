// Festival events. Halloween and Christmas each open a festival map from the HUD (or the login push) while the build
// switch is on, the player has reached the opening level and the festival runs (it lasts as long as
// its window, from the day the player first saw it: DB Key_User_Open_Date<name>); Christmas also
// needs the server's switch (ServerFlag OpenChristmas=1). Festival stages are played on the
// activity's energy, and reward carts and star boxes are handed out on the map.
using System;
using UnityEngine;
using Xunit;

public class FestivalTests
{
	static FestivalActivity Halloween { get { return FestivalManager.Instance.halloweenActivity; } }
	static ChristmasActivity Christmas { get { return (ChristmasActivity)FestivalManager.Instance.christmasActivity; } }

	// The map with a player past stage 10, for whom the festival of that name started now.
	static void Begin(string festival)
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(10);
		GameEnviroment.Instance.OpenHalloween = festival == "Halloween";
		GameEnviroment.Instance.OpenChristmas = festival == "Christmas";
		ServerFlag.Instance.LoadServerFlag(festival == "Christmas" ? "OpenChristmas,1" : "");
		DB.SetString(FestivalActivity.Key_User_Open_Date + festival, Convert.ToString(GlobalVars.TimeNow));
		GameSession.TakeErrors();
	}

	// Closes the festival map (and what is over it) back to the normal map.
	static void End(string closeButton)
	{
		LoginState.Instance.CloseAllPopUpWindow();
		GameSession.Step(30);
		Assert.True(GameInput.Click(closeButton));
		GameSession.Step(60);
		Assert.False(FestivalManager.Instance.isFestivalMode);
		GameEnviroment.Instance.OpenHalloween = false;
		GameEnviroment.Instance.OpenChristmas = false;
		ServerFlag.Instance.LoadServerFlag("");
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}

	static void OpenFestivalMap(string hudButton)
	{
		HudManager.Instance.ShowMapItems();
		Assert.True(GameInput.Click(hudButton));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 200), "no stage info over the festival map");
	}

	[Fact]
	public void HalloweenStagesWonOnTheFestivalMapBringTheRewardCartAndTheSecondMap()
	{
		Begin("Halloween");
		Halloween.FinishedStageId = 4;
		Halloween.rewards[0].HadReward = false;
		Halloween.rewards[1].HadReward = false;
		OpenFestivalMap("HalloweenBtn");
		Assert.NotNull(GameSession.Window<UIHalloweenMap>());
		Assert.Equal("第 5 关", GameSession.Label<UIStageInfo>("StageLabel"));

		ActivityPlay.PlayAndWin();
		Assert.Equal(5, Halloween.FinishedStageId);
		Assert.Equal(3, Halloween.GetStageStars(4));
		int coins = LocalUser.Current.Coins;
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIHalloweenReward>() != null, 500), "no reward cart");
		Assert.True(GameSession.StepUntil(() => GameSession.Click<UIHalloweenReward>("ButtonGetReward"), 300));
		Assert.Equal(coins + 50, LocalUser.Current.Coins);
		Assert.True(Halloween.rewards[0].HadReward);

		// The cart's flight ends on the second map at stage 6, and the progress outlives a reload.
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 1000));
		Assert.Equal("第 6 关", GameSession.Label<UIStageInfo>("StageLabel"));
		Assert.True(UIWindowManager.Singleton.GetUIWindow<UIHalloweenMap>().GetChildComponent<Transform>("Map2").gameObject.activeSelf);
		FestivalManager.Instance.Reload();
		Assert.Equal(5, Halloween.FinishedStageId);
		Assert.True(Halloween.rewards[0].HadReward);
		End("ButtonClose");
	}

	[Fact]
	public void TheNextStageAfterAWinIsOfferedOnTheFestivalMapWhichClosesToACleanMap()
	{
		Begin("Halloween");
		Halloween.FinishedStageId = 1;
		Halloween.energy.EnergyCount = 5;
		OpenFestivalMap("HalloweenBtn");
		ActivityPlay.PlayAndWin();
		Assert.True(GameSession.Click<UIRetry>("NextLevelBtnActivity"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null && !GlobalVars.IsLoading, 300));
		Assert.Equal("第 3 关", GameSession.Label<UIStageInfo>("StageLabel"));
		Assert.Null(GameSession.Window<UIGameBackground>());
		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() == null, 100));
		End("ButtonClose");
		Assert.Equal(StateEnum.Map, BaseApplication.BaseSingleton.CurStateEnum);
		Assert.Null(GameSession.Window<UIGameBackground>());
		Assert.Null(GameSession.Window<UIStageInfo>());
	}

	[Fact]
	public void AQuitFestivalStageCostsEnergyWhichComesBackWithTimeOrCoins()
	{
		Begin("Halloween");
		Halloween.FinishedStageId = 0;
		Halloween.energy.EnergyCount = 1;
		HudManager.Instance.ShowMapItems();
		Assert.True(FestivalManager.Instance.LoginPush());
		Assert.True(GameSession.StepUntil(() => GameSession.Click<UIHalloweenPush>("ButtonSure"), 300), "no push");
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 200));
		ActivityPlay.Play();
		ActivityPlay.Match();
		Assert.True(GameInput.Click("MainBtn"));
		GameSession.Step(30);
		Assert.True(GameInput.Click("OutBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Click<UIQuitGame>("HalloweenQuitBtn"), 100));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIHalloweenMap>() != null, 300));
		Assert.Equal(0, FestivalManager.Instance.GetActivityEnergy());
		Assert.Equal("0", GameSession.Label<UIHalloweenMap>("LabelEnergy"));

		// Without energy a stage offers energy for coins, or the store to a player without them.
		ActivityPlay.SetCoins(0);
		Assert.True(GameSession.Click<UIHalloweenMap>("Level1"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIHalloweenMap>("ButtonBuyEnergy"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStore>() != null, 100));
		LoginState.Instance.CloseAllPopUpWindow();
		ActivityPlay.SetCoins(100);
		Assert.True(GameSession.Click<UIHalloweenMap>("Level1"));
		GameSession.Step(30);
		Assert.True(GameSession.Click<UIHalloweenMap>("ButtonBuyEnergy"));
		Assert.Equal(70, LocalUser.Current.Coins);
		Assert.Equal(1, FestivalManager.Instance.GetActivityEnergy());
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 100));

		// One energy comes back each interval since the last change, up to the most.
		FestivalEnergy energy = Halloween.energy;
		energy.LastChangeTime = GlobalVars.TimeUtcNow.AddSeconds(-2.5 * energy.energyInterval);
		energy.RefreshEnergy();
		Assert.Equal(3, energy.EnergyCount);
		energy.LastChangeTime = GlobalVars.TimeUtcNow.AddDays(-1);
		energy.RefreshEnergy();
		Assert.Equal(energy.maxEnergyCount, energy.EnergyCount);
		End("ButtonClose");
	}

	[Fact]
	public void ChristmasStarsOpenBoxesAndItsGiftBoxesFollowTheStagesWon()
	{
		Begin("Christmas");
		Christmas.FinishedStageId = 2;
		Christmas.EnergyCount = ChristmasActivity.MaxEnergyCount;
		for (int i = 0; i < Christmas.rewards.Count; i++)
			Christmas.rewards[i].HadReward = false;
		for (int i = 0; i < Christmas.starsBox.Count; i++)
			Christmas.starsBox[i].HadReward = false;
		for (int i = 0; i < Christmas.stages.Count; i++)
			Christmas.SetStageStars(i, i < 2 ? 3 : 0);
		HudManager.Instance.ShowMapItems();
		Assert.True(GameInput.Click("ChristmasBtn"));

		// Six stars open the first star box.
		int coins = LocalUser.Current.Coins;
		int exchanges = GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Exchange);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIChristmasReward>() != null, 300), "no star box");
		Assert.True(GameSession.Click<UIChristmasReward>("ButtonGetReward"));
		Assert.Equal(coins + 30, LocalUser.Current.Coins);
		Assert.Equal(exchanges + 1, GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Exchange));
		Assert.True(Christmas.starsBox[0].HadReward);

		// Winning stage 3 opens the first gift box.
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() != null, 1500), "no stage info after the box");
		Assert.Equal("第 3 关", GameSession.Label<UIStageInfo>("StageLabel"));
		ActivityPlay.PlayAndWin();
		Assert.Equal(3, Christmas.FinishedStageId);
		Assert.True(GameSession.Click<UIRetry>("CloseBtn"));
		coins = LocalUser.Current.Coins;
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIChristmasReward>() != null, 500), "no gift box");
		Assert.True(GameSession.Click<UIChristmasReward>("ButtonGetReward"));
		Assert.Equal(coins + 50, LocalUser.Current.Coins);
		Assert.True(Christmas.rewards[0].HadReward);
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIChristmasReward>() == null, 1500), "the gift box stays open");
		End("ButtonClose");
	}

	[Fact]
	public void AChristmasGiftBoxShowsItsBoardWhileTheEnergyIsNotFull()
	{
		Begin("Christmas");
		Christmas.FinishedStageId = 0;
		Christmas.EnergyCount = 1;
		OpenFestivalMap("ChristmasBtn");
		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() == null, 100));
		// With one candy left the board of a tapped gift box stays open until it is closed.
		Assert.True(GameSession.Click<UIChristmasMap>("Reward1"));
		GameSession.Step(30);
		Assert.NotNull(GameInput.FindButton("ButtonCloseGift"));
		Assert.True(GameSession.Click<UIChristmasMap>("ButtonCloseGift"));
		End("ButtonClose");
	}

	[Fact]
	public void FestivalsOpenOnlyWithTheirSwitchesLevelAndDaysAndChristmasRestartsAfterThreeFailures()
	{
		Begin("Christmas");
		Transform board = HudBoard("ChristmasBoard");
		HudManager.Instance.ShowMapItems();
		Assert.True(board.gameObject.activeSelf);
		ServerFlag.Instance.LoadServerFlag("");
		HudManager.Instance.ShowMapItems();
		Assert.False(board.gameObject.activeSelf);

		// Christmas gives three tries: the third failure takes one energy and starts the stages again.
		ServerFlag.Instance.LoadServerFlag("OpenChristmas,1");
		Christmas.RefreshActive();
		Christmas.FinishedStageId = 4;
		Christmas.EnergyCount = ChristmasActivity.MaxEnergyCount;
		Christmas.energy.EnergyCount = 2;
		Christmas.rewards[Christmas.rewards.Count - 1].HadReward = false;
		FestivalManager.Instance.LevelFail();
		FestivalManager.Instance.LevelFail();
		Assert.Equal(4, Christmas.FinishedStageId);
		FestivalManager.Instance.LevelFail();
		Assert.Equal(0, Christmas.FinishedStageId);
		Assert.Equal(1, Christmas.energy.EnergyCount);
		GameEnviroment.Instance.OpenChristmas = false;

		// Halloween: its switch, stage 10 and sixteen days from the player's first day.
		GameEnviroment.Instance.OpenHalloween = true;
		string key = FestivalActivity.Key_User_Open_Date + "Halloween";
		DB.SetString(key, Convert.ToString(GlobalVars.TimeNow.AddDays(-10)));
		Halloween.RefreshActive();
		Assert.True(Halloween.IsActive);
		Assert.InRange(Halloween.GetActivityCountDown().TotalDays, 5.9, 6.1);
		LocalUser.Current.StageAvailableCount = 9;
		Halloween.RefreshActive();
		Assert.False(Halloween.IsActive);
		LocalUser.Current.StageAvailableCount = 11;
		DB.SetString(key, Convert.ToString(GlobalVars.TimeNow.AddDays(-17)));
		Halloween.RefreshActive();
		Assert.False(Halloween.IsActive);
		Assert.False(DB.HasKey(key));
		GameEnviroment.Instance.OpenHalloween = false;
		ServerFlag.Instance.LoadServerFlag("");
		HudManager.Instance.ShowMapItems();
		Assert.False(HudBoard("HalloweenBoard").gameObject.activeSelf);
	}

	static Transform HudBoard(string name)
	{
		return HudManager.Instance.GetChildComponent<Transform>(name);
	}
}
