/// <summary>
/// 排行榜月结数据库的映射类
/// </summary>
public class CloudChallengeMonthData
{
    private CloudObject m_data;
    public CloudChallengeMonthData()
    {

    }

    public CloudChallengeMonthData(CloudObject data)
    {
        m_data = data;
        // Reputation is read without a Has check, unlike the other fields, so the row is expected
        // to contain it.
        Reputation = data["Reputation"].ToInt();
        if (data.Has("UserName"))
            UserName = data["UserName"].ToString();
        if (data.Has("Head"))
            Head = data["Head"].ToString();
        if (data.Has("UserId"))
            UserId = data["UserId"].ToString();
    }
    /// <summary>
    /// 用户名
    /// </summary>
    public string UserName { get; set; }
    /// <summary>
    /// 声望
    /// </summary>
    public int Reputation { get; set; }
    /// <summary>
    /// 金币
    /// </summary>
    public int Gold { get; set; }
    /// <summary>
    /// 宠物点数
    /// </summary>
    public int PetPoint { get; set; }
    /// <summary>
    /// 头像索引
    /// </summary>
    public string Head { get; set; }
    /// <summary>
    /// 用户标示
    /// </summary>
    public string UserId { get; set; }
    /// <summary>
    /// Writes the four mapped fields back into the row held from the constructor, so it needs an
    /// instance built from a CloudObject; Gold and PetPoint are not written.
    /// </summary>
    public void Save()
    {
        m_data["Reputation"] = Reputation;
        m_data["UserName"] = UserName;
        m_data["Head"] = Head;
        m_data["UserId"] = UserId;
        // The save result goes to an empty callback, so failures are not reported here.
        m_data.Save((a, b) => { });
    }
}
