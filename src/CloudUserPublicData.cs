/*
 * Stores a player's sentiment figures as a cloud record tagged SpeechData, mapping Sentiment to
 * the generic slot Value1 and SentimentChance to Value2.
 */
using BestHTTP;
using Newtonsoft.Json.Linq;

public class CloudUserPublicData : CloudObject
{
    public CloudUserPublicData()
    {
        this["DataType"] = (int)UserDataType.SpeechData;
    }
    
    public int Sentiment
    {
        get { return this.Get<int>("Value1"); }
        set { this["Value1"]= value; }
    }
    public int SentimentChance
    {
        get { return this.Get<int>("Value2"); }
        set { this["Value2"]= value; }
    }
}
