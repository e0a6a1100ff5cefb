/*
 * Recycles clones of Unity GameObjects and caches prefabs loaded from Resources, so repeated
 * spawns can reuse deactivated copies instead of creating new ones. Instantiate either clones a
 * source object or reuses an idle copy, keyed by the source's instance ID. FreeToPool deactivates
 * a copy and queues it for the next request. InstantiateResource loads a prefab by path once,
 * keeps it, and hands it to Instantiate. Copies move between three tables: every tracked copy, the
 * copies in use, and per-source queues of idle copies. PoolUpdate, when called, returns inactive
 * copies that have been in use for a long time and drops copies destroyed elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool
{
    /// <summary>
    /// Record for one tracked object. For a pooled copy, InstanceId is the ID of the source it was
    /// cloned from, and that ID selects its queue in m_objectPools. For a loaded resource,
    /// InstanceId is the asset's own ID and Path is its key.
    /// </summary>
    private class CacheObject
    {
        public int InstanceId;
        public GameObject Cache;
        public float FreeStartTime;
        /// <summary>
        /// For a pooled copy, only one of the two times is set at a time. UsingStartTime is stamped
        /// when the copy is handed out and zeroed when it is freed, while FreeStartTime does the
        /// reverse.
        /// </summary>
        public float UsingStartTime;
        public CacheLevel Level;
        public string Path;
    }

    public enum CacheLevel
    {
        /// <summary>
        /// NoCache is the only level this class branches on. Instantiate and InstantiateResource
        /// then create untracked copies.
        /// </summary>
        NoCache,
        Cache5min,
        Cache10min,
        Cache30min,
        NoRelease
    }

    //key: original instance Id
    private Dictionary<int, Queue<CacheObject>> m_objectPools = new Dictionary<int, Queue<CacheObject>>();
    //key: cache instance Id
    private Dictionary<int, CacheObject> m_usingObjs = new Dictionary<int, CacheObject>();
    //all objects cache
    private Dictionary<int, CacheObject> m_allCaches = new Dictionary<int, CacheObject>();

    /// <summary>
    /// Prefabs loaded through Resources, keyed by load path. Each loaded asset is also the source
    /// object whose ID keys the pooled copies made from it.
    /// </summary>
    private Dictionary<string, CacheObject> m_cacheResources = new Dictionary<string, CacheObject>();


    /// <summary>
    /// Shared pool created at type initialization; every table and timer lives on this instance.
    /// </summary>
    public static GameObjectPool Instance = new GameObjectPool();

    private float m_lastFreeUpdateTime;
    private float m_lastRealFreeUpdateTime;

    /// <summary>
    /// Scratch lists for PoolUpdate, kept between calls and cleared after each use.
    /// </summary>
    private List<GameObject> m_autoFrees = new List<GameObject>();
    private List<string> m_autoFreeRes = new List<string>();
    private List<int> m_removeIds = new List<int>();

    /// <summary>
    /// Returns a copy of obj placed under obj's parent with obj's local scale, position and
    /// rotation. With NoCache the copy is untracked, so FreeToPool ignores it. Otherwise an idle
    /// copy of the same source is reused if one survives; if not, a new clone is made and
    /// registered both as in use and in m_allCaches. The level is recorded only when a clone is
    /// created.
    /// </summary>
    public GameObject Instantiate(GameObject obj, CacheLevel level = CacheLevel.Cache5min)
    {
        if (level == CacheLevel.NoCache)
        {
            var inst = MonoBehaviour.Instantiate(obj);
            inst.transform.parent = obj.transform.parent;
            inst.transform.localScale = obj.transform.localScale;
            inst.transform.localPosition = obj.transform.localPosition;
            inst.transform.localEulerAngles = obj.transform.localEulerAngles;
            return inst;
        }

        // The pool key is the source object's ID, so copies of different sources never mix, and
        // cloning a copy starts a separate pool.
        var originalId = obj.GetInstanceID();
        CacheObject cacheObj = null;
        if (!m_objectPools.ContainsKey(originalId))
        {
            m_objectPools.Add(originalId, new Queue<CacheObject>());
            cacheObj = new CacheObject { InstanceId = originalId, Cache = MonoBehaviour.Instantiate(obj), Level = level };
            var cacheId = cacheObj.Cache.GetInstanceID();
            cacheObj.Cache.transform.parent = obj.transform.parent;
            cacheObj.Cache.transform.localScale = obj.transform.localScale;
            cacheObj.Cache.transform.localPosition = obj.transform.localPosition;
            cacheObj.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;
            cacheObj.UsingStartTime = Timer.GetSysTimeSinceStartUp();
            m_allCaches.Add(cacheId, cacheObj);
            m_usingObjs.Add(cacheId, cacheObj);
        }
        else
        {
            if (m_objectPools[originalId].Count == 0)
            {
                cacheObj = new CacheObject { InstanceId = originalId, Cache = MonoBehaviour.Instantiate(obj), Level = level };
                var cacheId = cacheObj.Cache.GetInstanceID();
                cacheObj.Cache.transform.parent = obj.transform.parent;
                cacheObj.Cache.transform.localScale = obj.transform.localScale;
                cacheObj.Cache.transform.localPosition = obj.transform.localPosition;
                cacheObj.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;
                cacheObj.UsingStartTime = Timer.GetSysTimeSinceStartUp();
                m_allCaches.Add(cacheId, cacheObj);
                m_usingObjs.Add(cacheId, cacheObj);
            }
            else if (m_objectPools[originalId].Count > 0)
            {
                // Queued entries whose object was destroyed compare equal to null in Unity and are
                // dropped here; FreeToDispose, for example, leaves such entries in the queue. The
                // loop stops at the first live entry.
                while (m_objectPools[originalId].Count > 0)
                {
                    cacheObj = m_objectPools[originalId].Dequeue();
                    if (cacheObj.Cache == null)
                    {
                        cacheObj = null;
                        continue;
                    }
                    else
                    {
                        var cacheId = cacheObj.Cache.GetInstanceID();
                        cacheObj.Cache.transform.parent = obj.transform.parent;
                        cacheObj.Cache.transform.localScale = obj.transform.localScale;
                        cacheObj.Cache.transform.localPosition = obj.transform.localPosition;
                        cacheObj.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;
                        cacheObj.UsingStartTime = Timer.GetSysTimeSinceStartUp();
                        // A reused copy is already in m_allCaches, so only the in-use table gains
                        // an entry.
                        m_usingObjs.Add(cacheId, cacheObj);
                        break;
                    }
                }

                // Reached when every queued entry was destroyed and the queue is now empty, so a
                // fresh clone is made as in the empty-queue case.
                if (cacheObj == null)
                {
                    cacheObj = new CacheObject { InstanceId = originalId, Cache = MonoBehaviour.Instantiate(obj), Level = level };
                    var cacheId = cacheObj.Cache.GetInstanceID();
                    cacheObj.Cache.transform.parent = obj.transform.parent;
                    cacheObj.Cache.transform.localScale = obj.transform.localScale;
                    cacheObj.Cache.transform.localPosition = obj.transform.localPosition;
                    cacheObj.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;
                    cacheObj.UsingStartTime = Timer.GetSysTimeSinceStartUp();
                    m_allCaches.Add(cacheId, cacheObj);
                    m_usingObjs.Add(cacheId, cacheObj);
                }
            }
        }
        // Clears the idle timestamp set by FreeToPool so a reused copy no longer reads as free.
        cacheObj.FreeStartTime = 0;
        return cacheObj.Cache;
    }

    /// <summary>
    /// Fills the pool for a resource path ahead of use. The first instance checks that the load
    /// worked and that the path is cached. If the path is not cached, as after a LowMemMode or
    /// NoCache load of a new path, the instance is destroyed and nothing is pooled. All cacheCount
    /// copies are taken before any is freed, so each Instantiate call gets a distinct object. With
    /// cacheCount 3, the first call reuses the freed first instance, two more are cloned, and the
    /// queue ends up holding 3.
    /// </summary>
    public void PreLoadResource(string resourcepath, Transform parent, int cacheCount, CacheLevel cacheLevel = CacheLevel.Cache30min)
    {
        var newInst = InstantiateResource(resourcepath, cacheLevel);
        if (newInst == null)
        {
            return;
        }
        if (!m_cacheResources.ContainsKey(resourcepath))
        {
            GameObject.Destroy(newInst);
            return;
        }
        FreeToPool(newInst);
        List<GameObject> tempInsts = new List<GameObject>();
        for (int i = 0; i < cacheCount; i++)
        {
            // These copies are registered at Cache5min whatever cacheLevel was passed; cacheLevel
            // is stored only on the resource entry.
            GameObject tempInst = Instantiate(m_cacheResources[resourcepath].Cache, CacheLevel.Cache5min);
            tempInst.transform.parent = parent;
            tempInsts.Add(tempInst);
        }

        for (int i = 0; i < cacheCount; i++)
        {
            FreeToPool(tempInsts[i]);
        }
    }

    /// <summary>
    /// Returns an instance of the prefab at resourcePath. In LowMemMode or with NoCache it loads
    /// and clones without touching any table, so the result is not pooled. Otherwise the prefab is
    /// kept in m_cacheResources, reloaded if it was destroyed, and has its UsingStartTime
    /// refreshed. The clone then goes through Instantiate at the default level, so it can later be
    /// returned with FreeToPool. A missing resource logs an error and returns null.
    /// </summary>
    public GameObject InstantiateResource(string resourcePath, CacheLevel cacheLevel = CacheLevel.Cache30min)
    {
        GameObject cacheRes = null;
        if(GlobalVars.LowMemMode || cacheLevel == CacheLevel.NoCache)
        {
            return GameObject.Instantiate(Resources.Load<GameObject>(resourcePath));
        }
        if (m_cacheResources.ContainsKey(resourcePath))
        {
            m_cacheResources[resourcePath].UsingStartTime = Timer.GetSysTimeSinceStartUp();
            if(m_cacheResources[resourcePath].Cache == null)
            {
                m_cacheResources[resourcePath].Cache = Resources.Load<GameObject>(resourcePath);
            }
        }
        else
        {
            var cacheObj = new CacheObject();
            cacheObj.Cache = Resources.Load<GameObject>(resourcePath);
            if (cacheObj.Cache == null)
            {
                Debug.LogError(" res " + resourcePath + " not exist!");
                return null;
            }
            cacheObj.UsingStartTime = Timer.GetSysTimeSinceStartUp();
            cacheObj.Level = cacheLevel;
            cacheObj.Path = resourcePath;
            cacheObj.InstanceId = cacheObj.Cache.GetInstanceID();
            m_cacheResources.Add(resourcePath, cacheObj);
        }
        cacheRes = m_cacheResources[resourcePath].Cache;
        if (cacheRes == null)
        {
            Debug.LogError(" res " + resourcePath + " not exist!");
            return null;
        }
        // Deactivating the cached prefab makes clones made from it start inactive.
        cacheRes.gameObject.SetActive(false);
        return Instantiate(cacheRes);
    }

    /// <summary>
    /// Drops the cached prefab for a path so the next InstantiateResource loads it again; a path
    /// that is not cached is ignored. Copies already made from it stay in their tables and queues.
    /// </summary>
    public void FreeResource(string resourcePath)
    {
        if(m_cacheResources.ContainsKey(resourcePath))
        {
            GameObject.Destroy(m_cacheResources[resourcePath].Cache);
            m_cacheResources.Remove(resourcePath);
        }
    }

    public void FreeToPool(Transform trans)
    {
        FreeToPool(trans.gameObject);
    }

    /// <summary>
    /// Only copies currently in m_usingObjs are handled, so untracked objects are ignored and a
    /// second free of the same copy does nothing. A live copy is deactivated and queued under its
    /// source's ID for reuse. A destroyed copy is only dropped from the in-use table. In both cases
    /// its m_allCaches entry stays.
    /// </summary>
    public void FreeToPool(GameObject obj)
    {
        var instId = obj.GetInstanceID();
        if (m_usingObjs.ContainsKey(instId))
        {
            var cacheObj = m_usingObjs[instId];
            cacheObj.UsingStartTime = 0;
            cacheObj.FreeStartTime = Timer.GetSysTimeSinceStartUp();
            if (cacheObj.Cache != null)
            {
                cacheObj.Cache.gameObject.SetActive(false);
                m_objectPools[cacheObj.InstanceId].Enqueue(cacheObj);
            }
            m_usingObjs.Remove(instId);
        }
    }

    /// <summary>
    /// True for any copy the pool created and has not disposed, whether in use or idle; NoCache
    /// copies and loaded prefabs are not counted.
    /// </summary>
    public bool IsCacheObject(GameObject obj)
    {
        return m_allCaches.ContainsKey(obj.GetInstanceID());
    }

    public bool IsCacheResource(string resourcePath)
    {
        return m_cacheResources.ContainsKey(resourcePath);
    }

    /// <summary>
    /// Destroys a tracked copy and removes it from the in-use and all-copies tables. An idle copy's
    /// entry stays in its queue, where Instantiate later skips it as destroyed.
    /// </summary>
    public void FreeToDispose(GameObject obj)
    {
        var instId = obj.GetInstanceID();
        if (m_allCaches.ContainsKey(instId))
        {

            var cache = m_allCaches[instId];
            if(cache.Cache != null)
            {
                GameObject.Destroy(cache.Cache);
            }
            m_usingObjs.Remove(instId);
            m_allCaches.Remove(instId);
        }
    }

    /// <summary>
    /// Reclaims forgotten copies, doing nothing while no copy is in use. At most once per second it
    /// scans copies held for more than 10 seconds. A destroyed copy is removed from the tables, and
    /// one that is inactive in the hierarchy is returned to the pool. For example, a copy handed
    /// out at t=100 and deactivated at t=105 is freed by the first scan after t=110.
    /// </summary>
    public void PoolUpdate()
    {
        if (m_usingObjs.Count > 0)
        {
            float nowTime = Timer.GetSysTimeSinceStartUp();

            //check every 1 seconds
            if (nowTime - m_lastFreeUpdateTime > 1f)
            {
                m_lastFreeUpdateTime = nowTime;
                foreach (var cacheId in m_usingObjs.Keys)
                {
                    if (m_usingObjs[cacheId].UsingStartTime > 0)
                    {
                        if (nowTime - m_usingObjs[cacheId].UsingStartTime > 10)
                        {
                            if(m_usingObjs[cacheId].Cache == null)
                            {
                                m_removeIds.Add(cacheId);
                            }
                            else if (!m_usingObjs[cacheId].Cache.activeInHierarchy)
                            {
                                m_autoFrees.Add(m_usingObjs[cacheId].Cache);
                            }
                        }
                    }
                }

                // Removal waits until the scan ends because m_usingObjs cannot change while its
                // keys are being enumerated.
                if (m_removeIds.Count > 0)
                {
                    for (int i = 0; i < m_removeIds.Count; i++)
                    {
                        m_usingObjs.Remove(m_removeIds[i]);
                        m_allCaches.Remove(m_removeIds[i]);
                    }
                    m_removeIds.Clear();
                }
            }

            //check every auto free object
            if (m_autoFrees.Count > 0)
            {
                // FreeToPool removes each entry from m_usingObjs, which is why it runs only after
                // the scan loop.
                for (int i = 0; i < m_autoFrees.Count; i++)
                {
                    FreeToPool(m_autoFrees[i]);
                }
                m_autoFrees.Clear();
            }
        }
    }
}
