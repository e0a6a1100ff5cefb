// Stand-in for the Audio Toolkit's SingletonMonoBehaviour<T>: the scene's one T, made on first use when the scene has none.
using UnityEngine;

public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                DontDestroyOnLoad(s_instance.gameObject);
            }
            return s_instance;
        }
    }

    protected virtual void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this as T;
        }
    }
}
