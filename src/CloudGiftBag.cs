/*
 * Plain data holder for one gift bag offer. It holds price and sale values, display text, rewards,
 * and the stage, gold, payment, day and pop-up limits attached to the offer. The class contains no
 * logic, and all of its members are public for other code to read and write.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class CloudGiftBag
{
    public int Id { get; set; }
    public string GiftName { get; set; }
    public string NickName { get; set; }
    public string GaKey { get; set; }
    public string Content { get; set; }
    public bool Active { get; set; }
    public  int Order { get; set; }
    public  int PayIndex { get; set; }
    public float OriginalPrice { get; set; }
    public float Price { get; set; }
    public float Sale { get; set; }
    public int Duration { get; set; }
    /// <summary>
    /// 弹出底部tip的间距，单位秒
    /// </summary>
    public int CD { get; set; }
    public  int PopMaxcount { get; set; }
    public  int PopPosition { get; set; }
    public  int StageFrom { get; set; }
    public  int StageTo { get; set; }
    public  int FailCount { get; set; }
    public  int StopDay { get; set; }
    public  int Week { get; set; }
    public  int GoldFrom { get; set; }
    public  int GoldTo { get; set; } 
    public float PayFrom { get; set; }
    public float PayTo { get; set; }
    public  int NoPaySpace { get; set; }
    public  int NoPayDay { get; set; }
    public  int PayCount { get; set; }
    public  int RegDay { get; set; }
    public DateTime SpecialDate { get; set; }
    public int UIPopCount { get; set; }
    public int UIPopSpace { get; set; }
    public string CloseUI { get; set; }
    public int HeartCount { get; set; }
    public int LoginCount { get; set; }
    public string ImgUrl { get; set; }

    public bool EditorTest { get; set; }

    public bool StoreGift { get; set; }

    public GameRewards Rewards { get; set; }

    /// <summary>
    /// The lowercase members are public fields, not properties, and carry no [JsonIgnore].
    /// Newtonsoft serializes public fields by default as well as properties.
    /// </summary>
    public System.DateTime activeTime;

    public System.DateTime watchAdsTime;

    public Texture2D img;


    /// <summary>
    /// uiPopCount, uiPopSpace and popCount are separate from the UIPopCount and UIPopSpace
    /// properties above and are not kept in sync here.
    /// </summary>
    public int uiPopCount;
    public int uiPopSpace;
    public int popCount;
}
