/*
 * A bucket query: an optional CloudClause (all objects without one), an optional field to sort by,
 * highest first, and a result limit, written as the JSON body that CloudBucket posts to the
 * bucket's query URL.
 */
using Newtonsoft.Json.Linq;

public class CloudQuery
{
    private CloudClause m_clause;
    private string m_orderBy;

    public CloudQuery(CloudClause clause = null)
    {
        m_clause = clause;
    }

    /// <summary>
    /// Most results to return; zero returns all.
    /// </summary>
    public int Limit { get; set; }

    public void SortByDesc(string field)
    {
        m_orderBy = field;
    }

    public JObject toJson()
    {
        JObject bucketQuery = new JObject();
        if (m_clause != null)
        {
            bucketQuery["clause"] = m_clause.ToJson();
        }
        else
        {
            bucketQuery["clause"] = new JObject(new JProperty("type", "all"));
        }
        if (!string.IsNullOrEmpty(m_orderBy))
        {
            bucketQuery["orderBy"] = m_orderBy;
            bucketQuery["descending"] = true;
        }

        JObject json = new JObject();
        json["bucketQuery"] = bucketQuery;
        if (Limit > 0)
        {
            json["bestEffortLimit"] = Limit;
        }
        return json;
    }

    public override string ToString()
    {
        return toJson().ToString();
    }
}
