/// <summary>
/// One parsed BoxStageRule row; rows are looked up by box reward progress.
/// </summary>
public class RiddleRuleData
{
    public string name;
    public int id;
    public int rewardId;
    public int openTime;
    public int helpFriendCount;
    public int reduceTimePerFriend;
    public int minOpenTime;
}
