// Issue 10: the parsing rules of the game's text tables, through its own loaders (CapsConfig,
// ConfigOperator, ResourceManager and the managers' table parsers), with tables handed in as a
// downloaded config, which wins over the shipped copy.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

public class ConfigTests
{
	// Hands the game these tables as the server's downloaded config (as the loading does), or none.
	static void Download(params ConfigFileItem[] files)
	{
		if (files.Length > 0)
			DB.SetString("DownloadedConfigContent", ZipHelper.GZipCompressString(JsonConvert.SerializeObject(files)));
		else
			DB.DeleteKey("DownloadedConfigContent");
		CloudLoginManager.Instance.LoadDownloadConfig();
	}

	static ConfigFileItem File(string name, string content)
	{
		return new ConfigFileItem { FileName = name, Content = content };
	}

	[Fact]
	public void CommentAndBlankLinesAreSkippedAndColumnsSplitOnTabsAndSpaces()
	{
		GameSession.Boot();
		try
		{
			Download(File("Probe", "// head\r\n\r\n1\t a  b\r\n   // indented\n2 c\n"),
				File("Keys", "// keys\nCoinBase\t120\nNoValue\n"));
			var rows = new List<string[]>();
			var comments = new List<string>();
			CapsConfig.LoadConfigFile("Probe", rows.Add, comments.Add);
			Assert.Equal(new[] { new[] { "1", "a", "b" }, new[] { "2", "c" } }, rows);
			Assert.Equal(new[] { "// head", "   // indented" }, comments);

			var keys = new ConfigOperator("Keys");
			Assert.Equal(120, keys.GetIntValue("CoinBase"));
			Assert.Equal(string.Empty, keys.GetStringValue("NoValue"));
			Assert.Equal(0, keys.GetIntValue("NoValue"));
			Assert.Equal(string.Empty, keys.GetStringValue("// keys"));
		}
		finally
		{
			Download();
		}
		Assert.Equal(string.Empty, ResourceManager.Singleton.LoadTextFile("Probe"));
	}

	[Fact]
	public void RewardStringsTranslateToTypedRewards()
	{
		GameRewards rewards = CapsConfig.TranslateStrToRewards("Gold:100,PetPoint:20,Gift:3,ItemInGame_Hammer:2,Item_InfiniteHeart:1:2");
		Assert.Equal(new[] { GameRewardType.Gold, GameRewardType.PetPoint, GameRewardType.Gift, GameRewardType.Item, GameRewardType.Item },
			rewards.Items.ConvertAll(r => r.Type));
		Assert.Equal(new[] { 100, 20, 3, 2, 1 }, rewards.Items.ConvertAll(r => r.Value));
		Assert.Equal(PurchasedItem.ItemInGame_Hammer, rewards.Items[3].ItemId);
		Assert.Equal(PurchasedItem.Item_InfiniteHeart, rewards.Items[4].ItemId);
		Assert.Equal(new[] { 0, 0, 0, 0, 2 }, rewards.Items.ConvertAll(r => r.TimeLimit));
		Assert.Empty(CapsConfig.TranslateStrToRewards(string.Empty).Items);
		Assert.ThrowsAny<ArgumentException>(() => CapsConfig.TranslateStrToRewards("Diamond:5"));
	}

	[Fact]
	public void AMissionRowWithoutItsRewardColumnLoadsWithoutRewards()
	{
		GameSession.Boot();
		int saved = LocalUser.Current.CurMission;
		try
		{
			Download(File("Mission", "// id type values rewards\n0\t3\t3\n1\t1\t30,1\tGold:30\n"));
			DB.SetInt("CurMission", 0);
			MissionManager.Instance.Reload();
			Assert.Null(MissionManager.Instance.GetCurMissionReward());
			Assert.Equal(3, MissionManager.Instance.GetCurMissionTargetProgress());
			MissionManager.Instance.ChangeMission(1);
			Assert.Equal(30, MissionManager.Instance.GetCurMissionReward().Items[0].Value);
			Assert.True(MissionManager.IsMatchMission(MissionManager.Instance.CurMission, MissionManager.MissionCase.CollectColors, 1, 7));
			Assert.False(MissionManager.IsMatchMission(MissionManager.Instance.CurMission, MissionManager.MissionCase.CollectColors, 2, 0));
		}
		finally
		{
			Download();
			DB.SetInt("CurMission", saved);
			MissionManager.Instance.Reload();
		}
	}
}
