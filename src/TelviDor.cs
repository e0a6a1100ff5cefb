/*
 * Connects Unity code to an Android ad plugin. SetAppId and SetAdvertisementId fill per-platform
 * SDK tables and per-ad-type tables, and Init sends them as one JSON array to the Java manager
 * class. The plugin reports back through InitCallback and AdCallback as pipe-separated strings,
 * and those handlers update each AdId's state, raise the public events, reload after a close, and
 * record analytics and persisted daily play counts. The show methods take the first platform in
 * m_sdklist whose ad is Loaded, check that ad's rule, store the requested id and callback, and
 * call the plugin; later click, play, close and reward reports pass on only when their id equals
 * that stored id. Registration must come before Init, and load and show calls do nothing until
 * Init has created m_plugin.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

public class TelviDor : MBSingleton<TelviDor>
{
	/// <summary>
	/// Handle to the Java ad manager class. It stays null until Init finds a current activity, and
	/// the load, show, hide and lifecycle paths check it before calling into Java.
	/// </summary>
	private AndroidJavaClass m_plugin;

	/// <summary>
	/// Platform priority order, walked front to back by GetPriority, FindState, Init and Dump.
	/// SetAppId appends to it in call order, and Init may replace it with a server-supplied order.
	/// </summary>
	private List<AdPlatform> m_sdklist = new List<AdPlatform>();

	/// <summary>
	/// Filled by SetAppId: app id, key, init flag and the SDK-wide rule that each per-id rule is
	/// built from.
	/// </summary>
	private Dictionary<AdPlatform, SdkParameter> m_sdkParameters = new Dictionary<AdPlatform, SdkParameter>();

	/// <summary>
	/// Filled by SetAdvertisementId; a type has an entry only if ids were registered for it, and
	/// each entry keeps its ids in registration order.
	/// </summary>
	private Dictionary<AdPlatform, Dictionary<AdType, AdParameter>> m_adParameters = new Dictionary<AdPlatform, Dictionary<AdType, AdParameter>>();

    /// <summary>
    /// Storage keys for one-time flags: each tracker event below is sent only while the key still
    /// reads 0, and then the key is set to 1.
    /// </summary>
    private const string ClickAD = "Track_ClickAD";
    private const string ViewVideoAd = "Track_ViewVideoAd";

	/// <summary>
	/// Server-supplied priority text, split on "-" in Init; for example "vungle-admob" puts vungle
	/// first.
	/// </summary>
	private string m_loaclPriority;

    public event Action<AdPlatform> OnInitSuccess;

	public event Action<AdPlatform> OnInitError;

	/// <summary>
	/// These events are raised after internal state and analytics are updated, and they carry the
	/// platform, the type and the callback id reported by the plugin.
	/// </summary>
	public event Action<AdPlatform, AdType, string> OnLoaded;

	public event Action<AdPlatform, AdType, string> OnPlayed;

	public event Action<AdPlatform, AdType, string> OnError;

	public event Action<AdPlatform, AdType, string> OnCancel;

	public event Action<AdPlatform, AdType, string> OnClick;

	public event Action<AdPlatform, AdType, string> OnReward;

	public event Action<AdPlatform, AdType, AdState, string> OnStateChange;

	private SdkParameter GetSDK(AdPlatform platform)
	{
		if (this.m_adParameters.ContainsKey(platform))
		{
			return this.m_sdkParameters[platform];
		}

		return null;
	}

	/// <summary>
	/// Parses "platform|code|message". The platform part must exactly match an AdPlatform name or
	/// Enum.Parse throws, and it must have been registered through SetAppId or the dictionary
	/// lookup throws. Code 10000 marks the SDK initialized and starts loading, 10001 marks it
	/// failed, and any other code is only logged.
	/// </summary>
	private void InitCallback(string result)
	{
		string[] parts = result.Split('|');
		Debug.Log(result);
		AdPlatform adPlatform = (AdPlatform)Enum.Parse(typeof(AdPlatform), parts[0]);
		string code = parts[1];
		string message = parts[2];
		if (code == null)
		{
			return;
		}

		if (!(code == "10000"))
		{
			if (code == "10001")
			{
				this.m_sdkParameters[adPlatform].hasinit = false;
				this.OnSdkInitFailed(adPlatform);
			}
		}
		else
		{
			this.m_sdkParameters[adPlatform].hasinit = true;
			this.OnSdkInitSuccess(adPlatform);
		}
	}

	/// <summary>
	/// Parses "platform|type|code|callbackId", where TypeExtend.ToInt turns the type part into an
	/// integer cast to AdType; for example "2" gives Video. Load (10002) and error (10006) reports
	/// update state for any id. Click, play, close and reward reports pass on only when callbackId
	/// equals the id stored by the last Show call for that type.
	/// </summary>
	private void AdCallback(string result)
	{
		string[] parts = result.Split('|');
		Debug.Log(result);
		AdPlatform adPlatform = (AdPlatform)Enum.Parse(typeof(AdPlatform), parts[0]);
		AdType adType = (AdType)TypeExtend.ToInt(parts[1]);
		string code = parts[2];
		string callbackId = parts[3];
		// An empty id is only logged. SetAdState then falls back to the type's first AdId, and the
		// request-id match below fails, so no show events fire.
		if (string.IsNullOrEmpty(callbackId))
		{
			Debug.Log("sdk " + adPlatform + " 的" + adType + " 消息没有传递回调id!");
		}
        // Exceptions inside, such as a platform with no m_adParameters entry, are logged with the
        // platform and type instead of being thrown back to the caller.
        try
        {
			// A type the plugin reports without a registration here is only logged.
			if (m_adParameters[adPlatform].ContainsKey(adType))
            {
				if (code.Equals("10002"))                   //load Success
                {
					this.m_adParameters[adPlatform][adType].SetAdState(AdState.Loaded, callbackId);
					this.OnAdLoaded(adPlatform, adType, callbackId);
				}
				else if (code.Equals("10006"))
                {
					this.m_adParameters[adPlatform][adType].SetAdState(AdState.Error, callbackId);
					this.OnAdError(adPlatform, adType, callbackId);
                }
                else
                {
					// Takes the id stored by the last Show call for this type; Native uses the
					// first id that ShowNativeAd stored.
					string requestId = string.Empty;
					switch (adType)
                    {
						case AdType.Insert:
							requestId = m_adParameters[adPlatform][adType].requestingInsertId;
							break;
						case AdType.Video:
							requestId = m_adParameters[adPlatform][adType].reuqestVideoId;
							break;
						case AdType.Banner:
							requestId = m_adParameters[adPlatform][adType].requestBannerId;
							break;
						case AdType.Native:
							requestId = m_adParameters[adPlatform][adType].requestNativeId;
							break;
                    }
					if (!string.IsNullOrEmpty(requestId) && requestId.Equals(callbackId))
                    {
						Debug.Log($"requestid:{requestId} id:{callbackId}");
						switch (code)
						{
							case "10003":
								{
									//click ad
									this.OnAdClick(adPlatform, adType, callbackId);
									break;
								}
							case "10004":
								{
									//play
									this.OnAdPlayed(adPlatform, adType, callbackId);
									break;
								}
							case "10005":
								{
									//closed
									this.OnAdCancel(adPlatform, adType, callbackId);
									break;
								}
							case "10007":
								{
									//Reward
									this.OnAdReward(adPlatform, adType, callbackId);
									break;
								}
						}
					}
				}
            }
            else
            {
				Debug.Log($"sdk:{adPlatform}自动初始化了{adType}");
            }
        }
        catch (Exception exception)
        {
			Debug.LogError(exception);
			Debug.LogError($"sdk:{adPlatform.ToString()} adtype:{adType}");
        }
	}

	/// <summary>
	/// Only logs and notifies listeners; nothing here retries initialization.
	/// </summary>
	private void OnSdkInitFailed(AdPlatform sdk)
	{
		Debug.Log(sdk + " init failed!");
		if (this.OnInitError != null)
		{
			this.OnInitError(sdk);
		}
	}

	/// <summary>
	/// Requests every ad type before notifying listeners; LoadAd skips types that have no
	/// registered ids.
	/// </summary>
	private void OnSdkInitSuccess(AdPlatform sdk)
	{
		AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":InitSuccess", null);
		Debug.Log(sdk + " init success try load ads!");
		LoadAd(sdk, AdType.Banner);
		LoadAd(sdk, AdType.Insert);
		LoadAd(sdk, AdType.Native);
		LoadAd(sdk, AdType.Video);
        if (this.OnInitSuccess != null)
        {
            this.OnInitSuccess(sdk);
        }
    }

	/// <summary>
	/// Stamps the load time in realtime seconds and resets the error count to 0 before raising
	/// OnLoaded.
	/// </summary>
	private void OnAdLoaded(AdPlatform sdk, AdType type, string id)
	{
        Debug.Log(sdk + " " + type.ToString() + " loaded! " + id);
		AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Load_" + type.ToString(), null);
		this.m_adParameters[sdk][type].lastLoadedTime = Time.realtimeSinceStartup;
		this.m_adParameters[sdk][type].errorCount = 0f;
		if (this.OnLoaded != null)
		{
			this.OnLoaded(sdk, type, id);
		}
	}

	/// <summary>
	/// The interstitial completion callback runs once and is then cleared, so a repeated play
	/// report cannot call it again; only ShowInterstitialAd sets it. After that the persisted daily
	/// counters are updated.
	/// </summary>
	private void OnAdPlayed(AdPlatform sdk, AdType type, string id)
	{
		if (m_adParameters[sdk][type].insertCallback != null)
        {
			m_adParameters[sdk][type].insertCallback();
			m_adParameters[sdk][type].insertCallback = null;
		}
		AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Played_" + type.ToString(), null);
		Debug.Log(sdk + " " + type.ToString() + " played!" + id);
        m_adParameters[sdk][type].playCount++;
        // The last play time is kept as DateTime ticks, with the current ticks passed as the
        // default. When the stored date is not today, all three counters are zeroed before this
        // play is added; for example, the first play after midnight following plays yesterday
        // stores 1.
        DateTime schedule = new DateTime(DB.GetLong("FireBaseLastPlayAdsTime", GlobalVars.TimeNow.Ticks));
		if (GlobalVars.TimeNow.Date != schedule.Date)
        {
			DB.SetInt("FireBaseAdsPlayCount", 0);
			DB.SetInt("FireBaseAdsInsertPlayCount", 0);
			DB.SetInt("FireBaseAdsVideoPlayCount", 0);
		}
		// Written before counting, so the next play is compared with this one.
		DB.SetLong("FireBaseLastPlayAdsTime", GlobalVars.TimeNow.Ticks);
		m_allCount = DB.GetInt("FireBaseAdsPlayCount");
		m_allCount++;
		DB.SetInt("FireBaseAdsPlayCount", m_allCount);
		if (type == AdType.Insert)
        {
			// The stored count is read, incremented and written back; the field only mirrors it.
			m_insertCount = DB.GetInt("FireBaseAdsInsertPlayCount", m_insertCount);
            m_insertCount++;
			DB.SetInt("FireBaseAdsInsertPlayCount", m_insertCount);
		}
		if (type == AdType.Video)
        {
			m_videoCount = DB.GetInt("FireBaseAdsVideoPlayCount", m_videoCount);
			m_videoCount++;
			DB.SetInt("FireBaseAdsVideoPlayCount", m_videoCount);
		}

		if (this.OnPlayed != null)
		{
			this.OnPlayed(sdk, type, id);
		}
	}

	/// <summary>
	/// Video errors send analytics at most once per 300 realtime seconds, measured from
	/// lastErrorTime, which starts at 0. For example, errors at 400 s, 600 s and 750 s send at 400
	/// and 750 and skip 600. Other types send and stamp on every error. The log line and OnError
	/// fire in all cases.
	/// </summary>
	private void OnAdError(AdPlatform sdk, AdType type, string id)
	{
		if (type == AdType.Video)
		{
			if (Time.realtimeSinceStartup - this.m_adParameters[sdk][type].lastErrorTime > 300f)
			{
				this.m_adParameters[sdk][type].lastErrorTime = Time.realtimeSinceStartup;
				AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Error_" + type.ToString(), null);
			}
		}
		else
		{
			this.m_adParameters[sdk][type].lastErrorTime = Time.realtimeSinceStartup;
			AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Error_" + type.ToString(), null);
		}
		Debug.Log(sdk + " " + type.ToString() + " error!" + id);
		if (this.OnError != null)
		{
			this.OnError(sdk, type, id);
		}
	}

	/// <summary>
	/// Handles a close. The SDK-wide rule and, when the id is known, the per-id rule record the pop
	/// time and lower the pop count, so ConditionMatch in later Show calls reflects this show. The
	/// state then becomes Cancel, listeners are notified, and LoadAd requests a replacement, since
	/// Cancel is not Loaded.
	/// </summary>
	private void OnAdCancel(AdPlatform sdk, AdType type, string id)
	{
        this.m_sdkParameters[sdk].Rule.ReducePopCount(type);
        this.m_sdkParameters[sdk].Rule.SetPopTime(type);
        this.m_sdkParameters[sdk].Rule.Dump();

		// An id that matches nothing, such as an empty one, skips the per-id rule update.
		AdId adId = this.m_adParameters[sdk][type].Ids.FirstOrDefault((AdId p) => p.id == id);
        if(adId != null)
        {
            adId.Rule.SetPopTime();
            adId.Rule.ReducePopCount();
            adId.Rule.Dump();
        }
            Debug.Log(sdk + " " + type.ToString() + " cancel!" + id);
		this.m_adParameters[sdk][type].SetAdState(AdState.Cancel, id);
		AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Cancel_" + type.ToString(), null);
		if (this.OnCancel != null)
		{
			this.OnCancel(sdk, type, id);
		}
        // Cleared after the close so a later click on this type no longer grants the
        // download-and-watch reward.
        m_adParameters[sdk][type].isDownloadAndWatch = false;
		LoadAd(sdk, type);
	}

	/// <summary>
	/// When the last video show asked for download-and-watch, a click grants the reward. The flag
	/// is cleared first so a second click does not repeat this, then videoCallback runs once and is
	/// nulled, and OnReward fires.
	/// </summary>
	private void OnAdClick(AdPlatform sdk, AdType type, string id)
	{
		AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Clicked_" + type.ToString(), null);
		Debug.Log(sdk + " " + type.ToString() + " clicked!");
		if (this.OnClick != null)
		{
			this.OnClick(sdk, type, id);
		}
        if (m_adParameters[sdk][type].isDownloadAndWatch)
        {
            m_adParameters[sdk][type].isDownloadAndWatch = false;
			if (m_adParameters[sdk][type].videoCallback != null)
			{
				m_adParameters[sdk][type].videoCallback();
				m_adParameters[sdk][type].videoCallback = null;
			}
            AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Reward_" + type.ToString() + "_WatchDown", null);
            Debug.Log(sdk + " " + type.ToString() + " rewarded!");
            if (this.OnReward != null)
            {
                this.OnReward(sdk, type, id);
            }
        }
        // The tracker's AdClick event is sent only for the first video click recorded in storage.
        if (type == AdType.Video && DB.GetInt(ClickAD) == 0)
        {
            DB.SetInt(ClickAD, 1);
            Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.AdClick));
        }
    }

	/// <summary>
	/// Normal reward path: skipped while download-and-watch is set, because the click handler
	/// grants that reward. The one-time AdView tracker event below is sent on the first reward
	/// report of any type.
	/// </summary>
	private void OnAdReward(AdPlatform sdk, AdType type, string id)
	{
		AnalyticsEvent.Custom("LandeTroNewAds:" + sdk + ":Reward_" + type.ToString(), null);
        if (!m_adParameters[sdk][type].isDownloadAndWatch)
        {
			if (m_adParameters[sdk][type].videoCallback != null)
			{
				m_adParameters[sdk][type].videoCallback();
				m_adParameters[sdk][type].videoCallback = null;
			}
			Debug.Log(sdk + " " + type.ToString() + " rewarded!");
			if (this.OnReward != null)
			{
				this.OnReward(sdk, type, id);
			}
		}
        if (DB.GetInt(ViewVideoAd) == 0)
        {
            DB.SetInt(ViewVideoAd, 1);
            Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.AdView));
        }
    }

	/// <summary>
	/// Throws for a platform never passed to SetAppId.
	/// </summary>
	public bool HasInited(AdPlatform sdk)
	{
		return this.m_sdkParameters[sdk].hasinit;
	}

	/// <summary>
	/// Returns the first platform in m_sdklist order that is initialized, has the type registered,
	/// and whose ad is Loaded (the first id when id is empty). Each earlier platform that fails the
	/// state check is sent LoadAd on the way. For example, with admob then vungle and only vungle's
	/// video loaded, admob's video is requested and vungle is returned. Returns none when no SDK
	/// has initialized or nothing is loaded.
	/// </summary>
	private AdPlatform GetPriority(AdType adtype, string id = "")
	{
		List<AdPlatform> source = new List<AdPlatform>();
		if (this.m_sdkParameters.Values.Count((SdkParameter p) => p.hasinit) == 0)
		{
			return AdPlatform.none;
		}

		source = this.m_sdklist;
		foreach (AdPlatform adPlatform in source)
		{
            if (m_sdkParameters.ContainsKey(adPlatform) && m_sdkParameters[adPlatform].hasinit)
            {
                if (m_adParameters[adPlatform].ContainsKey(adtype))
                {
                    if (m_adParameters[adPlatform][adtype].GetState(id) == AdState.Loaded)
                    {
                        Debug.Log(adPlatform + "-" + adtype);
                        return adPlatform;
                    }
                    else
                    {
                        Debug.Log("GetPriority:" + adPlatform.ToString() + "  " + adtype.ToString() + "  " + m_adParameters[adPlatform][adtype].GetState(id).ToString());
                        LoadAd(adPlatform, adtype);
                    }
                }
            }
		}
		return AdPlatform.none;
	}

	/// <summary>
	/// Requests every id of the type that is not Loaded. An id in Requesting is left for 30 seconds
	/// and then reset and asked for again; for example, a request started at 12:00:00 is retried by
	/// a call at 12:00:31 but not by one at 12:00:20.
	/// </summary>
	private void LoadAd(AdPlatform sdk, AdType adtype)
	{
		if (this.m_sdkParameters.ContainsKey(sdk) && this.m_adParameters[sdk].ContainsKey(adtype))
		{
			foreach (AdId item in this.m_adParameters[sdk][adtype].Ids)
			{
				if (item.state == AdState.Requesting)
				{
                    if ((DateTime.Now - item.requestStartTime).TotalSeconds < 30.0)
                        continue;
                    item.state = AdState.None;
				}
				if (item.state != AdState.Loaded)
				{
					// The state is set before the plugin check, so with no plugin the first id is
					// marked Requesting and the loop stops.
					item.state = AdState.Requesting;
					item.requestStartTime = DateTime.Now;
					if (this.m_plugin == null)
					{
						break;
					}
					switch (adtype)
					{
						case AdType.Banner:
							this.m_plugin.CallStatic("LoadBanner", sdk.ToString(), item.id);
							break;
						case AdType.Insert:
							this.m_plugin.CallStatic("LoadInterstitial", sdk.ToString(), item.id);
							break;
						case AdType.Native:
							// The native load passes only the platform name, not the id.
							this.m_plugin.CallStatic("LoadNative", sdk.ToString());
							break;
						case AdType.Video:
							this.m_plugin.CallStatic("LoadVideo", sdk.ToString(), item.id);
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Readiness check across platforms in priority order. For each platform it takes the given id,
	/// or the first id, and compares states only when the id's rule returns Success, returning true
	/// at the first match. A failing rule skips the platform with no load. A None state, or any
	/// other state that does not match, triggers LoadAd for that platform and type.
	/// </summary>
	public bool FindState(AdType adtype, AdState state, string id = "")
	{
		foreach (AdPlatform adPlatform in this.m_sdklist)
		{
			if (this.m_adParameters.ContainsKey(adPlatform) && this.m_adParameters[adPlatform].ContainsKey(adtype))
			{
				AdId adId = null;
				adId = ((!string.IsNullOrEmpty(id)) ? this.m_adParameters[adPlatform][adtype].Ids.FirstOrDefault((AdId p) => p.id.Equals(id)) : this.m_adParameters[adPlatform][adtype].Ids.FirstOrDefault());
				if (adId == null)
				{
					Debug.Log("找不到对应广告:" + id);
				}
				else
				{
					AdsRuleState adsRuleState = adId.Rule.ConditionMatch();
					if (adsRuleState == AdsRuleState.Success)
					{
						if (adsRuleState == AdsRuleState.Success && adId.state == AdState.None)
						{
							this.LoadAd(adPlatform, adtype);
						}
						else
						{
							if (adId.state == state)
                            {
								return true;
							}
							LoadAd(adPlatform, adtype);
						}
					}
					
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Single-platform form used by TestAD. It returns false when the type is unregistered, the id
	/// is unknown, the rule fails or the state differs. Only the None case starts a load.
	/// </summary>
	private bool FindState(AdPlatform platform, AdType adtype, AdState state, string id = "")
	{
		if (this.m_adParameters.ContainsKey(platform) && this.m_adParameters[platform].ContainsKey(adtype))
		{
			AdId adId = null;
			adId = ((!string.IsNullOrEmpty(id)) ? this.m_adParameters[platform][adtype].Ids.FirstOrDefault((AdId p) => p.id.Equals(id)) : this.m_adParameters[platform][adtype].Ids.FirstOrDefault());
			if (adId == null)
			{
				Debug.Log("找不到对应广告:" + id);
				return false;
			}
			AdsRuleState adsRuleState = adId.Rule.ConditionMatch();
            if (adsRuleState != AdsRuleState.Success)
            {
				return false;
            }
			if (adsRuleState == AdsRuleState.Success && adId.state == AdState.None)
			{
				this.LoadAd(platform, adtype);
				return false;
			}
			if (adId.state == state)
			{
				return true;
			}
			Debug.Log(id + "的状态为:" + adId.state);
		}
		return false;
	}

	/// <summary>
	/// Android-only and one-shot: once m_plugin is set, later calls only log. Each platform in the
	/// order that has both tables becomes one JSON object with "appid", "appkey", lower-case "sdk",
	/// "debug", "deviceId", and an id array per lower-case type name such as "video". The array
	/// goes to the Java Init together with the current activity.
	/// </summary>
	public void Init()
	{
         if (Application.platform != RuntimePlatform.Android)
         {
                 return;
		 }
		if (this.m_plugin == null)
		{
            List<AdPlatform> backup = new List<AdPlatform>(this.m_sdklist);
            m_loaclPriority = DB.GetString("LandeTro_AdsPriority");
			// When the server flag is present, it is used and stored. Otherwise the stored value
			// is cleared and the order built by SetAppId stays in place.
			if (ServerFlag.Instance.ContainsKey("AdsPriority"))
			{
				m_loaclPriority = ServerFlag.Instance.GetStringFlag("AdsPriority");
                DB.SetString("LandeTro_AdsPriority", m_loaclPriority);
			}
			else
			{
                DB.SetString("LandeTro_AdsPriority", string.Empty);
                m_loaclPriority = string.Empty;
			}

            if (!string.IsNullOrEmpty(m_loaclPriority))
            {
                try
                {
					// The list is cleared before parsing. If any name fails Enum.Parse, the catch
					// restores the copy taken above, so a partly parsed order is not kept.
					// Registered platforms left out of the server order are neither initialized
					// nor chosen by GetPriority.
					m_sdklist.Clear();
                    var priorityNames = m_loaclPriority.Split(new string[1] { "-" }, StringSplitOptions.RemoveEmptyEntries);
					if (priorityNames != null && priorityNames.Length > 0)
                    {
						for (int i = 0; i < priorityNames.Length; i++)
						{
							this.m_sdklist.Add((AdPlatform)Enum.Parse(typeof(AdPlatform), priorityNames[i]));
						}
                    }
                }
                catch
                {
                    this.m_sdklist = backup;
                    Debug.LogError("landetro ads server Priority error!");
                }
            }

			// Init stops with an error log when no app id or no ad id has been registered.
			if (this.m_sdklist.Count > 0)
			{
				if (this.m_sdkParameters.Count == 0)
				{
					Debug.LogError("landetro ads need set appid please call TelviDor.Instance.SetAppId");
					return;
				}
				if (this.m_adParameters.Count == 0)
				{
					Debug.LogError("landetro ads need set advertisement id please call TelviDor.Instance.SetAdvertisementId");
					return;
				}
				Debug.Log("sdk count " + this.m_sdklist.Count);
			
				JArray sdkConfigs = new JArray();
				foreach (AdPlatform adPlatform in this.m_sdklist)
				{
					if (this.m_sdkParameters.ContainsKey(adPlatform) && this.m_adParameters.ContainsKey(adPlatform))
					{
						JObject sdkConfig = new JObject();
						sdkConfig["appid"] = this.m_sdkParameters[adPlatform].appid;
						sdkConfig["appkey"] = this.m_sdkParameters[adPlatform].appkey;
						sdkConfig["sdk"] = adPlatform.ToString().ToLower();
						sdkConfig["debug"] = ServerFlag.Instance.GetStringFlag("AdsDebug");
                        sdkConfig["deviceId"] = GlobalVars.GetDeviceId();
						foreach (AdType type in this.m_adParameters[adPlatform].Keys)
						{
							JArray adIds = new JArray();
							foreach (AdId adId in this.m_adParameters[adPlatform][type].Ids)
							{
								adIds.Add(adId.id);
							}
							sdkConfig[type.ToString().ToLower()] = adIds;
						}
						sdkConfigs.Add(sdkConfig);
						AnalyticsEvent.Custom("LandeTroNewAds:" + adPlatform + ":InitStart", null);
					}
				}

				// An exception thrown before m_plugin is assigned leaves it null, so a later Init
				// call tries again.
				try
				{
					AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
					AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
					if (activity != null)
					{
						this.m_plugin = new AndroidJavaClass("com.landetro.ads.ADManager");
						this.m_plugin.CallStatic("Init", new object[]
						{
						activity,
						sdkConfigs.ToString(Formatting.None, new JsonConverter[0])
						});
					}
					else
					{
						Debug.LogError("TelviDor Init Error! currentActivity = null");
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("TelviDor Init Error!" + ex.Message);
				}
			}
			else
			{
				Debug.LogWarning("landetro ads is not open!");
			}
		}
		else
		{
			Debug.LogError("landetro ads has inited!");
		}
	}

	/// <summary>
	/// Registers one type's ids for one platform. Null or empty lists, and types already
	/// registered, are ignored. SetAppId for the same platform must come first, because each id's
	/// rule is built from that platform's SDK rule and the lookup throws otherwise. The first id in
	/// the list becomes the default for empty-id calls elsewhere.
	/// </summary>
	public void SetAdvertisementId(AdPlatform sdk, AdType type, List<string> list, bool openRule = false)
	{
		if (list != null && list.Count != 0)
		{
			if (!this.m_adParameters.ContainsKey(sdk))
			{
				this.m_adParameters.Add(sdk, new Dictionary<AdType, AdParameter>());
			}
			if (!this.m_adParameters[sdk].ContainsKey(type))
			{
				List<AdId> adIds = new List<AdId>();
				Debug.Log(string.Concat(new object[]
				{
					"sdk:",
					sdk,
					" adtype:",
					type,
					list.Count,
					"个广告id"
				}));
				foreach (string item in list)
				{
					adIds.Add(new AdId
					{
						id = item,
						Rule = RuleFactory.CreateADSRule(m_sdkParameters[sdk].Rule, sdk, type, item, openRule)
                    });
				}
				this.m_adParameters[sdk].Add(type, new AdParameter
				{
					Ids = adIds,
					type = type
				});
				return;
			}
		}
	}

	/// <summary>
	/// Adds the platform to the priority list once, in call order, and creates its parameters only
	/// on the first call; a second call with a different app id changes nothing.
	/// </summary>
	public void SetAppId(AdPlatform sdk, string appId, string appkey = "", bool openRule = false)
	{
		if (this.m_sdklist == null || this.m_sdklist.Count == 0)
		{
			this.m_sdklist = new List<AdPlatform>
			{
				sdk
			};
		}
		else if (!this.m_sdklist.Contains(sdk))
		{
			this.m_sdklist.Add(sdk);
		}
		if (!this.m_sdkParameters.ContainsKey(sdk))
		{
			this.m_sdkParameters.Add(sdk, new SdkParameter
			{
				platform = sdk,
				appid = appId,
				appkey = appkey,
				hasinit = false,
				Rule = RuleFactory.CreateSDKRule(sdk, appId, openRule)
			});
		}
	}

	/// <summary>
	/// Shows an interstitial from the highest-priority platform that has one loaded. The id and
	/// callback are stored only when the rule allows the show, and the stored id then gates the
	/// AdCallback events; the callback runs from OnAdPlayed. A rule failure returns with no log.
	/// </summary>
	public void ShowInterstitialAd(string insertId = "", Action callback = null)
	{
		if (this.m_plugin == null)
		{
			return;
		}

		AdPlatform priority = this.GetPriority(AdType.Insert, insertId);
		Debug.Log("show " + priority + " InterstitialAd");
		
		if (priority == AdPlatform.none)
		{
            Debug.Log($"广告日志:{priority} InterstitialAd 找不到已加载的插屏!");
			return;
		}
		AdId adId = null;
		// An empty id uses the chosen platform's first registered id, which is the same id
		// GetPriority checked.
		if (string.IsNullOrEmpty(insertId))
		{
			adId = m_adParameters[priority][AdType.Insert].Ids.FirstOrDefault();
			insertId = adId.id;
			Debug.Log("使用默认插屏id:" + insertId);
		}
		else
		{
			adId = m_adParameters[priority][AdType.Insert].Ids.FirstOrDefault(p => p.id == insertId);
            if(adId == null)
            {
				Debug.Log("找不到对应的插屏广告:" + insertId);
				return;
            }
		}

        AdsRuleState ruleState = adId.Rule.ConditionMatch();
        if (ruleState == AdsRuleState.Success)
        {
            m_adParameters[priority][AdType.Insert].requestingInsertId = insertId;
            m_adParameters[priority][AdType.Insert].insertCallback = callback;
			m_plugin.CallStatic("ShowInterstitial", priority.ToString(), insertId);
        }
	}

	/// <summary>
	/// Stores the chosen banner id (the first id when none is given) so banner callbacks can match
	/// it. Unlike interstitials and videos, no rule check is made.
	/// </summary>
	public void ShowBannerAd(string bannerId = "")
	{
		if (this.m_plugin != null)
		{
			AdPlatform priority = this.GetPriority(AdType.Banner, bannerId);
			Debug.Log("show " + priority + " Banner");
			if (priority != AdPlatform.none)
			{
					m_adParameters[priority][AdType.Banner].requestBannerId = string.IsNullOrEmpty(bannerId) ? m_adParameters[priority][AdType.Banner].Ids.FirstOrDefault().id : bannerId;
					this.m_plugin.CallStatic("ShowBanner", new object[]
					{
						priority.ToString(), bannerId
					});
			}
		}
	}

	/// <summary>
	/// Hides on every platform registered through SetAppId, whether or not it initialized or showed
	/// a banner.
	/// </summary>
	public void HideBannerAd()
	{
		if (this.m_plugin != null)
		{
			foreach (AdPlatform adPlatform in this.m_sdkParameters.Keys)
			{
				this.m_plugin.CallStatic("HideBanner", new object[]
				{
					adPlatform.ToString()
				});
			}
		}
	}

	/// <summary>
	/// Works like ShowInterstitialAd but also stores downloadAndWatch. When that flag is set, the
	/// reward moves from the reward report to the first click (see OnAdClick and OnAdReward), and
	/// the callback runs once from whichever of the two grants it.
	/// </summary>
	public void ShowVideoAd(string videoId = "", Action callback = null, bool downloadAndWatch = false)
	{
		if (this.m_plugin == null)
		{
			return;
		}
		AdPlatform priority = this.GetPriority(AdType.Video, videoId);
		Debug.Log("show " + priority + " Video");
		if (priority == AdPlatform.none)
		{
            Debug.Log($"广告日志:{priority} Video 找不到已加载的视频!");
			return;
		}
		AdId adId = null;
		if (string.IsNullOrEmpty(videoId))
		{
			adId = m_adParameters[priority][AdType.Video].Ids.FirstOrDefault();
			videoId = adId.id;
			Debug.Log("使用默认视频id:" + videoId);
		}
		else
		{
			adId = m_adParameters[priority][AdType.Video].Ids.FirstOrDefault(p => p.id == videoId);
			if (adId == null)
			{
				Debug.Log("找不到对应的视频广告:" + videoId);
				return;
			}
		}

		AdsRuleState ruleState = adId.Rule.ConditionMatch();
		if (ruleState == AdsRuleState.Success)
		{
			m_adParameters[priority][AdType.Video].reuqestVideoId = videoId;
			m_adParameters[priority][AdType.Video].videoCallback = callback;
			m_adParameters[priority][AdType.Video].isDownloadAndWatch = downloadAndWatch;
			m_plugin.CallStatic("ShowRewardVideo", priority.ToString(), videoId);
		}
	}

	/// <summary>
	/// Direct show for one platform when FindState reports its first id Loaded; otherwise it starts
	/// a load and returns false. These calls pass only the platform name and leave the stored
	/// requested ids unchanged, so AdCallback passes on their events only if the id already stored
	/// matches.
	/// </summary>
	public bool TestAD(AdPlatform platform, AdType adtype)
	{
		if (this.FindState(platform, adtype, AdState.Loaded, string.Empty))
		{
			switch (adtype)
			{
			case AdType.Banner:
				this.m_plugin.CallStatic("ShowBanner", new object[]
				{
					platform.ToString()
				});
				break;
			case AdType.Insert:
				this.m_plugin.CallStatic("ShowInterstitial", new object[]
				{
					platform.ToString()
				});
				break;
			case AdType.Native:
				this.m_plugin.CallStatic("ShowNative", new object[]
				{
					platform.ToString()
				});
				break;
			case AdType.Video:
				this.m_plugin.CallStatic("ShowRewardVideo", new object[]
				{
					platform.ToString()
				});
				break;
			}
			return true;
		}
		this.LoadAd(platform, adtype);
		return false;
	}

	/// <summary>
	/// Always uses the first registered native id and makes no rule check.
	/// </summary>
	public void ShowNativeAd()
	{
		if (this.m_plugin != null)
		{
			AdPlatform priority = this.GetPriority(AdType.Native, string.Empty);
			Debug.Log("show " + priority + " Native");
			if (priority != AdPlatform.none)
			{
				m_adParameters[priority][AdType.Native].requestNativeId = m_adParameters[priority][AdType.Native].Ids.FirstOrDefault().id;
				this.m_plugin.CallStatic("ShowNative", new object[]
				{
					priority.ToString()
				});
			}
		}
	}

	public void HideNativeAd()
	{
		if (this.m_plugin != null)
		{
			foreach (AdPlatform adPlatform in this.m_sdkParameters.Keys)
			{
				this.m_plugin.CallStatic("HideNative", new object[]
				{
					adPlatform.ToString()
				});
			}
		}
	}

	/// <summary>
	/// The three lifecycle calls forward to the plugin and do nothing before Init has created it.
	/// </summary>
	public void onPause()
	{
		if (this.m_plugin != null)
		{
			this.m_plugin.CallStatic("onPause", new object[0]);
		}
	}

	public void onResume()
	{
		if (this.m_plugin != null)
		{
			this.m_plugin.CallStatic("onResume", new object[0]);
		}
	}

	public void onDestory()
	{
		if (this.m_plugin != null)
		{
			this.m_plugin.CallStatic("onDestory", new object[0]);
		}
	}

	/// <summary>
	/// Logs one line per registered id, grouped by platform in priority order, in the form "Video
	/// Loaded". Platforms without both tables are skipped.
	/// </summary>
	public void Dump()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine(string.Empty);
		foreach (AdPlatform adPlatform in this.m_sdklist)
		{
			if (this.m_sdkParameters.ContainsKey(adPlatform) && this.m_adParameters.ContainsKey(adPlatform))
			{
				stringBuilder.AppendLine("-------------" + adPlatform.ToString() + "--------------");
				foreach (KeyValuePair<AdType, AdParameter> keyValuePair in this.m_adParameters[adPlatform])
				{
					foreach (AdId adId in keyValuePair.Value.Ids)
					{
						stringBuilder.AppendLine(keyValuePair.Value.type.ToString() + "    " + adId.state.ToString());
					}
				}
			}
		}
		stringBuilder.AppendLine(string.Empty);
		Debug.Log(stringBuilder.ToString());
	}

	/// <summary>
	/// Searches platforms in m_sdkParameters key order, then their ad types. An empty id returns
	/// the rule of the first id of the first type found, and null means no id matched.
	/// </summary>
	public AdsRule GetAdsRule(string id)
	{
		foreach (AdPlatform platform in this.m_sdkParameters.Keys)
		{
			foreach (AdParameter adp in this.m_adParameters[platform].Values)
			{
				if (string.IsNullOrEmpty(id))
				{
					return adp.Ids.FirstOrDefault().Rule;
				}
				AdId adId = adp.Ids.FirstOrDefault(p => p.id == id);
				if (adId !=null)
				{
					return adId.Rule;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Mirrors of the persisted daily counts, refreshed from storage in OnAdPlayed; nothing else in
	/// this class reads them.
	/// </summary>
	private int m_insertCount;
	private int m_videoCount;
	private int m_allCount;

	/// <summary>
	/// One registered ad unit: its id, its load state, the start of its last request (used for the
	/// 30-second timeout in LoadAd) and its per-id show rule.
	/// </summary>
	private class AdId
	{
		public AdsRule Rule { get; set; }

		public AdState state { get; set; }

		public DateTime requestStartTime { get; set; }

		public string id { get; set; }
	}

	/// <summary>
	/// Per platform and type: the ids in order, plus the id, callbacks and flag from the latest
	/// Show call, which AdCallback and the On* handlers read.
	/// </summary>
	private class AdParameter
	{
		public AdType type { get; set; }

		public int playCount { get; set; }

		public List<AdId> Ids { get; set; }

		public float errorCount { get; set; }

		public float lastLoadedTime { get; set; }

		public float lastErrorTime { get; set; }

		public string requestingInsertId { get; set; }

		public Action insertCallback { get; set; }

		public string reuqestVideoId { get; set; }

		public string requestBannerId { get; set; }

		public string requestNativeId { get; set; }

		public Action videoCallback { get; set; }

        public bool isDownloadAndWatch { get; set; }

		/// <summary>
		/// An empty id addresses the first id, and an unknown id reports None instead of throwing.
		/// SetAdvertisementId rejects empty lists, so Ids always has a first element.
		/// </summary>
		public AdState GetState(string id = "")
		{
			if (string.IsNullOrEmpty(id))
			{
				return this.Ids.FirstOrDefault().state;
			}
			AdId adId = this.Ids.FirstOrDefault((AdId p) => p.id == id);
			if (adId == null)
			{
				return AdState.None;
			}
			return adId.state;
		}

		/// <summary>
		/// An unknown id gives DateTime.MinValue; an empty id reads the first id.
		/// </summary>
		public DateTime GetRequestTime(string id = "")
		{
			if (string.IsNullOrEmpty(id))
			{
				return this.Ids.FirstOrDefault().requestStartTime;
			}
			AdId adId = this.Ids.FirstOrDefault((AdId p) => p.id == id);
			if (adId == null)
			{
				return DateTime.MinValue;
			}
			return adId.requestStartTime;
		}

		public void SetRequestTime(DateTime requestStartTime, string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				this.Ids.FirstOrDefault().requestStartTime = requestStartTime;
				return;
			}
			AdId adId = this.Ids.FirstOrDefault((AdId p) => p.id == id);
			if (adId != null)
			{
				adId.requestStartTime = requestStartTime;
			}
		}

		/// <summary>
		/// An empty id updates the first id; an unknown id is ignored.
		/// </summary>
		public void SetAdState(AdState state, string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				this.Ids.FirstOrDefault().state = state;
				return;
			}
			AdId adId = this.Ids.FirstOrDefault((AdId p) => p.id == id);
			if (adId != null)
			{
				adId.state = state;
			}
		}
	}

	/// <summary>
	/// Registration data from SetAppId; only InitCallback changes hasinit.
	/// </summary>
	private class SdkParameter
	{
		public AdPlatform platform { get; set; }

		public string appid { get; set; }

		public string appkey { get; set; }

		public bool hasinit { get; set; }

		public SDKRule Rule { get; set; }
	}

	/// <summary>
	/// Init sends these names in lower case. Load and show calls send them as written, and
	/// callbacks must match them exactly for Enum.Parse. GetPriority returns none when there is no
	/// platform.
	/// </summary>
	public enum AdPlatform
	{
		none,
		upltv,
		heyzap,
		admob,
		adtiming,
		vungle,
		fb,
		mobpub,
		toutiao,
		vigame,
		Max
	}

	/// <summary>
	/// Only None, Loaded, Cancel, Error and Requesting are ever assigned in this class.
	/// </summary>
	public enum AdState
	{
		None,
		Loaded,
		Click,
		Played,
		Cancel,
		Error,
		Reward,
		Requesting
	}

	/// <summary>
	/// AdCallback casts the plugin's number with this order: 0 Insert, 1 Banner, 2 Video, 3 Native.
	/// </summary>
	public enum AdType
	{
		Insert,
		Banner,
		Video,
		Native
	}
}
