// Stand-in for the Adsforce SDK's callback object (the rest of Adsforce is in src/Adsforce): the scene object that would receive the SDK's messages; keeps the deep-link callback.
using System;
using UnityEngine;

namespace Adsforce
{
    public class AdsforceObject : MonoBehaviour
    {
        public const string GameObject_Callback_Name = "AdsforceObject";
        public const string Java_Callback_Function = "onAdsforceCallback";

        static AdsforceObject s_instance;

        // Typed Action<AdsforceDeepLinkBean> by the caller; the bean lives in src/Adsforce, which this assembly cannot see.
        public Delegate DeepLinkCallback { get; private set; }

        public static AdsforceObject getInstance()
        {
            if (s_instance == null)
            {
                var go = new GameObject(GameObject_Callback_Name);
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<AdsforceObject>();
            }
            return s_instance;
        }

        public void setDeepLink<T>(Action<T> callback)
        {
            DeepLinkCallback = callback;
        }
    }
}
