/*
 * Base of MonoBehaviour singletons. The first use of Instance creates a GameObject named after the
 * type, which is kept across scene loads, and puts the component on it; native plugins can send
 * their callbacks to that object by name.
 */
using UnityEngine;

public class MBSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T s_instance;

	public static T Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<T>();
			}
			return s_instance;
		}
	}
}
