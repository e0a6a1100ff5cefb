using UnityEngine;

using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// The whole point of this JSON object is to supply a given condition
/// that is needed on a query object.
/// </summary>
public class CloudClause
{
    private JObject mJson;

    private CloudClause()
    {
    }

    public static CloudClause And(params CloudClause[] clauses)
    {
        if (clauses == null)
        {
            throw new ArgumentException("Clause can not be null");
        }

        if (clauses.Length <= 0)
        {
            throw new ArgumentException("No clause found");
        }

        if (clauses.Length == 1)
        {
            return clauses[0];
        }

        CloudClause ret = new CloudClause();
        try
        {
            JObject json = new JObject();
            json.Add("type", "and");

            JArray array = new JArray();

            foreach (CloudClause clause in clauses)
            {
                if (clause == null)
                {
                    throw new ArgumentException("clause is null");
                }
                array.Add(clause.ToJson());
            }
            json.Add("clauses", array);

            ret.mJson = json;
            return ret;
        }
        catch (Exception e)
        {
            throw new ArgumentException("Invalid arugment.", e);
        }
    }

    private static void CheckInstance1(object obj)
    {
        if (obj == null)
        {
            throw new ArgumentException("value is null");
        }
        if (!(obj is int) &&
                !(obj is long) &&
                !(obj is double) &&
                !(obj is bool) &&
                !(obj is string))
        {
            throw new ArgumentException("Unsupported type: " + obj.GetType());
        }
    }

    private static void CheckInstance2(object obj)
    {
        if (!(obj is int) &&
             !(obj is long) &&
             !(obj is double) &&
             !(obj is string))
        {
            throw new ArgumentException("Unsupported type: " + obj.GetType());
        }
    }

    /// <summary>
    /// Create an object representing equals clause with the boolean value :{field}={value}
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause Equals(string key, bool value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "eq");
            ret.mJson.Add("field", key);
            ret.mJson.Add("value", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing equals clause with the double value :{field}={value}
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause Equals(string key, double value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "eq");
            ret.mJson.Add("field", key);
            ret.mJson.Add("value", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing equals clause with the int value :{field}={value}
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause Equals(string key, int value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "eq");
            ret.mJson.Add("field", key);
            ret.mJson.Add("value", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing equals clause with the long value :{field}={value}
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause Equals(string key, long value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "eq");
            ret.mJson.Add("field", key);
            ret.mJson.Add("value", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing equals clause with the date value :{field}={value}
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause Equals(string key, DateTime value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "eq");
            ret.mJson.Add("field", key);
            ret.mJson.Add("value", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing equals clause with the string value :{field}={value}
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause Equals(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "eq");
            ret.mJson.Add("field", key);
            ret.mJson.Add("value", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality number clause with:field &gt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt; value</param>
    public static CloudClause GreaterThan(string key, double value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality number clause with:field &gt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt; value</param>
    public static CloudClause GreaterThan(string key, int value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality number clause with:field &gt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt; value</param>
    public static CloudClause GreaterThan(string key, long value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality string clause with:field &gt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt; value</param>
    public static CloudClause GreaterThan(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality number clause with:field &gt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt;= value</param>
    public static CloudClause GreaterThanOrEqual(string key, double value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality number clause with:field &gt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt;= value</param>
    public static CloudClause GreaterThanOrEqual(string key, int value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality number clause with:field &gt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt;= value</param>
    public static CloudClause GreaterThanOrEqual(string key, long value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing inequality string clause with:field &gt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &gt;= value</param>
    public static CloudClause GreaterThanOrEqual(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("lowerLimit", value);
            ret.mJson.Add("lowerIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing the IN clause contains the comparison of 'field in (...)'
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the array values to be compared</param>
    public static CloudClause InWithDoubleValue(string key, params double[] value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        if (value == null || value.Length == 0)
        {
            throw new ArgumentException("value is null");
        }
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "in");
            ret.mJson.Add("field", key);
            JArray array = new JArray();
            foreach (double v in value)
            {
                array.Add(v);
            }
            ret.mJson.Add("values", array);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing the IN clause contains the comparison of 'field in (...)'
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the array values to be compared</param>
    public static CloudClause InWithIntValue(string key, params int[] value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        if (value == null || value.Length == 0)
        {
            throw new ArgumentException("value is null");
        }
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "in");
            ret.mJson.Add("field", key);
            JArray array = new JArray();
            foreach (int v in value)
            {
                array.Add(v);
            }
            ret.mJson.Add("values", array);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing the IN clause contains the comparison of 'field in (...)'
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the array values to be compared</param>
    public static CloudClause InWithLongValue(string key, params long[] value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        if (value == null || value.Length == 0)
        {
            throw new ArgumentException("value is null");
        }
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "in");
            ret.mJson.Add("field", key);
            JArray array = new JArray();
            foreach (long v in value)
            {
                array.Add(v);
            }
            ret.mJson.Add("values", array);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing the IN clause contains the comparison of 'field in (...)'
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the array values to be compared</param>
    public static CloudClause InWithStringValue(string key, params string[] value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        if (value == null || value.Length == 0)
        {
            throw new ArgumentException("value is null");
        }
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "in");
            ret.mJson.Add("field", key);
            JArray array = new JArray();
            foreach (string v in value)
            {
                if (v == null)
                {
                    throw new ArgumentException("value is null");
                }
                else
                {
                    array.Add(v);
                }

            }
            ret.mJson.Add("values", array);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality number clause with the field &lt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared {key} &lt; value</param>
    public static CloudClause LessThan(string key, double value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality number clause with the field &lt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared {key} &lt; value</param>
    public static CloudClause LessThan(string key, int value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality number clause with the field &lt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared {key} &lt; value</param>
    public static CloudClause LessThan(string key, long value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality string clause with the field &lt; value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared {key} &lt; value</param>
    public static CloudClause LessThan(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", false);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality number clause with the field &lt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &lt;= value</param>
    public static CloudClause LessThanOrEqual(string key, double value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality number clause with the field &lt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &lt;= value</param>
    public static CloudClause LessThanOrEqual(string key, int value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality number clause with the field &lt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared {key} &lt;= value</param>
    public static CloudClause LessThanOrEqual(string key, long value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// <p>Create an object representing the inequality string clause with the field &lt;= value</p>
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared: {key} &lt;= value</param>
    public static CloudClause LessThanOrEqual(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "range");
            ret.mJson.Add("field", key);
            ret.mJson.Add("upperLimit", value);
            ret.mJson.Add("upperIncluded", true);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing a NOT condition containing equals clause with the boolean value
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause NotEquals(string key, bool value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CheckInstance1(value);
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "not");
            ret.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing a NOT condition containing equals clause with the double value
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause NotEquals(string key, double value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CheckInstance1(value);
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "not");
            ret.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing a NOT condition containing equals clause with the int value
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause NotEquals(string key, int value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CheckInstance1(value);
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "not");
            ret.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing a NOT condition containing equals clause with the long value
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause NotEquals(string key, long value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CheckInstance1(value);
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "not");
            ret.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Create an object representing a NOT condition containing equals clause with the string value
    /// </summary>
    /// <param name="key">the field to be compared to a given value</param>
    /// <param name="value">the value to be compared</param>
    public static CloudClause NotEquals(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        CheckInstance1(value);
        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "not");
            ret.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    /// <summary>
    /// Chain multiple clauses with an Or statement: (c1 OR c2 OR .. cN)
    /// </summary>
    /// <param name="clauses">Clauses to chain</param>
    public static CloudClause Or(params CloudClause[] clauses)
    {
        if (clauses == null)
        {
            throw new ArgumentException("Clause can not be null");
        }

        if (clauses.Length <= 0)
        {
            throw new ArgumentException("No clause found");
        }

        if (clauses.Length == 1)
        {
            return clauses[0];
        }

        CloudClause ret = new CloudClause();
        try
        {
            JObject json = new JObject();
            json.Add("type", "or");

            JArray array = new JArray();

            foreach (CloudClause clause in clauses)
            {
                if (clause == null)
                {
                    throw new ArgumentException("clause is null");
                }
                array.Add(clause.ToJson());
            }
            json.Add("clauses", array);

            ret.mJson = json;
            return ret;
        }
        catch (Exception e)
        {
            throw new ArgumentException("Invalid arugment.", e);
        }
    }

    /// <summary>
    /// Represents prefix clause
    /// </summary>
    /// <param name="key">the field to be checked</param>
    /// <param name="value">Prefix value</param>
    public static CloudClause StartsWith(string key, string value)
    {
        if (key == null)
        {
            throw new ArgumentException("key is null");
        }

        if (value == null)
        {
            throw new ArgumentException("value is null");
        }

        CloudClause ret = new CloudClause();
        try
        {
            ret.mJson = new JObject();
            ret.mJson.Add("type", "prefix");
            ret.mJson.Add("field", key);
            ret.mJson.Add("prefix", value);
            return ret;
        }
        catch (Exception e)
        {
            throw new Exception("Invalid param given!", e);
        }
    }

    internal JObject ToJson()
    {
        return mJson;
    }
}
