/*
 * Supplies the display rules for one ad unit, read from the ad network's remote configuration
 * through an Android Java class. Off Android, or before the SDK for m_sdk has been initialised, it
 * returns fixed defaults: stage 1, 9999 shows, a 30 second cooldown and open. Each getter reads
 * one key through GetValue and uses the shared SDKRule value for the ad type when that key reads
 * 0. GetValue fetches and parses the configuration once and caches it in m_config. After any
 * exception, m_errorHappen stays set and every later read returns default without trying again.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using System;

public class UpltvAdsRule : AdsRule {
	/// <summary>
	/// Set when fetching or parsing the configuration throws, and never cleared.
	/// </summary>
	private bool m_errorHappen = false;
    /// <summary>
    /// Created only on Android, so every path checks the platform before using it.
    /// </summary>
    private static AndroidJavaClass m_plugin;
	private JObject m_config;
    static UpltvAdsRule()
    {
        if(Application.platform == RuntimePlatform.Android && m_plugin == null)
        {
            m_plugin = new AndroidJavaClass("com.up.ads.UPAdsSdk");
        }
    }
	/// <summary>
	/// Must run before the getters, which rely on m_sdk, m_adId and m_adtype; returns this so calls
	/// can be chained.
	/// </summary>
	public override AdsRule Init(SDKRule sdkRule, TelviDor.AdPlatform sdk, TelviDor.AdType adtype, string adid = ""){
		m_sdkRule = sdkRule;
		m_sdk = sdk;
		m_adId = adid;
		m_adtype = adtype;
		Log("创建广告加载规则!");
        return this;
	}
	protected override int getOpenStage(){
		if (Application.platform != RuntimePlatform.Android || !TelviDor.Instance.HasInited(m_sdk))
            return 1;
        // A 0 here covers a missing key as well as a configuration that could not be read.
        int stage = GetValue<int>("minLevel");
        if(0 == stage)
            stage = m_sdkRule.getOpenStage(m_adtype);
        return stage;
	}
	protected override int getPopMaxcount(){
		if (Application.platform != RuntimePlatform.Android || !TelviDor.Instance.HasInited(m_sdk))
            return 9999;
        int c = GetValue<int>("maxTimes");
        if(0 == c)
            c = m_sdkRule.getPopMaxcount(m_adtype);
        return c;
	}
	protected override int getPopSpace(){
		if (Application.platform != RuntimePlatform.Android || !TelviDor.Instance.HasInited(m_sdk))
            return 30;
        int s = GetValue<int>("cdSeconds");
        if(0 == s)
            s = m_sdkRule.getPopSpace(m_adtype);
        return s;
	}
	protected override bool Open(){
		if (Application.platform != RuntimePlatform.Android)return true;
        int op = GetValue<int>("open");
        // After a failed read the ad counts as open, but when getAbtConfig returns null (no error
        // flag is set) a 0 keeps the ad closed.
        if (op == 0 && m_errorHappen)
            return true;
        return op == 1;
	}
	public override void Dump(){
		Log("Dump Sub config null:"+(m_config == null));
		if (m_config != null) {
			Log (m_config.ToString ());
		}
		base.Dump ();
	}

    public override T GetData<T>(string key) {
        if (Application.platform != RuntimePlatform.Android || !TelviDor.Instance.HasInited(m_sdk))
            return default(T);
        // Always reads the key as an int and then converts it; for example, a cdSeconds of 45
        // requested as float becomes 45f.
        var value = GetValue<int>(key);
        return (T)Convert.ChangeType(value, typeof(T));
    }

    private T GetValue<T>(string key){
        if (Application.platform != RuntimePlatform.Android || m_errorHappen)
            return default(T);
        string jsonstr = String.Empty;
        if (m_config == null)
        {
            try{
                //调用有返回值的方法  
                AndroidJavaObject plugin = m_plugin.CallStatic<AndroidJavaObject>("getAbtConfig", m_adId);
				// m_config stays null here, so the next call asks the plugin again.
				if(plugin == null)
				{
					Debug.Log("sdk:"+m_sdk+" adtype:"+ m_adtype+ " adid:"+m_adId + "  没有配置云控!");
                	return default(T);
				}
                jsonstr = plugin.Call<string>("toString");
                m_config = JObject.Parse(jsonstr);
            }
            catch(Exception)
            {
                m_errorHappen = true;
                return default(T);
            }
        }
        else {
            jsonstr = m_config.ToString();
        }
        return m_config.Value<T>(key);
    }
}
