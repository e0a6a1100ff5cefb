/*
 * Static lookup helpers that turn special block kinds and grid flags into collection colors,
 * sprite, effect, audio and animation names, and derive a direction between two grid positions. A
 * few results depend on shared global state: the current stage data (bee count and big-grid map),
 * the Christmas festival flag and the first collect color. GetColorByGridFlag and
 * CollectColorToIcon share one encoding, where big-grid colors are 13 plus the map value.
 * GetImgByDelyGen routes a delayed spawn to either the special-block or the grid image lookup.
 */
using UnityEngine;

public class GameUitil
{
	//逻辑用
	public static TBlockColor GetBlockColor(TSpecialBlock special)
	{
		switch (special)
		{
			case TSpecialBlock.Nut:
				return TBlockColor.Nut1;
			case TSpecialBlock.Bee:
				return TBlockColor.Bee;
			case TSpecialBlock.TimeBomb:
				return TBlockColor.TimeBomb;
			case TSpecialBlock.Virus:
				return TBlockColor.Virus;
			case TSpecialBlock.SuperVirus:
				return TBlockColor.SuperVirus;
			case TSpecialBlock.FissionVirus:
				return TBlockColor.FissionVirus;
			case TSpecialBlock.WenXiang:
				return TBlockColor.WenXiang;
			case TSpecialBlock.RandomBox:
				return TBlockColor.RandomBox;
			case TSpecialBlock.Syrup:
				return TBlockColor.Syrup;
			case TSpecialBlock.Rainbow:
				return TBlockColor.ColorBomb;
			case TSpecialBlock.EatLineDir0:
			case TSpecialBlock.EatLineDir1:
				return TBlockColor.LineBomb;
			case TSpecialBlock.Bomb:
				return TBlockColor.Bomb;
			case TSpecialBlock.XBomb:
				return TBlockColor.XBomb;
			case TSpecialBlock.FlyBomb:
				return TBlockColor.FlyBomb;
			case TSpecialBlock.ColorBubble:
				return TBlockColor.ColorBubble;
			case TSpecialBlock.Flame:
				return TBlockColor.Flame;
			}
		return TBlockColor.None;
	}

	/// <summary>
	/// The subtraction on the jelly range keeps two members: the flag equal to Jelly, whose offset
	/// is 0, and the flag whose offset from Jelly equals Jelly's own numeric value. Other flags in
	/// that range match no switch case and return None.
	/// </summary>
	static public TBlockColor GetColorByGridFlag(GridFlag flag, int gridId)
	{
		if (flag >= GridFlag.Jelly && flag <= GridFlag.JellyDouble)
		{
			var type = (GridFlag)(flag - GridFlag.Jelly);
			if (type == 0 || type == GridFlag.Jelly)
			{
				// When the stage requires bees, jelly cells are reported as the Bee color, and
				// CollectColorToIcon shows both Jelly and Bee with the milk icon.
				if (GlobalVars.CurStageData != null && GlobalVars.CurStageData.MinBeeCount > 0)
				{
					return TBlockColor.Bee;
				}
				return TBlockColor.Jelly;
			}
		}

		switch (flag)
		{
			case GridFlag.Stone:
			case GridFlag.Stone2:
			case GridFlag.Stone3:
			case GridFlag.Stone4:
			case GridFlag.Stone5:
			case GridFlag.Stone6:
				return TBlockColor.Stone;
			case GridFlag.Chocolate:
				return TBlockColor.SelfGrowBlock;
			case GridFlag.ChocolateMachine:
				return TBlockColor.SelfGrowBlock;
				case GridFlag.Flower:
				return TBlockColor.Flower;
			case GridFlag.BigBlock:
				// The map value is offset by 13 to form a color, and CollectColorToIcon subtracts
				// 13 back. For example, a map value of 1 gives color 14, whose icon is
				// "BigGridCard1" if 14 is BigGrid1 or BigGrid2. A grid id missing from the map
				// breaks out and yields None.
				if (GlobalVars.CurStageData != null && GlobalVars.CurStageData.BigGridsMap.Count > 0
				&& GlobalVars.CurStageData.BigGridsMap.ContainsKey(gridId))
				{
					return (TBlockColor)(13 + GlobalVars.CurStageData.BigGridsMap[gridId]);
				}
				break;
			case GridFlag.JetBottle:
				return TBlockColor.Cyan;
		}

		return TBlockColor.None;
	}

	/// <summary>
	/// Contains RandomItemBox and Key, which GetBlockColor maps to None.
	/// </summary>
	public static TSpecialBlock[] SpecialDropPrioritylevel = new[] {
		TSpecialBlock.ColorBubble, //泡泡优先级最高
        TSpecialBlock.Bee,
		TSpecialBlock.Syrup,
		TSpecialBlock.TimeBomb,
        TSpecialBlock.Virus,
		TSpecialBlock.FissionVirus,
		TSpecialBlock.SuperVirus,
		TSpecialBlock.WenXiang,
		TSpecialBlock.RandomBox,
		TSpecialBlock.RandomItemBox,
		TSpecialBlock.EatLineDir0,
		TSpecialBlock.EatLineDir1,
		TSpecialBlock.Bomb,
		TSpecialBlock.XBomb,
		TSpecialBlock.FlyBomb,
		TSpecialBlock.Rainbow,
		TSpecialBlock.Key,
		TSpecialBlock.Flame,
		//注意添加魔力球的时候，要考虑到小熊软糖的消失所有特殊方块。
		};

	/// <summary>
	/// Each entry gets a case in GetColorByGridFlag, but JellyDouble only does when it matches the
	/// offset test. ChocolateMachine also has a color there but is not listed here.
	/// </summary>
	public static GridFlag[] IndirectionEatGridFlag = new[]
	{
		GridFlag.Jelly,
		GridFlag.JellyDouble,
		GridFlag.Stone,
		GridFlag.Stone2,
		GridFlag.Stone3,
		GridFlag.Stone4,
		GridFlag.Stone5,
		GridFlag.Stone6,
		GridFlag.Flower,
		GridFlag.BigBlock,
		GridFlag.JetBottle,
        GridFlag.Chocolate,
    };

	public static GridFlag[] OldStageBirthFlag = new[]{
		GridFlag.Birth,
		GridFlag.WenXiangBirth,
		GridFlag.TimeBomberBirth,
		GridFlag.VirusBirth,
		GridFlag.SuperVirusBirth,
		GridFlag.FruitBirth,
		GridFlag.MilkBirth,
		GridFlag.RandomBoxBirth
  };

	/// <summary>
	/// Six kinds count as bombs. TimeBomb and ColorBubble are excluded even though they have
	/// effects of their own.
	/// </summary>
	public static bool IsBomb(TSpecialBlock special)
	{
		return special== TSpecialBlock.FlyBomb
			|| special == TSpecialBlock.Bomb
			|| special == TSpecialBlock.EatLineDir0
			|| special == TSpecialBlock.EatLineDir1
			|| special == TSpecialBlock.Rainbow
			|| special==TSpecialBlock.XBomb;
	}

	//行列方块消除
	static public string GetEatEffectStr(TSpecialBlock special)
	{
		// Bee and Syrup take their effect from CustomConfig and the rest from CapsConfig. Nut
		// returns the literal "Item8", the same name as its sprite. Unlisted kinds such as Key and
		// Flame return an empty string.
		switch (special)
		{
			case TSpecialBlock.Normal:
            case TSpecialBlock.XBomb:
            case TSpecialBlock.TimeBomb:
            case TSpecialBlock.RandomBox:
            case TSpecialBlock.RandomItemBox:
                return CapsConfig.EatEffect;
			case TSpecialBlock.Bee:
				return CustomConfig.BeeEatEffect;
			case TSpecialBlock.ColorBubble:
                return CapsConfig.EatEffect;
            case TSpecialBlock.Bomb:
			case TSpecialBlock.FlyBomb:
                return CapsConfig.BombEatEffect;
			case TSpecialBlock.Rainbow:
                return CapsConfig.RainbowEatEffect;
            case TSpecialBlock.EatLineDir0:
                return CapsConfig.EatEffect;
            case TSpecialBlock.EatLineDir1:
                return CapsConfig.EatEffect;
            case TSpecialBlock.Nut:
				return "Item8";
			case TSpecialBlock.Syrup:
				return CustomConfig.BeeEatEffect;
			case TSpecialBlock.WenXiang:
			case TSpecialBlock.Virus:
			case TSpecialBlock.FissionVirus:
			case TSpecialBlock.SuperVirus:
                return CapsConfig.WenXingEatEffect;
		}
		return string.Empty;
	}

	//各种遍历方式用
	static public string GetSpecialImgStr(TSpecialBlock special)
	{
		// Flame uses the "Stoneman" sprite, and any unlisted kind gets an empty string.
		switch (special)
		{
			case TSpecialBlock.Bee:
				return "Bee";
			case TSpecialBlock.ColorBubble:
                return "ColorBubble1";
            case TSpecialBlock.Bomb:
				return "Bomb1";
			case TSpecialBlock.FlyBomb:
                return "FlyBomb1";
            case TSpecialBlock.Rainbow:
                return "Rainbow";
			case TSpecialBlock.EatLineDir0:
				return "Line1_0";
			case TSpecialBlock.EatLineDir1:
				return "Line1_1";
			case TSpecialBlock.FissionVirus:
				return "FissionVirus";
			case TSpecialBlock.Nut:
				return "Item8";
			case TSpecialBlock.Normal:
				return "Item1";
			case TSpecialBlock.RandomBox:
				return "RandBox1";
			case TSpecialBlock.RandomItemBox:
				return "ItemBox1";
			case TSpecialBlock.SuperVirus:
				return "SuperVirus";
			case TSpecialBlock.Syrup:
				return "Syrup1";
			case TSpecialBlock.TimeBomb:
				return "Timebomb1";
			case TSpecialBlock.Virus:
				return "Virus";
			case TSpecialBlock.WenXiang:
				return "WenXiang";
			case TSpecialBlock.XBomb:
				return "XBomb1";
			case TSpecialBlock.Key:
				return "Key1";
			case TSpecialBlock.Flame:
				return "Stoneman";
			default:
				return string.Empty;
		}
	}

	//也可以用作十字爆炸的特效
	static public string GetEatAudioStr(TSpecialBlock special)
	{
		// Unlike the other lookups, the default is "Eat", so this never returns an empty string.
		switch (special)
		{
			case TSpecialBlock.Bomb:
			case TSpecialBlock.FlyBomb:
				return "CreateBomb";
			case TSpecialBlock.EatLineDir0:
			case TSpecialBlock.EatLineDir1:
			case TSpecialBlock.XBomb:
				return "CreateBombLineX";
			case TSpecialBlock.Rainbow:
				return "CreateRainbow";
			case TSpecialBlock.WenXiang:
			case TSpecialBlock.Virus:
			case TSpecialBlock.FissionVirus:
			case TSpecialBlock.SuperVirus:
				return "EatHex";
			case TSpecialBlock.Bee:
				return "Jelly";
			case TSpecialBlock.Syrup:
				return "Jelly";
			default:
				return "Eat";
		}
	}

	static public string GetEatAnimStr(TSpecialBlock special)
	{
		// Returns null rather than an empty string for the three kinds with no eat animation, so
		// callers must test for null.
		switch (special)
		{
			case TSpecialBlock.RandomBox:
			case TSpecialBlock.Virus:
			case TSpecialBlock.FissionVirus:
				return null;
			default:
				return "EatAnim";
		}
	}

	static public string GetGridImgStr(GridFlag flag)
	{
		// Uses the same offset test as GetColorByGridFlag, but it returns a separate name for each
		// of the two jelly flags. Stones above Stone2 and all other flags give an empty string.
		if (flag >= GridFlag.Jelly && flag <= GridFlag.JellyDouble)
		{
			var type = (GridFlag)(flag - GridFlag.Jelly);
			if (type == 0)
			{
				return "Jelly";
			}
			if (type == GridFlag.Jelly)
			{
				return "JellyDouble";
			}
		}
		switch (flag)
		{
			case GridFlag.Stone:
				return "Stone";
			case GridFlag.Stone2:
				return "Stone2";
			case GridFlag.Chocolate:
				return "SelfGrowBlock";
		}
		return string.Empty;
	}

	static public string GetImgByDelyGen(GameArea.DelyGen gen)
	{
		// A non-Normal special takes precedence over the grid flag. This means Normal's "Item1"
		// sprite is never reached through this path.
		if (gen.genSpecial != TSpecialBlock.Normal)
		{
			return GetSpecialImgStr(gen.genSpecial);
		}
		return GetGridImgStr(gen.genFlag);
	}
	
	static public string CollectColorToIcon(TBlockColor color,bool showJelly = false)
	{
		switch (color)
		{
			case TBlockColor.Purple:
			case TBlockColor.Green:
			case TBlockColor.Blue:
			case TBlockColor.Yellow:
			case TBlockColor.Red:
			case TBlockColor.Cyan:
				// The Christmas sprite is used only while the activity is active, and only for the
				// color held in CollectColor[0]. The other basic colors keep the plain "Item" plus
				// number name.
				if (FestivalManager.Instance.christmasActivity.IsActive)
				{
					if (color == CollectionManager.Instance.CollectColor[0])
					{
						return "Item" + (int)color + "_christmas";
					}
				}
				return "Item" + (int)color;
			case TBlockColor.Nut1:
				return "Item8Inbottle";
			case TBlockColor.Nut2:
				return "Item9Inbottle";
			case TBlockColor.Jelly:
				// The milk icon needs stage data, a positive MinBeeCount and showJelly false.
				// Passing showJelly true always gives the ice icon.
				if (GlobalVars.CurStageData != null && !showJelly)
				{
					if (GlobalVars.CurStageData.MinBeeCount > 0)
					{
						return "milkBlock_Icon";
					}
					return "IceBlock_Icon";
				}
				return "IceBlock_Icon";
            case TBlockColor.WenXiang:
				return "WenXiang";
			case TBlockColor.BigGrid1:
			case TBlockColor.BigGrid2:
				return "BigGridCard" + ((int)color - 13);
			case TBlockColor.SelfGrowBlock:
				return "SelfGrowInBottle";
			case TBlockColor.Stone:
				return "StoneInbottle";
			case TBlockColor.LineBomb:
				return "LineBomb";
			case TBlockColor.Bomb:
				return "Bomb";
			case TBlockColor.FlyBomb:
                return "FlyBomb";
            case TBlockColor.ColorBomb:
				return "Rainbow";
			case TBlockColor.XBomb:
				return "XBomb";
			case TBlockColor.RandomBox:
				return "RandBoxIcon";
			case TBlockColor.Flower:
				return "Flower";
			case TBlockColor.Virus:
				return "Virus";
			case TBlockColor.SuperVirus:
				return "SuperVirus";
			case TBlockColor.Syrup:
				return "Syrup1";
			case TBlockColor.ColorBubble:
				return "ColorBubble";
			case TBlockColor.Bee:
				return "milkBlock_Icon";
			case TBlockColor.Flame:
				return "StonemanCollect";
		}
		return string.Empty;
	}

	/// <summary>
	/// Y grows downward, so a larger y means Down. Off-axis targets take a diagonal by signs alone,
	/// without needing equal steps. For example, (2,2) to (5,1) gives UpRight. Equal positions
	/// match no test and fall through to LeftUp, as do targets that are both left and above.
	/// </summary>
	public static TDirection GetDirFromPos(Position from, Position to)
	{
		if (to.x == from.x && to.y > from.y)
			return TDirection.EDir_Down;
		if (to.x == from.x && to.y < from.y)
			return TDirection.EDir_Up;
		if (to.y == from.y && to.x > from.x)
			return TDirection.EDir_Right;
		if (to.y == from.y && to.x < from.x)
			return TDirection.EDir_Left;
		if (to.x > from.x && to.y > from.y)
			return TDirection.EDir_DownRight;
		if (to.x > from.x && to.y < from.y)
			return TDirection.EDir_UpRight;
		if (to.x < from.x && to.y > from.y)
			return TDirection.EDir_LeftDown;
		return TDirection.EDir_LeftUp;
	}
}
