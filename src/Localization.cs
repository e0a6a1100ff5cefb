/*
 * The game's string table. The table of the current language is read from
 * Resources/Localization/<language>.txt: one "key<TAB>text" per line ("\n" in the text is a line
 * break; empty lines and lines starting with // are skipped). Set lays a table received from the
 * server over it. A key with no entry comes back unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
    private static string s_language = "English";

    private static Dictionary<string, string> s_table;

    public static string language
    {
        get { return s_language; }
        set
        {
            s_language = value;
            s_table = null;
        }
    }

    public static string Get(string key)
    {
        if (s_table == null)
        {
            s_table = new Dictionary<string, string>();
            TextAsset asset = Resources.Load("Localization/" + s_language) as TextAsset;
            if (asset != null)
            {
                Parse(asset.text, s_table);
            }
        }
        string text;
        return key != null && s_table.TryGetValue(key, out text) ? text : key;
    }

    /// <summary>Makes lang the current language and lays the table in bytes over its shipped one.</summary>
    public static void Set(string lang, byte[] bytes)
    {
        language = lang;
        Get(string.Empty);
        Parse(System.Text.Encoding.UTF8.GetString(bytes), s_table);
    }

    public static string GetItemName(int itemId)
    {
        return Get("ItemName_" + (PurchasedItem)itemId);
    }

    public static string GetItemDes(int itemId)
    {
        return Get("ItemDes_" + (PurchasedItem)itemId);
    }

    public static string GetPetUnlockInfo(int petId)
    {
        return Get("PetUnlockInfo_" + (PetEnum)petId);
    }

    private static void Parse(string text, Dictionary<string, string> table)
    {
        foreach (string rawLine in text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            if (line.Length == 0 || line.StartsWith("//"))
            {
                continue;
            }
            int tab = line.IndexOf('\t');
            if (tab <= 0)
            {
                continue;
            }
            table[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
        }
    }
}
