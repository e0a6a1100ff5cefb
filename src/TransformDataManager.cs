/*
 * Attaches arbitrary objects to Transforms through one shared dictionary keyed by GetInstanceID.
 * An entry stays until ClearData removes it, even after its object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransformDataManager
{
    public static TransformDataManager Instance = new TransformDataManager();
    Dictionary<int, object> m_transDataMap = new Dictionary<int, object>();

    /// <summary>
    /// 在指定的trans上添加data
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="data"></param>
    public void SetTransData(Transform trans, object data)
    {
        // Setting data again replaces the earlier value.
        int key = trans.GetInstanceID();
        if (m_transDataMap.ContainsKey(key))
        {
            m_transDataMap[key] = data;
        }
        else
            m_transDataMap.Add(key, data);
    }

    /// <summary>
    /// 获取trans身上附加的data
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="trans"></param>
    /// <returns></returns>
    public T GetTransData<T>(Transform trans)
    {
        int key = trans.GetInstanceID();
        if (m_transDataMap.ContainsKey(key))
        {
            // A stored value of another type makes this cast throw InvalidCastException; a missing
            // key returns default(T).
            return (T)(m_transDataMap[key]);
        }
        return default(T);
    }

    /// <summary>
    /// 清除指定trans的缓存数据
    /// </summary>
    /// <param name="trans"></param>
    public void ClearData(Transform trans)
    {
        int key = trans.GetInstanceID();
        m_transDataMap.Remove(key);
    }
}
