/*
 * Copies a level result out of a CloudObject into plain properties and writes them back on Save.
 * Keys missing from the object leave the matching property at its default.
 */
using Newtonsoft.Json.Linq;

public class CloudLevelData
{
    CloudObject m_gamedata;

    public CloudLevelData()
    {
    }

    public CloudLevelData(CloudObject data)
    {
        m_gamedata = data;

        if (data.Has("Score"))
            Score = data["Score"].ToInt();
        if (data.Has("StarNum"))
            Star = data["StarNum"].ToInt();
        if (data.Has("Head"))
            Head = data["Head"].ToString();
        if (data.Has("DisplayName"))
            DisplayName = data["DisplayName"].ToString();
        if (data.Has("UserId"))
            UserId = data["UserId"].ToString();
        if (data.Has("NumberId"))
            NumberId = data["NumberId"].ToInt();
        if (data.Has("Level"))
            Level = data["Level"].ToInt();
        if (data.Has("Tag"))
            Tag = data["Tag"].ToString();

    }

    public string Head { get; set; }

    public int Star { get; set; }

    public int Score { get; set; }

    public string UserId { get; set; }

    public string DisplayName { get; set; }

    public long NumberId { get; set; }

    public int Level { get; set; }

    public string Tag { get; set; }

    /// <summary>
    /// Writes every property except NumberId back to the wrapped object and saves it, so NumberId
    /// only comes from the server record. Save requires the data constructor, because the
    /// parameterless one leaves m_gamedata null.
    /// </summary>
    public void Save(System.Action callback = null)
    {

        m_gamedata["Score"] = Score;
        m_gamedata["StarNum"] = Star;
        m_gamedata["Head"] = Head;
        m_gamedata["DisplayName"] = DisplayName;
        m_gamedata["UserId"] = UserId;
        m_gamedata["Level"] = Level;
        m_gamedata["Tag"] = Tag;

        m_gamedata.Save((data, state) =>
        {
            // The callback runs only on success; a failed save gives the caller no signal.
            if (state.ResponseSuccess)
            {
                UnityEngine.Debug.Log("[kiicloud] upload level data success!");
                if (callback != null)
                {
                    callback();
                }
            }

        });
    }

    /// <summary>
    /// Returns false for instances built with the parameterless constructor.
    /// </summary>
    public bool IsServerData()
    {
        return m_gamedata != null;
    }

}
