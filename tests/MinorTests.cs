// Item time limits. A reward of the colour booster with minutes (Name:1:minutes) is not stocked but
// makes the booster free on every stage info for those minutes (DB Key_Limit_Start_Time / Key_Item_Limit_Time);
// another such reward adds its minutes to what is left.
using System;
using Xunit;

public class MinorTests
{
	const PurchasedItem Booster = PurchasedItem.ItemPreGame_AddEatColor;

	static string BoosterState()
	{
		ActivityPlay.OpenStage(3);
		string sprite = GameSession.Window<UIStageInfo>().GetChildComponent<UISprite>("State2").spriteName;
		Assert.True(GameSession.Click<UIStageInfo>("CloseBtn"));
		Assert.True(GameSession.StepUntil(() => GameSession.Window<UIStageInfo>() == null, 100));
		return sprite;
	}

	[Fact]
	public void ATimedColourBoosterIsFreeOnTheStageInfoForItsMinutes()
	{
		GameSession.EnterMap();
		ActivityPlay.Progress(2);
		DB.DeleteKey(ItemTimeLimitManager.Key_Limit_Start_Time + Booster);
		DB.DeleteKey(ItemTimeLimitManager.Key_Item_Limit_Time + Booster);
		int stock = GameUserItemManager.Instance.GetItemCount(Booster);
		GameSession.TakeErrors();

		GameUserItemManager.Instance.AddItem(Booster, 1, 30);
		Assert.Equal(stock, GameUserItemManager.Instance.GetItemCount(Booster));
		Assert.Equal("CheckSelectFree", BoosterState());
		GameUserItemManager.Instance.AddItem(Booster, 1, 30);
		Assert.Equal(60, DB.GetInt(ItemTimeLimitManager.Key_Item_Limit_Time + Booster));

		DB.SetString(ItemTimeLimitManager.Key_Limit_Start_Time + Booster, Convert.ToString(GlobalVars.TimeUtcNow.AddMinutes(-61)));
		Assert.NotEqual("CheckSelectFree", BoosterState());
		Assert.False(DB.HasKey(ItemTimeLimitManager.Key_Limit_Start_Time + Booster));
		Assert.DoesNotContain("Exception", GameSession.TakeErrors());
	}
}
