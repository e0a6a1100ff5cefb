// Stand-in for BestHTTP's HTTPUpdateDelegator: the scene object whose Update delivers finished requests on the main thread.
using UnityEngine;

namespace BestHTTP
{
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator s_instance;

        public static void CheckInstance()
        {
            if (s_instance == null)
            {
                var go = new GameObject("HTTP Update Delegator");
                s_instance = go.AddComponent<HTTPUpdateDelegator>();
                Object.DontDestroyOnLoad(go);
            }
        }

        void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
