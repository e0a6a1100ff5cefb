/*
 * Bridges C# calls to the Adsforce SDK's Java class on Android through one static AndroidJavaClass
 * shared by every instance. Each method checks its arguments in C#, logs and returns on the first
 * bad one, turns optional null strings into empty ones, and then calls the matching Java static
 * method by name. Dictionaries and lists are flattened into a JSON-like string by the two private
 * helpers before crossing the bridge. initAdsforceSDK also passes AdsforceObject's callback object
 * name and function name to Java.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Adsforce
{
    public class AdsforceCall
    {

        public AdsforceCall()
        {
            // AdsforceObject.getInstance() is called before the Java class handle is created.
            AdsforceObject.getInstance();
            // jc is static, so only the first instance creates the AndroidJavaClass; later
            // instances reuse it.
            if (null == jc)
            {
                Debug.Log("===> AdsforceCall instanced.");
                jc = new AndroidJavaClass(JavaClassName);
            }
        }

        /**
         * Initialize the Adsforce SDK, it must be invoked once only.
         */
        public void initAdsforceSDK(string devKey, string publicKey, string trackUrl, string channelId, string appid)
        {
            // Required strings are checked in order and the first null or empty one aborts the
            // call, so Java is never called with only part of the set.
            if (null == devKey || 0 == devKey.Length)
            {
                Debug.Log("===> AdsforceCall.initAdsforceSDK(), error: the value of parameter devKey is null or empty.");
                return;
            }
            if (null == publicKey || 0 == publicKey.Length)
            {
                Debug.Log("===> AdsforceCall.initAdsforceSDK(), error: the value of parameter publicKey is null or empty.");
                return;
            }
            if (null == trackUrl || 0 == trackUrl.Length)
            {
                Debug.Log("===> AdsforceCall.initAdsforceSDK(), error: the value of parameter trackUrl is null or empty.");
                return;
            }
            if (null == channelId || 0 == channelId.Length)
            {
                Debug.Log("===> AdsforceCall.initAdsforceSDK(), error: the value of parameter channelId is null or empty.");
                return;
            }

            // Besides the constructor, this is the only method that recreates the class handle
            // when it is missing.
            if (null == jc)
            {
                jc = new AndroidJavaClass(JavaClassName);
            }
            jc.CallStatic(JavaClassStaticMethod_InitSdk, AdsforceObject.GameObject_Callback_Name, AdsforceObject.Java_Callback_Function, devKey, publicKey, trackUrl, channelId);
        }

        public void setAndroidId(string androidid)
        {
            if (null == androidid || 0 == androidid.Length)
            {
                Debug.Log("===> setAndroidId(), error: the value of parameter androidid is null or empty.");
                return;
            }
            // jc must already exist here; constructing an AdsforceCall ensures that.
            jc.CallStatic(JavaClassStaticMethod_SetAndroidId, androidid);
        }
        public void setCustomerId(string curstomerId)
        {
            if (null == curstomerId || 0 == curstomerId.Length)
            {
                Debug.Log("===> fail to call setCustomerId(), curstomerId can't be null or empty.");
                return;
            }

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_SetCustomerId, curstomerId);
            }
        }

        public void setDeepLink(Action<AdsforceDeepLinkBean> callback)
        {
            // The callback is stored on AdsforceObject first; the Java call itself takes no
            // arguments.
            AdsforceObject.getInstance().setDeepLink(callback);
            jc.CallStatic(JavaClassStaticMethod_SetDeepLink);
        }
        /**
         * Call it when an iap is success on iOS, it's for reporting the iap event to Adsforce server
         */
        public void thirdZFReportWithProductPrice(string price, string currency, string productId, string productType)
        {
            if (null == price || 0 == price.Length)
            {
                Debug.Log("===> thirdZFReportWithProductPrice(), error: the value of parameter price is null or empty.");
                return;
            }
            double priceValue = 0;
            try
            {
                priceValue = Convert.ToDouble(price);
            }
            catch (Exception e)
            {
                Debug.Log("===> thirdZFReportWithProductPrice() price ToDouble FormatException, price:" + price);
                return;
            }
            if (null == currency || 0 == currency.Length)
            {
                Debug.Log("===> thirdZFReportWithProductPrice(), error: the value of parameter currency is null or empty.");
                return;
            }

            // productId and productType are optional, so null becomes an empty string instead of
            // blocking the report.
            if (null == productId)
            {
                productId = string.Empty;
            }
            if (null == productType)
            {
                productType = string.Empty;
            }

            jc.CallStatic(JavaClassStaticMethod_ThirdZFReportWithProductPrice, price, currency, productId, productType);
        }

        public void googleZFReportWithProductPrice(string price, string currency, string publicKey, string dataSignature, string purchaseData, Dictionary<string, string> map)
        {
            if (null == price || 0 == price.Length)
            {
                Debug.Log("===> googleZFReportWithProductPrice(), error: the value of parameter price is null or empty.");
                return;
            }
            double priceValue = 0;
            try
            {
                priceValue = Convert.ToDouble(price);
            }
            catch (Exception e)
            {
                Debug.Log("===> googleZFReportWithProductPrice() price ToDouble FormatException, price:" + price);
                return;
            }
            if (null == currency || 0 == currency.Length)
            {
                Debug.Log("===> googleZFReportWithProductPrice(), error: the value of parameter currency is null or empty.");
                return;
            }
            if (null == publicKey || 0 == publicKey.Length)
            {
                Debug.Log("===> googleZFReportWithProductPrice(), error: the value of parameter publicKey is null or empty.");
                return;
            }
            if (null == dataSignature || 0 == dataSignature.Length)
            {
                Debug.Log("===> googleZFReportWithProductPrice(), error: the value of parameter dataSignature is null or empty.");
                return;
            }
            if (null == purchaseData || 0 == purchaseData.Length)
            {
                Debug.Log("===> googleZFReportWithProductPrice(), error: the value of parameter dataSignature is null or empty.");
                return;
            }

            // A null or empty map becomes an empty string, so the extra data is optional while the
            // five strings are required.
            string valueString = dicationaryToString(map);

            if (null == valueString)
            {
                valueString = string.Empty;
            }
            
            jc.CallStatic(JavaClassStaticMethod_GoogleZFReportWithProductPrice, price, currency, publicKey, dataSignature, purchaseData, valueString);
        }

        /***
         * Used only for iOS, not available for Android platform.
         */
        public void appStoreWithProductPrice(string productPrice, string productCurrencyCode, string receiptDataString, string pubkey, Dictionary<string, string> map)
        {
            if (null == productPrice || 0 == productPrice.Length)
            {
                Debug.Log("===> appStoreWithProductPrice(), error: the value of parameter productPrice is null or empty.");
                return;
            }
            // Same check as the other purchase reports: the price must parse as a double before
            // the remaining fields are checked.
            double priceValue = 0;
            try
            {
                priceValue = Convert.ToDouble(productPrice);
            }
            catch (Exception e)
            {
                Debug.Log("===> appStoreWithProductPrice() productPrice ToDouble FormatException, price:" + productPrice);
                return;
            }
            if (null == productCurrencyCode || 0 == productCurrencyCode.Length)
            {
                Debug.Log("===> appStoreWithProductPrice(), error: the value of parameter productCurrencyCode is null or empty.");
                return;
            }
            if (null == receiptDataString || 0 == receiptDataString.Length)
            {
                Debug.Log("===> appStoreWithProductPrice(), error: the value of parameter receiptDataString is null or empty.");
                return;
            }
            if (null == pubkey || 0 == pubkey.Length)
            {
                Debug.Log("===> appStoreWithProductPrice(), error: the value of parameter pubkey is null or empty.");
                return;
            }
            string valueString = dicationaryToString(map);

            if (null == valueString)
            {
                valueString = string.Empty;
            }
        }

        /***
        * To upload the customer event information.
        * @param key must be limited to 256 characters
        * @param value if exceeds 512 characters, it would be cut off from 513 characters
        */
        public void customerEventWithValue(string key, string value)
        {
            // Only null is rejected, so an empty key still goes through; a key of 256 characters
            // passes and one of 257 is refused.
            if (null == key)
            {
                Debug.Log("the key can't be null or empty.");
                return;
            }
            if (key.Length > 256)
            {
                Debug.Log("the key's length must be lower than 256.");
                return;
            }
            // A null value is still reported, as an empty string.
            if (null == value)
            {
                Debug.Log("value is null.");
                value = string.Empty;
            }

            // If jc was never created, the event is dropped without a log.
            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_CustomerEventWithValue, key, value);
            }
        }

        /***
        * To upload the customer event information.
        * @param key limited to 256 characters,
        * @param map would be checked, if exceeds the limit would just be ignored
        * 
        */
        public void customerEventWithMap(string key, Dictionary<string, string> dic)
        {
            if (null == key)
            {
                Debug.Log("the key can't be null or empty.");
                return;
            }
            if (key.Length > 256)
            {
                Debug.Log("the key's length must be lower than 256.");
                return;
            }
            // An empty dictionary, like a null one, turns into an empty string here.
            string map = dicationaryToString(dic);
            if (null == map)
            {
                Debug.Log("map is null.");
                map = string.Empty;
            }

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_CustomerEventWithMap, key, map);
            }
           
        }

        /***
        * To upload the customer event information.
        * @param key limited to 256 characters,
        * @param list would be checked, if exceeds 2KB would just be ignored
        */
        public void customerEventWithList(string key, List<string> list)
        {
            if (null == key)
            {
                Debug.Log("the key can't be null or empty.");
                return;
            }
            if (key.Length > 256)
            {
                Debug.Log("the key's length must be lower than 256.");
                return;
            }

            // An empty list is treated like a null one and sent as an empty string.
            string valueString = listToString(list);
            if (null == valueString)
            {
                Debug.Log("list is null.");
                valueString = string.Empty;
            }

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_CustomerEventWithList, key, valueString);
            }
        }

        /**
        * enable automately customer envent log   value: true | false
        */
        public void enableCustomerEvent(bool enable)
        {

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_EnableCustomerEvent, enable);
            }
        }

        /**
         * enable the log for debug
         */
        public void enableLogger(bool enable)
        {

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_EnableLogger, enable);
            }
        }

        public void enableDnsMode(bool enable)
        {

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_EnableDnsMode, enable);
            }
        }

        public bool isDnsModeEnable()
        {

            if (null != jc)
            {
                // Reads the flag back from Java as a bool.
                return jc.CallStatic<bool>(JavaClassStaticMethod_IsDnsModeEnable);
            }
            // Also false when the class handle has never been created, so false can mean either
            // state.
            return false;
        }

        public void addDnsMappingServers(string domain, List<string> dnsServerList)
        {
            // A null domain is sent as an empty string, and a null or empty server list as an
            // empty string.
            if (null == domain){
                domain = string.Empty;
            }
            string valueString = listToString(dnsServerList);
            if (null == valueString)
            {
                Debug.Log("list is null.");
                valueString = string.Empty;
            }

            if (null != jc)
            {
                jc.CallStatic(JavaClassStaticMethod_AddDnsMappingServers, domain, valueString);
            }
        }

        /// <summary>
        /// Builds { "array":[{"k":"...","v":"..."},...]} by string concatenation in the
        /// dictionary's enumeration order. Example: a=1 and b=2 give {
        /// "array":[{"k":"a","v":"1"},{"k":"b","v":"2"}]}.
        /// </summary>
        private string dicationaryToString(Dictionary<string, string> dic)
        {
            // Returns null rather than an empty array; every caller maps that null to an empty
            // string.
            if (null == dic || 0 == dic.Count)
            {
                return null;
            }
            string result = "{ \"array\":[";
            int dicCount = dic.Count;
            int idx = 0;
            foreach (KeyValuePair<string, string> kv in dic)
            {
                result += "{\"k\":\"" + escapeJson(kv.Key) + "\",";
                result += "\"v\":\"" + escapeJson(kv.Value) + "\"}";

                // The closing brackets are added only after the last element, which is why empty
                // input has to return before the loop.
                if (idx < dicCount - 1)
                {
                    result += ",";
                }
                else
                {
                    result += "]}";
                }

                ++idx;
            }
            return result;
        }

        /// <summary>
        /// Same format for plain strings: ["x","y"] becomes { "array":["x","y"]}.
        /// </summary>
        private string listToString(List<string> list)
        {
            if (null == list || 0 == list.Count)
            {
                return null;
            }
            string result = "{ \"array\":[";
            int count = list.Count;
            int idx = 0;
            foreach (string v in list)
            {
                result += "\"" + escapeJson(v) + "\"";
                if (idx < count - 1)
                {
                    result += ",";
                }
                else
                {
                    result += "]}";
                }

                ++idx;
            }

            Debug.Log("listToString:" + result);

            return result;
        }

        private static string escapeJson(string s)
        {
            if (null == s)
            {
                return s;
            }
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Shared by all instances; set by the constructor or by initAdsforceSDK.
        /// </summary>
        private static AndroidJavaClass jc;

        /// <summary>
        /// CallStatic looks these up by name, so each string must match the plugin's Java class and
        /// method names exactly.
        /// </summary>
        private static readonly string JavaClassName = "com.adsforce.sdk.unity.UnityPlugin";
        private static readonly string JavaClassStaticMethod_InitSdk = "initSdk";
        private static readonly string JavaClassStaticMethod_ThirdZFReportWithProductPrice = "thirdZFReportWithProductPrice";
        private static readonly string JavaClassStaticMethod_GoogleZFReportWithProductPrice = "googleZFReportWithProductPrice";
        private static readonly string JavaClassStaticMethod_CustomerEventWithValue = "customerEventWithValue";
        private static readonly string JavaClassStaticMethod_CustomerEventWithMap = "customerEventWithMap";
        private static readonly string JavaClassStaticMethod_CustomerEventWithList = "customerEventWithList";
        private static readonly string JavaClassStaticMethod_EnableCustomerEvent = "enableCustomerEvent";
        private static readonly string JavaClassStaticMethod_EnableLogger = "enableLogger";
        private static readonly string JavaClassStaticMethod_EnableDnsMode = "enableDnsMode";
        private static readonly string JavaClassStaticMethod_AddDnsMappingServers = "addDnsMappingServers";
        private static readonly string JavaClassStaticMethod_IsDnsModeEnable = "isDnsModeEnable";
        private static readonly string JavaClassStaticMethod_SetDeepLink = "setDeepLink";
        private static readonly string JavaClassStaticMethod_SetAndroidId = "setAndroidId";
        private static readonly string JavaClassStaticMethod_SetCustomerId = "setCustomerId";
    }
}
