/*
 * Presents a friend record kept in a generic CloudObject. Most properties read or write a numbered
 * slot (Value1 to Value14) through Get<T> and the indexer, and the constructor tags the record
 * with the Friend data type. Stars and Scores are stored in their slot as a string, parsed into
 * int arrays on first read and then cached. The properties marked [JsonIgnore] are client-side
 * display and list state, and Newtonsoft serialization leaves them out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class CloudFriendData : CloudObject
{
    /// <summary>
    /// Caches for Stars and Scores; null means the slot string has not been parsed yet. Writing
    /// Value8 or Value9 through the indexer does not reset them.
    /// </summary>
    int[] m_stars = null;
    int[] m_scores = null;

    public CloudFriendData()
    {
        this["DataType"] = (int)CloudDataType.Friend;
    }
    public DateTime SendHeartTime
    {
        get { return Get<DateTime>("Value1"); }
        set { this["Value1"] = value; }
    }

    public DateTime RequestHeartTime
    {
        get { return Get<DateTime>("Value2"); }
        set { this["Value2"] = value; }
    }

    public DateTime SendHelpTime
    {
        get { return Get<DateTime>("Value3"); }
        set { this["Value3"] = value; }
    }
    public DateTime RequestHelpTime
    {
        get { return Get<DateTime>("Value4"); }
        set { this["Value4"] = value; }
    }

    public string FriendUserId
    {
        get { return Get<string>("Value5"); }
        set { this["Value5"] = value; }
    }

    public string DisplayName
    {
        get { return Get<string>("Value6"); }
        set { this["Value6"] = value; }
    }

    public int AvailabeStage
    {
        get { return Get<int>("Value7"); }
        set { this["Value7"] = value; }
    }
    public int[] Stars
    {
        get
        {
            if (m_stars == null)
            {
                // Parses the stored string into an array sized by CapsConfig.TotalStageCount.
                // Later reads return this same array, so changing its elements in place does not
                // change Value8 until the setter is called again.
                m_stars = StringHelper.TransStringToIntArray(Get<string>("Value8"), CapsConfig.TotalStageCount);
            }
            return m_stars;
        }
        set
        {
            m_stars = value;
            this["Value8"] = StringHelper.TransArrayIntToString(m_stars);

        }
    }

    public int[] Scores
    {
        get
        {
            if (m_scores == null)
            {
                m_scores = StringHelper.TransStringToIntArray(Get<string>("Value9"), CapsConfig.TotalStageCount);
            }
            return m_scores;
        }
        set
        {
            m_scores = value;
            this["Value9"] = StringHelper.TransArrayIntToString(m_scores);
        }
    }

    public string HeadUrl
    {
        get { return Get<string>("Value10"); }
        set { this["Value10"] = value; }
    }

    public int FinishedStage
    {
        get { return Get<int>("Value11"); }
        set { this["Value11"] = value; }
    }

    public DateTime LastLoginTime
    {
        get { return Get<DateTime>("Value12"); }
        set { this["Value12"] = value; }
    }
    public int TotalStars
    {
        get { return Get<int>("Value13"); }
        set { this["Value13"] = value; }
    }

    public string SocialPlateformId
    {
        get { return Get<string>("Value14"); }
        set { this["Value14"] = value; }
    }

    [JsonIgnore]
    public Texture2D HeadImg { get; set; }

    /// <summary>
    /// Unlike its neighbours, Rank has no [JsonIgnore], so Newtonsoft serialization includes it.
    /// </summary>
    public int Rank { get; set; }

    [JsonIgnore]
    public bool IsNew { get; set; }

    [JsonIgnore]
    public bool IsDelete { get; set; }

    [JsonIgnore]
    public KiiFriendEnterMode EnterMode { get; set; }
}
