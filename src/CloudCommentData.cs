/*
 * Turns a stored cloud record into a comment view model by copying its fields into plain
 * properties, and writes back through the same record on Save.
 */
using System;

public class CloudCommentData
{
    public CloudCommentData()
    {

    }

    public CloudCommentData(CloudObject data)
    {
        m_data = data;

        Id = data.Id;
        // Concatenating with an empty string turns a null value into an empty string.
        DisplayName = data["DisplayName"] + "";
        UserId = data.Owner;
        Sentiment = data["Sentiment"].ToInt();
        Comment = data["Comment"] + "";
        CommentState = data["CommentState"].ToInt();
        // Records without a creation stamp get the current UTC time instead.
        if (data.Has("_created"))
        {
            CreateTime = data.CreateTime;
        }
        else
        {
            CreateTime = DateTime.UtcNow;
        }

        HeadUrl = data["HeadUrl"] + "";
        if (data.Has("Rank"))
            Rank = data["Rank"].ToInt();
        if (data.Has("Score"))
            Score = data["Score"].ToInt();
        if (data.Has("Level"))
            Level = data["Level"].ToInt();
    }

    private CloudObject m_data;

    public string Id { get; set; }
    public string DisplayName { get; set; }
    public string UserId { get; set; }
    public int Sentiment { get; set; }
    public string Comment { get; set; }
    public string HeadUrl { get; set; }

    public int CommentState { get; set; }
    public int Rank { get; set; }
    public int Score { get; set; }
    public DateTime CreateTime { get; set; }
    public int Level { get; set; }
    /// <summary>
    /// Only Sentiment is copied back before saving. The parameterless constructor leaves m_data
    /// null, so this needs an instance built from a record.
    /// </summary>
    public void Save()
    {
        m_data["Sentiment"] = Sentiment;
        m_data.Save();
    }
}
