/*
 * Holds static game settings: lucky-draw, gift and coin defaults, and a reward list for new
 * players. InitVersionCode fills the version fields of GameEnviroment for the current skin. Init
 * overwrites the stage thresholds and fills GuideRewards from a ConfigOperator. InitBuildConfig
 * parses comma-separated coin tables and map-area end positions, writing the latter into
 * CapsConfig.
 */
using System;
using System.Collections.Generic;

public class CustomConfig
{
    #region Fields
    public static string ProjectCode = "ComeOnCooky";
    /// <summary>
    /// Starting at 800 with an acceleration of -80, speed reaches zero after 10 units of whatever
    /// time step the consumer applies.
    /// </summary>
    public static float LukyDrawStartSpeed = 800f;
    public static float LuckyDrawAccelerate = -80;
    /// <summary>
    /// These stage defaults are overwritten unconditionally by Init.
    /// </summary>
    public static int OpenLuckyDrawStage = 25;
    public static int OpenGiftStage = 0;
    public static int DrawCoin = 70;
	public static readonly string BeeEatEffect = "MilkPotbrokenEffect";
    public static int OpenFailWatchVideoStage;
    /// <summary>
    /// CoinBase and CoinExtra stay null until InitBuildConfig finds a non-empty string for each.
    /// </summary>
    public static int[] CoinBase;
    public static int[] CoinExtra;

    //新手奖励发放物品数据
    public static List<GameRewards> GuideRewards = new List<GameRewards>();

    /// <summary>
    /// Each branch sets a numeric version, a display string and GAVersion for one skin. A skin
    /// without a branch leaves all three unchanged. Display strings differ in style: some are the
    /// bare number, others dotted and equal to GAVersion.
    /// </summary>
    public static void InitVersionCode()
    {
		if (GameEnviroment.Instance.CurSkin == SkinName.Cooky)
        {
            GameEnviroment.Instance.clientVersionNumber = 833935;
            GameEnviroment.Instance.VersionString = "833935";
            GameEnviroment.Instance.GAVersion = "8.3.3935";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
        {
            // Only this skin varies by channel: GooglePlay gets one version set, and every other
            // channel gets the other.
            if (GameEnviroment.Instance.EditorChannel == Channel.GooglePlay)
            {
                GameEnviroment.Instance.clientVersionNumber = 8500000;
                GameEnviroment.Instance.VersionString = "8500000";
                GameEnviroment.Instance.GAVersion = "8.50.0000";
            }
            else
            {
                GameEnviroment.Instance.clientVersionNumber = 1003115;
                GameEnviroment.Instance.VersionString = "1003115";
                GameEnviroment.Instance.GAVersion = "1.0.3115";
            }
        }else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 784000;
            GameEnviroment.Instance.VersionString = "784000";
            GameEnviroment.Instance.GAVersion = "7.8.4000";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
        {
            GameEnviroment.Instance.clientVersionNumber = 190000;
            GameEnviroment.Instance.VersionString = "190000";
            GameEnviroment.Instance.GAVersion = "1.9.0000";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 847;
            GameEnviroment.Instance.VersionString = "8.4.7";
            GameEnviroment.Instance.GAVersion = "8.4.7";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.JewelMania)
        {
            GameEnviroment.Instance.clientVersionNumber = 807000;
            GameEnviroment.Instance.VersionString = "807000";
            GameEnviroment.Instance.GAVersion = "8.0.7000";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.CandyMania)
        {
            GameEnviroment.Instance.clientVersionNumber = 140;
            GameEnviroment.Instance.VersionString = "1.4.0";
            GameEnviroment.Instance.GAVersion = "1.4.0";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.FarmCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 846;
            GameEnviroment.Instance.VersionString = "8.4.6";
            GameEnviroment.Instance.GAVersion = "8.4.6";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.JellyJam)
        {
            GameEnviroment.Instance.clientVersionNumber = 134;
            GameEnviroment.Instance.VersionString = "134";
            GameEnviroment.Instance.GAVersion = "1.3.4";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.FruitBlast)
        {
            GameEnviroment.Instance.clientVersionNumber = 124;
            GameEnviroment.Instance.VersionString = "1.2.4";
            GameEnviroment.Instance.GAVersion = "1.2.4";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.JewelCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 846;
            GameEnviroment.Instance.VersionString = "8.4.6";
            GameEnviroment.Instance.GAVersion = "8.4.6";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.ToyCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 846;
            GameEnviroment.Instance.VersionString = "8.4.6";
            GameEnviroment.Instance.GAVersion = "8.4.6";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.BillingCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 122;
            GameEnviroment.Instance.VersionString = "1.2.2";
            GameEnviroment.Instance.GAVersion = "1.2.2";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.JewelTemple)
        {
            GameEnviroment.Instance.clientVersionNumber = 847;
            GameEnviroment.Instance.VersionString = "8.4.7";
            GameEnviroment.Instance.GAVersion = "8.4.7";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.JellyCrush)
        {
            GameEnviroment.Instance.clientVersionNumber = 101;
            GameEnviroment.Instance.VersionString = "1.0.1";
            GameEnviroment.Instance.GAVersion = "1.0.1";
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.JewelWitch)
        {
            GameEnviroment.Instance.clientVersionNumber = 103;
            GameEnviroment.Instance.VersionString = "1.0.3";
            GameEnviroment.Instance.GAVersion = "1.0.3";
        }
    }

    public static void Init(ConfigOperator config)
    {
        // Rewards are pipe-separated, and each piece is converted by
        // CapsConfig.TranslateStrToRewards. Empty pieces are dropped, so an empty value adds
        // nothing. The list is only appended to here, never cleared.
        var guideRewards = config.GetStringValue("GuideRewards").Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < guideRewards.Length; i++)
        {
            CustomConfig.GuideRewards.Add(CapsConfig.TranslateStrToRewards(guideRewards[i]));
        }

        // Whatever GetIntValue returns replaces the defaults declared above.
        OpenLuckyDrawStage = config.GetIntValue("OpenLuckyDrawStage");
        OpenGiftStage = config.GetIntValue("OpenGiftStage");
        OpenFailWatchVideoStage = config.GetIntValue("OpenFailWatchVideoStage");
    }
    public static void InitBuildConfig(ConfigOperator config)
    {
        // When a value is empty or missing, the previous array is left as it was: null by default
        // for the coin tables.
        var coinBaseStr = config.GetStringValue("CoinBase");
        if (!string.IsNullOrEmpty(coinBaseStr))
        {
            // Split(',') keeps empty entries, so "10,,20" gives three elements and a trailing
            // comma adds one more, each passed to ToInt.
            var arr = coinBaseStr.Split(',');
            CoinBase = new int[arr.Length];
            for (int i = 0; i < CoinBase.Length; i++)
            {
                CoinBase[i] = arr[i].ToInt();
            }
        }
        var coinExtraStr = config.GetStringValue("CoinExtra");
        if (!string.IsNullOrEmpty(coinExtraStr))
        {
            var arr = coinExtraStr.Split(',');
            CoinExtra = new int[arr.Length];
            for (int i = 0; i < CoinExtra.Length; i++)
            {
                CoinExtra[i] = arr[i].ToInt();
            }
        }
        var mapAreaEndPosZStr = config.GetStringValue("MapAreaEndPosZ");
        if (!string.IsNullOrEmpty(mapAreaEndPosZStr))
        {
            var arr = mapAreaEndPosZStr.Split(',');
            // Parsed positions replace the CapsConfig array rather than a field of this class.
            CapsConfig.MapAreaEndPoszArray = new float[arr.Length];
            for (int i = 0; i < CapsConfig.MapAreaEndPoszArray.Length; i++)
            {
                // InvariantCulture makes "12.5" parse as 12.5 on any device locale. Commas
                // separate the list entries, so the values themselves must use a dot as the
                // decimal mark.
                CapsConfig.MapAreaEndPoszArray[i] = Convert.ToSingle(arr[i], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
    #endregion
}
