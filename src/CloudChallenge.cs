/// <summary>
/// 排行榜，数据库的映射类
/// </summary>
public class CloudChallenge
{
    /// <summary>
    /// Row kept from the CloudObject constructor; it stays null after the parameterless one.
    /// </summary>
    private CloudObject m_data;
    public CloudChallenge()
    {

    }
    public CloudChallenge(CloudObject data)
    {
        // Each field is read only when its key exists, so absent keys leave 0 or null; OrderIndex
        // and TempScore are never filled from the row.
        m_data = data;
        if(m_data.Has("ChallengeScore"))
            ChallengeScore = (m_data["ChallengeScore"]).ToInt();
        if (m_data.Has("ChallengeLevel"))
            ChallengeLevel = (m_data["ChallengeLevel"]).ToInt();
        if (m_data.Has("ChallengeName"))
            ChallengeName = m_data["ChallengeName"].ToString();
        // HeadImg goes through ToString before ToInt, so it is parsed from the value's text form.
        if (m_data.Has("HeadImg"))
            HeadImg = m_data["HeadImg"].ToString().ToInt();
        if (m_data.Has("HeadUrl"))
            HeadUrl = m_data["HeadUrl"].ToString();
        if (m_data.Has("UserId"))
            UserId = m_data["UserId"].ToString();
    }
    /// <summary>
    /// 得分
    /// </summary>
    public int ChallengeScore { get; set; }
    /// <summary>
    /// 等级
    /// </summary>
    public int ChallengeLevel { get; set; }
    /// <summary>
    /// 用户名
    /// </summary>
    public string ChallengeName { get; set; }
    /// <summary>
    /// 头像
    /// </summary>
    public int HeadImg { get; set; }
    /// <summary>
    /// 顺序index
    /// </summary>
    public int OrderIndex { get; set; }
    /// <summary>
    /// 头像url
    /// </summary>
    public string HeadUrl { get; set; }
    /// <summary>
    /// 当前用户标示
    /// </summary>
    public string UserId { get; set; }
    public int TempScore { get; set; }
}
