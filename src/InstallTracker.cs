using UnityEngine;

public class InstallTracker : MBSingleton<InstallTracker>
{
    public void Init()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jclass_entry = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject obj_activity = jclass_entry.GetStatic<AndroidJavaObject>("currentActivity");
            if (obj_activity != null)
            {
                AndroidJavaClass dClassJar = new AndroidJavaClass("com.landetro.install.Referrer");
                dClassJar.CallStatic("StartTrackUser", obj_activity);
            }
            else
            {
                Debug.LogError("TelviDor Init Error! currentActivity = null");
            }
        }
#endif
    }


    private void TrackCallback(string url)
    {

        Debug.Log(url);

        if (url.Contains("utm_source=google-play&utm_medium=organic")) {
            if (DB.GetInt("organic", 0) == 0)
            {
                DB.SetInt("organic", 1);
            }
        }
        DB.SetString("ads_source_url", url);

    }

}
