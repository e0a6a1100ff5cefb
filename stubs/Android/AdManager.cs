// Stand-in for the game's Java ad plug-in, com.landetro.ads.ADManager, that TelviDor calls through the Java bridge.
// There is no ad network here: Init reports each SDK of the JSON it is given as initialised, a load of one of that
// SDK's ad ids reports it loaded, a loaded video shown reports played, rewarded and closed (it must be loaded again),
// an interstitial played and closed, a banner or native ad shown reports played and, hidden, closed. Showing an ad
// that is not loaded reports an error. Answers go by UnitySendMessage to the TelviDor object, as
// InitCallback("sdk|code|message") and AdCallback("sdk|ad type|code|ad id"), and so arrive on a later frame.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal class AdManager : JavaObject
    {
        const string Inited = "10000", Loaded = "10002", Played = "10004", Closed = "10005", Failed = "10006", Rewarded = "10007";

        // TelviDor.AdType as the plug-in numbers it, with the JSON key of each type's ids.
        const int Insert = 0, Banner = 1, Video = 2, Native = 3;
        static readonly string[] s_typeKeys = { "insert", "banner", "video", "native" };

        // The ad ids given at Init ("sdk|type"), the loaded ones and the banner or native ad on screen ("sdk|type|id").
        readonly Dictionary<string, List<string>> m_ids = new Dictionary<string, List<string>>();
        readonly HashSet<string> m_loaded = new HashSet<string>();
        readonly HashSet<string> m_shown = new HashSet<string>();

        void Init(AndroidJavaObject activity, string json)
        {
            foreach (JObject sdk in JArray.Parse(json))
            {
                string name = (string)sdk["sdk"];
                for (int type = 0; type < s_typeKeys.Length; type++)
                    m_ids[name + "|" + type] = sdk[s_typeKeys[type]] == null ? new List<string>() : sdk[s_typeKeys[type]].Values<string>().ToList();
                AndroidJavaObject.UnitySendMessage("TelviDor", "InitCallback", name + "|" + Inited + "|init success");
            }
        }

        void LoadBanner(string sdk, string id) { Load(sdk, Banner, id); }
        void LoadInterstitial(string sdk, string id) { Load(sdk, Insert, id); }
        void LoadVideo(string sdk, string id) { Load(sdk, Video, id); }

        void LoadNative(string sdk)
        {
            foreach (string id in Ids(sdk, Native))
                Load(sdk, Native, id);
        }

        void ShowRewardVideo(string sdk, string id = null) { Show(sdk, Video, id, true, Played, Rewarded, Closed); }
        void ShowInterstitial(string sdk, string id = null) { Show(sdk, Insert, id, true, Played, Closed); }
        void ShowBanner(string sdk, string id = null) { Show(sdk, Banner, id, false, Played); }
        void ShowNative(string sdk) { Show(sdk, Native, null, false, Played); }
        void HideBanner(string sdk) { Hide(sdk, Banner); }
        void HideNative(string sdk) { Hide(sdk, Native); }

        List<string> Ids(string sdk, int type)
        {
            List<string> ids;
            return m_ids.TryGetValue(sdk + "|" + type, out ids) ? ids : new List<string>();
        }

        void Load(string sdk, int type, string id)
        {
            if (!Ids(sdk, type).Contains(id))
                return;
            m_loaded.Add(sdk + "|" + type + "|" + id);
            Report(sdk, type, Loaded, id);
        }

        // An ad without an id is the SDK's first loaded one of that type; a video or interstitial is used up.
        void Show(string sdk, int type, string id, bool usedUp, params string[] codes)
        {
            if (string.IsNullOrEmpty(id))
                id = Ids(sdk, type).FirstOrDefault(i => m_loaded.Contains(sdk + "|" + type + "|" + i)) ?? string.Empty;
            string key = sdk + "|" + type + "|" + id;
            if (!m_loaded.Contains(key))
            {
                Report(sdk, type, Failed, id);
                return;
            }
            if (usedUp)
                m_loaded.Remove(key);
            else
                m_shown.Add(key);
            foreach (string code in codes)
                Report(sdk, type, code, id);
        }

        void Hide(string sdk, int type)
        {
            foreach (string key in m_shown.Where(k => k.StartsWith(sdk + "|" + type + "|")).ToList())
            {
                m_shown.Remove(key);
                Report(sdk, type, Closed, key.Substring(key.LastIndexOf('|') + 1));
            }
        }

        static void Report(string sdk, int type, string code, string id)
        {
            AndroidJavaObject.UnitySendMessage("TelviDor", "AdCallback", sdk + "|" + type + "|" + code + "|" + id);
        }
    }
}
