/*
 * Caches, per enum type, maps from values to names and back, so lookups after LoadEnum avoid
 * reflection.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EnumHelper
{
    // key = EnumType, value = Dictionary<EnumValue, EnumString>
    static Dictionary<Type, Dictionary<int, string>> m_enumToNames = new Dictionary<Type, Dictionary<int, string>>();

    // key = EnumType, value = Dictionary<EnumString, EnumValue>
    static Dictionary<Type, Dictionary<string, int>> m_nameToEnums = new Dictionary<Type, Dictionary<string, int>>();

    /// <summary>
    /// Needs an int-backed enum, since the as-cast gives null otherwise. A second call for the same
    /// type, or two names sharing a value, makes Dictionary.Add throw; non-enum types are ignored.
    /// </summary>
    public static void LoadEnum(System.Type anyEnum)
    {
        if (anyEnum.IsEnum)
        {
            string[] names = Enum.GetNames(anyEnum);
            int[] gets = Enum.GetValues(anyEnum) as int[];
            m_enumToNames.Add(anyEnum, new Dictionary<int, string>());
            m_nameToEnums.Add(anyEnum, new Dictionary<string, int>());
            for (int i = 0; i < gets.Length; ++i)
            {
                m_enumToNames[anyEnum].Add(gets[i], names[i]);
                m_nameToEnums[anyEnum].Add(names[i], gets[i]);
            }
        }
    }

    public static string GetEnumStr(System.Enum value)
    {
        Type t = value.GetType();
        var dic = m_enumToNames;
        Dictionary<int, string> subDic;
        // Returns null for a type never loaded; a value with no named member throws
        // KeyNotFoundException.
        return dic.TryGetValue(t, out subDic) ? subDic[value.ToInt()] : null;
    }

    /// <summary>
    /// Name lookup is case-sensitive; an unloaded type or unknown name gives default(T).
    /// </summary>
    public static T GetEnum<T>(string value)
    {
        Type t = typeof(T);
        if (m_nameToEnums.ContainsKey(t) && m_nameToEnums[t].ContainsKey(value))
        {
            return (T)Enum.ToObject(t, m_nameToEnums[t][value]);
        }
        else
        {
            return default(T);
        }
    }
}
