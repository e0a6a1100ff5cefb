/*
 * Wraps Unity's PlayerPrefs and the anti-cheat ObscuredPrefs behind one static key-value API. A
 * key registered as an encryption field or as a core resource key goes to ObscuredPrefs, and any
 * other key goes to plain PlayerPrefs. Setters record the key in a persisted registry of written
 * keys before storing. For core resource keys, the int, long, float and int-array setters add to a
 * running delta under key + "_Change" before overwriting, and ClearCoreResourceChange wipes those
 * deltas. Keys written before the Init calls fill the sets are routed to plain PlayerPrefs, and
 * array helpers always use PlayerPrefs with delimiter-joined text.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using System.Text;
using System.Globalization;

public class DB
{
    /// <summary>
    /// Keys whose scalar values go through ObscuredPrefs; filled only by InitEncryptionField.
    /// </summary>
    static HashSet<string> m_encryptionField = new HashSet<string>();
    /// <summary>
    /// In-memory registry of keys written through this class, rewritten as a comma-joined list
    /// under "_GameKeys" whenever it gains or loses a key.
    /// </summary>
    static HashSet<string> m_gameKeys = new HashSet<string>();
    /// <summary>
    /// Keys that get delta tracking; CheckEncryptionKey also routes them to ObscuredPrefs, so a
    /// core resource key is always treated as encrypted.
    /// </summary>
    static HashSet<string> m_coreResourceKeys = new HashSet<string>();

    /// <summary>
    /// Adds each name to both the encryption set and the registry, ignoring duplicates; the
    /// registry is not written to "_GameKeys" here, only on the next AddGameKey or RemoveGameKey
    /// call.
    /// </summary>
    public static void InitEncryptionField(string[] fields)
    {
        for (int i = 0; i < fields.Length; ++i)
        {
            m_encryptionField.Add(fields[i]);
            m_gameKeys.Add(fields[i]);
        }
    }

    private static bool CheckSyncKey(string key)
    {
        if (m_coreResourceKeys.Count > 0)
        {
            return m_coreResourceKeys.Contains(key);
        }

        return false;
    }

    /// <summary>
    /// Membership in either set picks ObscuredPrefs; this single test decides the store for every
    /// scalar get, set, has and delete.
    /// </summary>
    private static bool CheckEncryptionKey(string key)
    {
        if (m_encryptionField.Contains(key) ||
            m_coreResourceKeys.Contains(key))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Deletes the "_Change" delta of each core resource key, dropping it from the registry through
    /// DeleteKey; change keys are not in either set unless registered themselves, so they are
    /// removed from plain PlayerPrefs.
    /// </summary>
    public static void ClearCoreResourceChange()
    {
        foreach (var i in m_coreResourceKeys)
        {
            DeleteKey(i + "_Change");
        }
    }

    /// <summary>
    /// Adds the element-wise difference between the stored and the new array to the delta array, so
    /// it must run before the new array is written. Example: stored [1,2], new [3,2,7] and delta
    /// [0,0,0] give [2,0,7]: index 0 adds 3-1, index 1 adds 0, and index 2 exists only in the new
    /// array and sets its slot to 7. An index present only in the stored array subtracts the old
    /// value.
    /// </summary>
    private static void SaveIntArrayChanges(string key, int[] array)
    {
        int[] original = GetIntArray(key);
        string changeKey = key + "_Change";
        var maxSize = Math.Max(original.Length, array.Length);
        // Nothing is recorded while no array is stored yet, so the first write of an array does
        // not count as a change.
        if (original.Length <= 0)
        {
            return;
        }

        // A missing delta yields maxSize zeros and a shorter one is padded with zeros, so indexing
        // up to maxSize stays in range.
        int[] changedModifier = GetIntArray(changeKey, 0, maxSize);

        for (int i = 0; i < maxSize; ++i)
        {
            if (original.Length > i && array.Length > i)
            {
                changedModifier[i] += (array[i] - original[i]);
            }
            else if (array.Length > i && original.Length <= i)
            {
                changedModifier[i] = array[i];
            }
            else if (original.Length > i && array.Length <= i)
            {
                changedModifier[i] += -original[i];
            }
        }

        // The change key is not a sync key unless registered, so this write does not recurse into
        // delta tracking.
        SetIntArray(changeKey, changedModifier);
    }

    /// <summary>
    /// Adds new minus old to the running delta, with a missing delta read as 0. Example: stored
    /// 100, delta 5 and new value 130 give a delta of 35.
    /// </summary>
    private static void SaveIntChanges(string key, int value)
    {
        string changeKey = key + "_Change";
        var originalValue = GetInt(key);
        int changedModifier = GetInt(changeKey, 0) + value - originalValue;
        SetInt(changeKey, changedModifier);
    }

    /// <summary>
    /// Same rule as SaveIntChanges for longs; the change key is not encrypted, so SetLong stores
    /// its delta as text.
    /// </summary>
    private static void SaveLongChanges(string key, long value)
    {
        string changeKey = key + "_Change";
        var originalValue = GetLong(key);
        long changedModifier = GetLong(changeKey, 0) + value - originalValue;
        SetLong(changeKey, changedModifier);
    }

    /// <summary>
    /// Same rule for floats; rounding can leave a small residue after changes that net to zero.
    /// </summary>
    private static void SaveFloatChanges(string key, float value)
    {
        string changeKey = key + "_Change";
        var originalValue = GetFloat(key);
        var changedModifier = GetFloat(changeKey, 0) + value - originalValue;
        SetFloat(changeKey, changedModifier);
    }

    /// <summary>
    /// Registers core resource keys; from the next write on, they are routed to ObscuredPrefs and
    /// get delta tracking.
    /// </summary>
    public static void InitCoreResourcesSyncField(string[] fields)
    {
        for (int i = 0; i < fields.Length; ++i)
        {
            m_coreResourceKeys.Add(fields[i]);
        }
    }

    /// <summary>
    /// Rewrites the whole list after adding. Writing it calls AddGameKey("_GameKeys") in turn;
    /// because the set is updated before each write, the nested call finds "_GameKeys" present one
    /// level down and returns, ending the recursion.
    /// </summary>
    static void AddGameKey(string key)
    {
        if (!m_gameKeys.Contains(key))
        {
            m_gameKeys.Add(key);
            SetStringArray("_GameKeys", ',', m_gameKeys.ToArray());
        }
    }

    /// <summary>
    /// The list is rewritten even when the key was not present.
    /// </summary>
    static void RemoveGameKey(string key)
    {
        m_gameKeys.Remove(key);
        SetStringArray("_GameKeys", ',', m_gameKeys.ToArray());
    }

    /// <summary>
    /// Reads the obscured store directly, with no copying of an older plain value, unlike
    /// GetFloat(key) and GetString(key).
    /// </summary>
    public static int GetInt(string key)
    {
        if (CheckEncryptionKey(key)) { return ObscuredPrefs.GetInt(key); }

        return PlayerPrefs.GetInt(key);
    }

    /// <summary>
    /// Plain longs are kept as text because PlayerPrefs has no long type; a missing key reads as
    /// "0", and non-numeric text makes Convert.ToInt64 throw.
    /// </summary>
    public static long GetLong(string key)
    {
        if (CheckEncryptionKey(key)) { return ObscuredPrefs.GetLong(key); }

        return Convert.ToInt64(PlayerPrefs.GetString(key, "0"));
    }

    /// <summary>
    /// Stored as a three-element float array in plain PlayerPrefs, even for keys in the encryption
    /// set.
    /// </summary>
    public static bool SetVector3(string key, Vector3 vector)
    {
        return SetFloatArray(key, new float[] { vector.x, vector.y, vector.z });
    }

    public static Vector3 GetVector3(string key)
    {
        float[] v = GetFloatArray(key);
        // A missing key or an array shorter than three yields Vector3.zero.
        if (v.Length < 3)
        {
            return Vector3.zero;
        }

        return new Vector3(v[0], v[1], v[2]);
    }

    /// <summary>
    /// Writes bool.ToString text joined by '|', such as "True|False"; an empty array writes nothing
    /// and returns false.
    /// </summary>
    public static bool SetBoolArray(string key, params bool[] boolArray)
    {
        if (boolArray.Length == 0)
        {
            return false;
        }

        AddGameKey(key);

        StringBuilder builder = new StringBuilder();
        // Every element but the last gets a trailing '|', and the last is appended alone, so the
        // text never ends with a separator.
        for (int i = 0; i < boolArray.Length - 1; i++)
        {
            builder.Append(boolArray[i]).Append("|");
        }

        builder.Append(boolArray[boolArray.Length - 1]);
        // PlayerPrefs errors become a false return instead of propagating.
        try
        {

            PlayerPrefs.SetString(key, builder.ToString());
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    public static bool[] GetBoolArray(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            // Convert.ToBoolean accepts the "True"/"False" text from SetBoolArray and throws on
            // anything else, including an empty stored string.
            string[] arr = PlayerPrefs.GetString(key).Split("|"[0]);
            bool[] arrB = new bool[arr.Length];
            for (int i = 0; i < arr.Length; ++i)
            {
                arrB[i] = Convert.ToBoolean(arr[i]);
            }
            return arrB;
        }
        else
        {
            return new bool[0];
        }
    }

    /// <summary>
    /// A defaultSize of 0 or less is raised to 1. A stored array is returned whatever its length;
    /// only a missing key produces defaultSize copies of defaultValue.
    /// </summary>
    public static bool[] GetBoolArray(string key, bool defaultValue, int defaultSize)
    {
        if (defaultSize <= 1)
        {
            defaultSize = 1;
        }

        if (PlayerPrefs.HasKey(key))
        {
            return GetBoolArray(key);
        }

        bool[] v = new bool[defaultSize];
        for (int i = 0; i < defaultSize; ++i)
        {
            v[i] = defaultValue;
        }
        return v;
    }

    public static bool SetIntArray(string key, params int[] intArray)
    {
        if (intArray.Length == 0)
        {
            return false;
        }

        AddGameKey(key);

        // The delta compares against the stored array, so it has to be taken before the write
        // below.
        if (CheckSyncKey(key))
        {
            SaveIntArrayChanges(key, intArray);
        }

        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < intArray.Length - 1; i++)
        {
            builder.Append(intArray[i]).Append("|");
        }
        builder.Append(intArray[intArray.Length - 1]);

        try
        {
            PlayerPrefs.SetString(key, builder.ToString());
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// An empty stored string gives an empty array instead of a parse failure; any non-integer
    /// element makes Convert.ToInt32 throw.
    /// </summary>
    public static int[] GetIntArray(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            string strValue = PlayerPrefs.GetString(key);

            if (string.IsNullOrEmpty(strValue))
                return new int[0];

            string[] arr = strValue.Split("|"[0]);
            int[] arrInt = new int[arr.Length];
            for (int i = 0; i < arr.Length; ++i)
            {
                arrInt[i] = Convert.ToInt32(arr[i]);
            }
            return arrInt;
        }
        else
        {
            return new int[0];
        }
    }

    /// <summary>
    /// A stored array shorter than defaultSize is padded with zeros, not defaultValue. Example:
    /// stored [4,5], defaultValue 9 and defaultSize 4 give [4,5,0,0], while a missing key gives
    /// [9,9,9,9]. A longer stored array is returned whole.
    /// </summary>
    public static int[] GetIntArray(string key, int defaultValue, int defaultSize)
    {
        if (defaultSize <= 1)
        {
            defaultSize = 1;
        }

        int[] values = null;
        if (PlayerPrefs.HasKey(key))
        {
            values = GetIntArray(key);
            if (values.Length < defaultSize)
            {
                int[] expandValues = new int[defaultSize];
                values.CopyTo(expandValues, 0);
                values = expandValues;
            }

            return values;
        }

        values = new int[defaultSize];
        for (int i = 0; i < defaultSize; ++i)
        {
            values[i] = defaultValue;
        }

        return values;
    }

    /// <summary>
    /// Floats use the invariant culture, so a device locale with a comma decimal mark still writes
    /// text that GetFloatArray parses back.
    /// </summary>
    public static bool SetFloatArray(string key, params float[] floatArray)
    {
        if (floatArray.Length == 0)
        {
            return false;
        }

        AddGameKey(key);

        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < floatArray.Length - 1; i++)
        {
            builder.Append(floatArray[i].ToString(CultureInfo.InvariantCulture)).Append("|");
        }
        builder.Append(floatArray[floatArray.Length - 1].ToString(CultureInfo.InvariantCulture));

        try
        {
            PlayerPrefs.SetString(key, builder.ToString());
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Parsing matches SetFloatArray's invariant culture; an unparsable element throws.
    /// </summary>
    public static float[] GetFloatArray(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            string[] arr = PlayerPrefs.GetString(key).Split("|"[0]);
            float[] arrF = new float[arr.Length];
            for (int i = 0; i < arr.Length; ++i)
            {
                arrF[i] = Convert.ToSingle(arr[i], CultureInfo.InvariantCulture);
            }
            return arrF;
        }
        else
        {
            return new float[0];
        }
    }

    /// <summary>
    /// Unlike the int overload, a stored array shorter than defaultSize comes back unpadded.
    /// </summary>
    public static float[] GetFloatArray(string key, float defaultValue, int defaultSize)
    {
        if (defaultSize <= 1)
        {
            defaultSize = 1;
        }

        if (PlayerPrefs.HasKey(key))
        {
            return GetFloatArray(key);
        }

        float[] v = new float[defaultSize];
        for (int i = 0; i < defaultSize; ++i)
        {
            v[i] = defaultValue;
        }
        return v;
    }

    /// <summary>
    /// No escaping is done, so an element containing the separator reads back as extra items.
    /// </summary>
    public static bool SetStringArray(string key, char separator, params string[] stringArray)
    {
        if (stringArray.Length == 0)
        {
            return false;
        }

        AddGameKey(key);

        try
        {
            PlayerPrefs.SetString(key, string.Join(separator.ToString(), stringArray));
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Uses a newline separator, matching the GetStringArray overloads that take no separator.
    /// </summary>
    public static bool SetStringArray(string key, params string[] stringArray)
    {
        if (!SetStringArray(key, '\n', stringArray))
        {
            return false;
        }

        return true;
    }

    public static string[] GetStringArray(string key, char separator)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetString(key).Split(separator);
        }
        else
        {
            return new string[0];
        }
    }

    public static string[] GetStringArray(string key)
    {
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetString(key).Split('\n');
        }
        else
        {
            return new string[0];
        }
    }

    /// <summary>
    /// Defaults apply only to a missing key; a stored empty string splits into one empty element.
    /// </summary>
    public static string[] GetStringArray(string key, char separator, string defaultValue, int defaultSize)
    {
        if (defaultSize <= 1)
        {
            defaultSize = 1;
        }

        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetString(key).Split(separator);
        }

        string[] sv = new string[defaultSize];
        for (int i = 0; i < defaultSize; ++i)
        {
            sv[i] = defaultValue;
        }
        return sv;
    }

    public static string[] GetStringArray(string key, string defaultValue, int defaultSize)
    {
        return GetStringArray(key, '\n', defaultValue, defaultSize);
    }

    /// <summary>
    /// The registry entry goes first, then the key is deleted from the store it routes to; a copy
    /// in the other store is left.
    /// </summary>
    public static void DeleteKey(string key)
    {
        RemoveGameKey(key);

        if (CheckEncryptionKey(key))
        {
            ObscuredPrefs.DeleteKey(key);
        }
        else
        {
            PlayerPrefs.DeleteKey(key);
        }
    }

    /// <summary>
    /// The registry is emptied in memory, and its "_GameKeys" record goes with the PlayerPrefs
    /// wipe.
    /// </summary>
    public static void DeleteAll()
    {
        m_gameKeys.Clear();
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// For an encrypted key, a value found only in plain PlayerPrefs is copied into ObscuredPrefs
    /// on first read, so later reads use the obscured copy.
    /// </summary>
    public static float GetFloat(string key)
    {
        if (CheckEncryptionKey(key))
        {
            // migrate to ObscuredPrefs

            if (!ObscuredPrefs.HasKey(key) && PlayerPrefs.HasKey(key))
            {
                ObscuredPrefs.SetFloat(key, PlayerPrefs.GetFloat(key));
            }

            return ObscuredPrefs.GetFloat(key);
        }
        else
        {
            return PlayerPrefs.GetFloat(key);
        }
    }

    /// <summary>
    /// HasKey checks only ObscuredPrefs for an encrypted key, so here and in the other defaulted
    /// getters a value held only in plain PlayerPrefs yields defaultValue.
    /// </summary>
    public static float GetFloat(string key, float defaultValue)
    {
        if (!HasKey(key))
            return defaultValue;

        if (CheckEncryptionKey(key))
        {
            // migration to ObscuredPrefs
            if (!ObscuredPrefs.HasKey(key) && PlayerPrefs.HasKey(key))
            {
                ObscuredPrefs.SetInt(key, PlayerPrefs.GetInt(key));
            }

            return ObscuredPrefs.GetFloat(key, defaultValue);
        }
        else
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
    }

    public static int GetInt(string key, int defaultValue)
    {
        if (!HasKey(key))
            return defaultValue;

        if (CheckEncryptionKey(key))
        {
            // migration to ObscuredPrefs
            if (!ObscuredPrefs.HasKey(key) && PlayerPrefs.HasKey(key))
            {
                ObscuredPrefs.SetInt(key, PlayerPrefs.GetInt(key));
            }

            return ObscuredPrefs.GetInt(key, defaultValue);
        }
        else
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }
    }

    public static long GetLong(string key, long defaultValue)
    {
        long ret = defaultValue;

        if (HasKey(key))
        {
            if (CheckEncryptionKey(key))
            {
                // migration to ObscuredPrefs
                if (!ObscuredPrefs.HasKey(key) && PlayerPrefs.HasKey(key))
                {
                    ObscuredPrefs.SetInt(key, PlayerPrefs.GetInt(key));
                }

                return ObscuredPrefs.GetLong(key, defaultValue);
            }
            else
            {
                return Convert.ToInt64(PlayerPrefs.GetString(key, defaultValue.ToString()));
            }
        }

        return ret;
    }

    public static string GetString(string key)
    {
        if (CheckEncryptionKey(key))
        {
            // migration to ObscuredPrefs
            if (!ObscuredPrefs.HasKey(key) && PlayerPrefs.HasKey(key))
            {
                ObscuredPrefs.SetString(key, PlayerPrefs.GetString(key));
            }

            return ObscuredPrefs.GetString(key);
        }
        else
        {
            return PlayerPrefs.GetString(key);
        }
    }

    /// <summary>
    /// For encrypted keys, defaultValue is not passed on because HasKey has already confirmed the
    /// obscured entry.
    /// </summary>
    public static string GetString(string key, string defaultValue)
    {
        if (!HasKey(key))
            return defaultValue;

        if (CheckEncryptionKey(key))
        {
            // migration to ObscuredPrefs
            if (!ObscuredPrefs.HasKey(key) && PlayerPrefs.HasKey(key))
            {
                ObscuredPrefs.SetString(key, PlayerPrefs.GetString(key));
            }

            return ObscuredPrefs.GetString(key);
        }
        else
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
    }

    public static bool HasKey(string key)
    {
        if (CheckEncryptionKey(key))
        {
            return ObscuredPrefs.HasKey(key);
        }
        else
        {
            return PlayerPrefs.HasKey(key);
        }
    }

    public static void Save()
    {
    }


    /// <summary>
    /// Delta tracking sits inside the encrypted branch, which covers every sync key since each
    /// counts as encrypted; the delta is taken from the old value before the overwrite.
    /// </summary>
    public static void SetFloat(string key, float value)
    {
        AddGameKey(key);

        if (CheckEncryptionKey(key))
        {
            if (CheckSyncKey(key))
            {
                SaveFloatChanges(key, value);
            }

            ObscuredPrefs.SetFloat(key, value);
        }
        else
        {
            PlayerPrefs.SetFloat(key, value);
        }
    }

    /// <summary>
    /// Same order as SetFloat: record the delta against the old value, then overwrite it.
    /// </summary>
    public static void SetInt(string key, int value)
    {
        AddGameKey(key);

        if (CheckEncryptionKey(key))
        {
            if (CheckSyncKey(key))
            {
                SaveIntChanges(key, value);
            }

            ObscuredPrefs.SetInt(key, value);
        }
        else
        {
            PlayerPrefs.SetInt(key, value);
        }
    }

    public static void SetLong(string key, long value)
    {
        AddGameKey(key);
        if (CheckEncryptionKey(key))
        {
            if (CheckSyncKey(key))
            {
                SaveLongChanges(key, value);
            }

            ObscuredPrefs.SetLong(key, value);
        }
        else
        {
            // Stored as text to match how GetLong reads plain longs.
            PlayerPrefs.SetString(key, value.ToString());
        }
    }

    /// <summary>
    /// Strings get no delta tracking, even for core resource keys.
    /// </summary>
    public static void SetString(string key, string value)
    {
        AddGameKey(key);
        if (CheckEncryptionKey(key))
        {
            ObscuredPrefs.SetString(key, value);
        }
        else
        {
            PlayerPrefs.SetString(key, value);
        }
    }
}
