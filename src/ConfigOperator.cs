/*
 * Reader of one named config (through ResourceManager) and of text tables. Formats: a key/value
 * config has one "Key<TAB>Value" a line; a list has one entry a line; ReadAs parses JSON. In all,
 * empty lines and lines starting with "//" are skipped.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ConfigOperator
{
    private readonly string m_name;
    private Dictionary<string, string> m_values;

    public ConfigOperator()
    {
    }

    public ConfigOperator(string name)
    {
        m_name = name;
    }

    /// <summary>Rows of the text, each split on the separators (runs of them count as one).</summary>
    public List<string[]> ReadTextTable(string text, string[] separators)
    {
        List<string[]> rows = new List<string[]>();
        foreach (string line in ReadLines(text))
            rows.Add(line.Split(separators, StringSplitOptions.RemoveEmptyEntries));
        return rows;
    }

    public string GetStringValue(string key)
    {
        if (m_values == null)
        {
            m_values = new Dictionary<string, string>();
            foreach (string[] row in ReadTextTable(ResourceManager.Singleton.LoadTextFile(m_name), new string[] { "\t" }))
                m_values[row[0].Trim()] = row.Length > 1 ? row[1].Trim() : string.Empty;
        }
        string value;
        return m_values.TryGetValue(key, out value) ? value : string.Empty;
    }

    public int GetIntValue(string key)
    {
        string value = GetStringValue(key);
        return value.Length > 0 ? value.ToInt() : 0;
    }

    public T ReadAs<T>()
    {
        return JsonConvert.DeserializeObject<T>(ResourceManager.Singleton.LoadTextFile(m_name));
    }

    public void ReadAsyncAs<T>(Action<object> callback)
    {
        ResourceManager.Singleton.LoadTextFileAsync(m_name, text => callback(JsonConvert.DeserializeObject<T>(text)));
    }

    /// <summary>Hands on the entries of the list, or null when the config is missing or empty.</summary>
    public void ReadToList(Action<List<string>> callback)
    {
        ResourceManager.Singleton.LoadTextFileAsync(m_name, text =>
        {
            List<string> entries = new List<string>();
            foreach (string line in ReadLines(text))
                entries.Add(line.Trim());
            callback(entries.Count > 0 ? entries : null);
        });
    }

    private static IEnumerable<string> ReadLines(string text)
    {
        if (string.IsNullOrEmpty(text))
            yield break;
        foreach (string line in text.Split('\n'))
        {
            string row = line.TrimEnd('\r');
            if (row.Trim().Length == 0 || row.TrimStart().StartsWith("//"))
                continue;
            yield return row;
        }
    }
}
