/*
 * Bridges a native Android SDK. A static constructor creates the shared Instance; init loads the
 * Java class and passes the app's Application object with the given ids, and
 * googlePayWithProductPrice forwards purchase details to the same class. On other platforms both
 * methods do nothing, and Java exceptions are logged rather than thrown.
 */
using System;
using UnityEngine;

public class XhanceSdk
{
    public static XhanceSdk Instance;

    AndroidJavaClass _plugin;

    static XhanceSdk()
    {
        if (XhanceSdk.Instance == null)
        {
            XhanceSdk.Instance = new XhanceSdk();
        }
        else
        {
            throw new Exception("init XhanceSdk error!");
        }
    }

    public void init(string appid, string token, string url, string version)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Initialization runs at most once. _plugin is assigned before initSdk is called, so
            // if initSdk throws the handle stays set and later init calls don't retry.
            if (_plugin == null)
            {
                try
                {
                    _plugin = new AndroidJavaClass("com.adsforce.sdk.AdsforceSdk");

                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    // The native call gets the Application, reached through Unity's current
                    // activity, rather than the Activity itself.
                    AndroidJavaObject activity = jo.Call<AndroidJavaObject>("getApplication");

                    _plugin.CallStatic("initSdk", activity, appid, token, url, version);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError(ex);
                }
            }
        }
    }

    public void googlePayWithProductPrice(string price, string currency, string productid, string productType)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                AndroidJavaClass plugin = _plugin;
                // If init never ran, a class handle is created just for this call and not kept, so
                // the purchase is still forwarded.
                if (plugin == null)
                {
                    plugin = new AndroidJavaClass("com.adsforce.sdk.AdsforceSdk");
                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    AndroidJavaObject activity = jo.Call<AndroidJavaObject>("getApplication");
                }
                plugin.CallStatic("googlePayWithProductPrice", price, currency, productid, productType);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex);
            }
        }
    }
}
